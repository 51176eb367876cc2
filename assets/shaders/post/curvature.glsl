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
uniform float distortion;
void main()
{
	// Bends the picture like a curved screen; outside the bent screen stays black.
	vec2 c = gl_TexCoord[0].st - 0.5;
	vec2 uv = 0.5 + c * (1.0 + dot(c, c) * distortion);
	if (uv.x < 0.0 || uv.y < 0.0 || uv.x > 1.0 || uv.y > 1.0)
		gl_FragColor = vec4(0.0, 0.0, 0.0, 1.0);
	else
		gl_FragColor = vec4(texture2D(tex, uv).rgb, 1.0) * gl_Color;
}
