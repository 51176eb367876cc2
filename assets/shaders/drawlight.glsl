[vertex]
#version 120
// Draws one light: the three light colours come in the primary colour, the secondary colour
// and the normal.
varying vec3 inner;
varying vec3 middle;
varying vec3 outer;
void main()
{
	gl_Position = gl_ModelViewProjectionMatrix * gl_Vertex;
	gl_TexCoord[0] = gl_MultiTexCoord0;
	inner = gl_Color.rgb;
	middle = gl_SecondaryColor.rgb;
	outer = gl_Normal;
}
[fragment]
#version 120
uniform sampler2D tex;
varying vec3 inner;
varying vec3 middle;
varying vec3 outer;
void main()
{
	// The light texture gives the falloff: 1 at the centre, 0 at the rim. The colour goes from
	// the first colour at the centre through the second to the third, and fades out at the rim.
	vec4 t = texture2D(tex, gl_TexCoord[0].st);
	float i = t.r * t.a;
	vec3 c = i > 0.5 ? mix(middle, inner, i * 2.0 - 1.0) : mix(outer, middle, i * 2.0);
	gl_FragColor = vec4(c * smoothstep(0.0, 0.25, i), 1.0);
}
