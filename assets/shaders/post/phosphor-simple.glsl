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
uniform vec2 res;
void main()
{
	// A screen of phosphor stripes: each game pixel splits into red, green and blue columns and
	// dims towards the gap between its rows.
	vec2 uv = gl_TexCoord[0].st;
	vec2 p = uv * res;
	vec3 c = texture2D(tex, uv).rgb;
	float column = fract(p.x) * 3.0;
	vec3 mask = column < 1.0 ? vec3(1.0, 0.6, 0.6) : (column < 2.0 ? vec3(0.6, 1.0, 0.6) : vec3(0.6, 0.6, 1.0));
	float row = 0.75 + 0.25 * sin(fract(p.y) * 3.14159265);
	gl_FragColor = vec4(c * mask * row * 1.25, 1.0) * gl_Color;
}
