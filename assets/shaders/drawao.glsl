[vertex]
#version 120
// Ambient occlusion: the normal carries the object's bias (x) and its base line (y, in rows
// of the quarter-size target, counted from the bottom).
varying vec2 data;
void main()
{
	gl_Position = gl_ModelViewProjectionMatrix * gl_Vertex;
	gl_TexCoord[0] = gl_MultiTexCoord0;
	data = gl_Normal.xy;
}
[fragment]
#version 120
uniform sampler2D tex;
uniform float scale;
varying vec2 data;
void main()
{
	// The silhouette darkens the ground, most at the object's base and fading within a world
	// unit and a half above it; the blur then spreads it around the object.
	float a = texture2D(tex, gl_TexCoord[0].st).a;
	float h = (gl_FragCoord.y - data.y) * 4.0 / scale - data.x;
	float occlusion = a * clamp(1.0 - h / 1.5, 0.0, 1.0) * 0.6;
	gl_FragColor = vec4(0.0, 0.0, 0.0, occlusion);
}
