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
void main()
{
	// The minimap is drawn on black: black, where the obscurer covers it too, is left out.
	vec4 t = texture2D(tex, gl_TexCoord[0].st);
	gl_FragColor = vec4(t.rgb, max(t.r, max(t.g, t.b)) * gl_Color.a);
}
