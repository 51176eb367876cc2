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
	// The shadow map holds red where a shadow falls and green growing towards its far end.
	// Drawn with a multiply blend: white keeps the scene, the shadow colour darkens it, and a
	// shadow thins out along its length.
	vec4 t = texture2D(tex, gl_TexCoord[0].st);
	float s = clamp(t.r * (1.0 - 0.5 * t.g), 0.0, 1.0);
	gl_FragColor = vec4(mix(vec3(1.0), gl_Color.rgb, s), 1.0);
}
