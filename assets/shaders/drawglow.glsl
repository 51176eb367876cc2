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
	// Sprites come with alpha 0 and hide the glow behind them in black; glow sprites come with
	// alpha 1 and add their own colour.
	vec4 t = texture2D(tex, gl_TexCoord[0].st);
	gl_FragColor = gl_Color.a < 0.5 ? vec4(0.0, 0.0, 0.0, t.a) : t;
}
