// mandlebrot: the solid tiles of a map whose fractal type is 0 (Map.Draw). A pixel's world position through
// FractalTrans0 is the point c of z = z^2 + c from z = 0; coloured by the count of steps before |z| > 2 (up to Iterations),
// turned by Hue and Offset, darker where it never escapes.
// param Projection matrix
// param View matrix
// param Iterations int
// param Offset float
// param Hue float
// param FractalTrans0 matrix
// param FractalTrans1 matrix
// param Constant0 float2
// param Constant1 float2
#vertex
attribute vec4 inPosition;
uniform vec4 posFixup;
varying vec2 vPoint;

void main()
{
	vec4 world = vec4(inPosition.xy, 0.0, 1.0);
	gl_Position = world * View * Projection;
	vPoint = (world * FractalTrans0).xy;
	gl_Position.y = gl_Position.y * posFixup.y;
	gl_Position.xy += posFixup.zw * gl_Position.ww;
	gl_Position.z = gl_Position.z * 2.0 - gl_Position.w;
}
#pixel
varying vec2 vPoint;

// Hue 0 to 6 as in Colors.HSVtoColor.
vec3 hsv(float h, float s, float v)
{
	vec3 rgb = clamp(abs(mod(h + vec3(0.0, 4.0, 2.0), 6.0) - 3.0) - 1.0, 0.0, 1.0);
	return v * mix(vec3(1.0), rgb, s);
}

void main()
{
	vec2 z = vec2(0.0);
	float n = 0.0;
	for (int i = 0; i < 256; i++)
	{
		if (n >= Iterations || dot(z, z) > 4.0)
			break;
		z = vec2(z.x * z.x - z.y * z.y, 2.0 * z.x * z.y) + vPoint;
		n += 1.0;
	}
	float value = n < Iterations ? 1.0 : 0.5;
	gl_FragColor = vec4(hsv(Hue + 0.3 * n - 6.0 * Offset, 1.0, value), 1.0);
}
