// outline: the shadow of the solid tiles and their edges (Map.DrawShadow, Map.DrawOutline), one flat colour.
// param Projection matrix
// param View matrix
// param Color float4
#vertex
attribute vec4 inPosition;
uniform vec4 posFixup;

void main()
{
	gl_Position = vec4(inPosition.xy, 0.0, 1.0) * View * Projection;
	gl_Position.y = gl_Position.y * posFixup.y;
	gl_Position.xy += posFixup.zw * gl_Position.ww;
	gl_Position.z = gl_Position.z * 2.0 - gl_Position.w;
}
#pixel
void main()
{
	gl_FragColor = Color;
}
