[vertex]
#version 120
void main()
{
	gl_Position = gl_ModelViewProjectionMatrix * gl_Vertex;
	gl_TexCoord[0] = gl_MultiTexCoord0;
	gl_FrontColor = gl_Color;
}
[fragment]
#version 120
uniform sampler2D tex;
uniform vec2 delta;
void main()
{
	// Softens the shadow map: a wider blur than blur.glsl, so shadow edges fade out.
	vec2 uv = gl_TexCoord[0].st;
	vec4 s = texture2D(tex, uv) * 0.2;
	for (int i = 1; i <= 4; i++)
	{
		float w = 0.2 - float(i) * 0.04;
		s += (texture2D(tex, uv + delta * float(i) * 1.5) + texture2D(tex, uv - delta * float(i) * 1.5)) * w;
	}
	gl_FragColor = vec4(s.rgb, 1.0);
}
