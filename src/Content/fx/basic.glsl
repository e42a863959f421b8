// basic: shapes drawn many at once by Instances<VertexPositionColor> (stars, pings, stripes, mines, cannons,
// bombs, spike swings, laser bases, glow blobs, player blobs, hair). A vertex's z is its copy number i;
// Info0[i] = (centre x, centre y, angle, scale), Info1[i] multiplies the vertex colour.
// param Projection matrix
// param Info0 float4[124]
// param Info1 float4[124]
#vertex
attribute vec4 inPosition;
attribute vec4 inColor;
uniform vec4 posFixup;
varying vec4 vColor;

void main()
{
	int i = int(inPosition.z + 0.5);
	vec4 info = Info0[i];
	vec2 p = inPosition.xy * info.w;
	// Angles run clockwise from up: local (0, -1) turns to (sin a, -cos a).
	float s = sin(info.z);
	float c = cos(info.z);
	p = vec2(p.x * c - p.y * s, p.x * s + p.y * c);
	gl_Position = vec4(info.xy + p, 0.0, 1.0) * Projection;
	vColor = inColor * Info1[i];
	gl_Position.y = gl_Position.y * posFixup.y;
	gl_Position.xy += posFixup.zw * gl_Position.ww;
	gl_Position.z = gl_Position.z * 2.0 - gl_Position.w;
}
#pixel
varying vec4 vColor;

void main()
{
	gl_FragColor = vColor;
}
