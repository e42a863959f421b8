// glowstick: glow sticks and doors, drawn many at once by Instances<VertexPosition>. A vertex's z is its copy
// number i; Info0[i] = (centre x, centre y, angle, width), Info1[i] = (hue, saturation, height, 0).
// param Projection matrix
// param View matrix
// param Info0 float4[120]
// param Info1 float4[120]
#vertex
attribute vec4 inPosition;
uniform vec4 posFixup;
varying vec2 vLocal;
varying vec2 vHueSat;

void main()
{
	int i = int(inPosition.z + 0.5);
	vec4 info0 = Info0[i];
	vec4 info1 = Info1[i];
	vec2 p = inPosition.xy * vec2(info0.w, info1.z);
	float s = sin(info0.z);
	float c = cos(info0.z);
	p = vec2(p.x * c - p.y * s, p.x * s + p.y * c);
	gl_Position = vec4(info0.xy + p, 0.0, 1.0) * View * Projection;
	vLocal = inPosition.xy;
	// The hue keeps growing with the ticker; the game's hues run 0 to 6.
	vHueSat = vec2(mod(info1.x, 6.0), info1.y);
	gl_Position.y = gl_Position.y * posFixup.y;
	gl_Position.xy += posFixup.zw * gl_Position.ww;
	gl_Position.z = gl_Position.z * 2.0 - gl_Position.w;
}
#pixel
varying vec2 vLocal;
varying vec2 vHueSat;

// Hue 0 to 6 as in Colors.HSVtoColor.
vec3 hsv(float h, float s, float v)
{
	vec3 rgb = clamp(abs(mod(h + vec3(0.0, 4.0, 2.0), 6.0) - 3.0) - 1.0, 0.0, 1.0);
	return v * mix(vec3(1.0), rgb, s);
}

void main()
{
	// Brightest at the middle, darker towards the corners.
	gl_FragColor = vec4(hsv(vHueSat.x, vHueSat.y, 1.0 - length(vLocal)), 1.0);
}
