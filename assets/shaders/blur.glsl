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
	// One pass of a separable gaussian blur along delta (one texel across or down).
	vec2 uv = gl_TexCoord[0].st;
	vec4 s = texture2D(tex, uv) * 0.2270270;
	s += (texture2D(tex, uv + delta * 1.3846154) + texture2D(tex, uv - delta * 1.3846154)) * 0.3162162;
	s += (texture2D(tex, uv + delta * 3.2307692) + texture2D(tex, uv - delta * 3.2307692)) * 0.0702703;
	gl_FragColor = vec4(s.rgb, 1.0) * gl_Color;
}
