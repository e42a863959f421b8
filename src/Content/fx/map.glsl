// map: the background of the empty tiles (Map.DrawBg). A soft plaid in Hue whose stripes are 16-pixel units
// (Scale = world units per 16 pixels) and whose contrast swings with ScaleFactor; with Ripple on, a ring at
// each ripple (xy centre, z radius, w 0 on its first frame; z 0 = unused slot).
// param Projection matrix
// param View matrix
// param ScaleFactor float2
// param Hue float
// param Scale float
// param Ripples float4[16]
// param Ripple bool
#vertex
attribute vec4 inPosition;
uniform vec4 posFixup;
varying vec2 vWorld;

void main()
{
	gl_Position = vec4(inPosition.xy, 0.0, 1.0) * View * Projection;
	vWorld = inPosition.xy;
	gl_Position.y = gl_Position.y * posFixup.y;
	gl_Position.xy += posFixup.zw * gl_Position.ww;
	gl_Position.z = gl_Position.z * 2.0 - gl_Position.w;
}
#pixel
varying vec2 vWorld;

// Hue 0 to 6 as in Colors.HSVtoColor.
vec3 hsv(float h, float s, float v)
{
	vec3 rgb = clamp(abs(mod(h + vec3(0.0, 4.0, 2.0), 6.0) - 3.0) - 1.0, 0.0, 1.0);
	return v * mix(vec3(1.0), rgb, s);
}

void main()
{
	vec2 w = sin(vWorld / Scale * 0.5) * ScaleFactor;
	vec3 colour = hsv(Hue, 1.0, 0.3 + 0.04 * (w.x + w.y));
	if (Ripple > 0.5)
	{
		float ring = 0.0;
		for (int i = 0; i < 16; i++)
		{
			vec4 r = Ripples[i];
			if (r.z > 0.0)
			{
				// A ring half a unit wide that fades as it grows towards 1000 pixels (62.5 units).
				float d = abs(length(vWorld - r.xy) - r.z) / Scale;
				ring += r.w * max(0.0, 1.0 - 2.0 * d) * max(0.0, 1.0 - r.z / (Scale * 62.5));
			}
		}
		colour = mix(colour, vec3(1.0), 0.5 * min(ring, 1.0));
	}
	gl_FragColor = vec4(colour, 1.0);
}
