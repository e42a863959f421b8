// checkpoint: one quad per checkpoint, UV -0.2 to 1.2 over it (0 to 1 is the checkpoint itself); a ring of
// spokes turning with Angle, tinted by the vertex colour.
// param Projection matrix
// param View matrix
// param Angle float
#vertex
attribute vec4 inPosition;
attribute vec4 inColor;
attribute vec4 inTexCoord;
uniform vec4 posFixup;
varying vec4 vColor;
varying vec2 vTexCoord;

void main()
{
	gl_Position = vec4(inPosition.xy, 0.0, 1.0) * View * Projection;
	vColor = inColor;
	vTexCoord = inTexCoord.xy;
	gl_Position.y = gl_Position.y * posFixup.y;
	gl_Position.xy += posFixup.zw * gl_Position.ww;
	gl_Position.z = gl_Position.z * 2.0 - gl_Position.w;
}
#pixel
varying vec4 vColor;
varying vec2 vTexCoord;

void main()
{
	vec2 p = vTexCoord - 0.5;
	float spokes = 0.5 + 0.5 * sin(8.0 * (atan(p.y, p.x) + Angle));
	// Solid out to the checkpoint's edge, fading over the margin around it.
	float alpha = 1.0 - smoothstep(0.4, 0.7, length(p));
	gl_FragColor = vec4(vColor.rgb * (0.5 + 0.5 * spokes), vColor.a * alpha);
}
