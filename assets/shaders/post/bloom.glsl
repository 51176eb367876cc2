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
	// Adds the bright parts of the neighbouring game pixels around each pixel.
	vec2 uv = gl_TexCoord[0].st;
	vec2 px = 1.0 / res;
	vec3 sum = vec3(0.0);
	for (int x = -2; x <= 2; x++)
		for (int y = -2; y <= 2; y++)
			sum += max(texture2D(tex, uv + vec2(float(x), float(y)) * px).rgb - 0.6, 0.0);
	gl_FragColor = vec4(texture2D(tex, uv).rgb + sum * 0.12, 1.0) * gl_Color;
}
