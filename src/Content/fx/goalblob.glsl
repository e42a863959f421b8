// goalblob: the goal, 256 textured blobs drawn additively; Projection includes the goal's scale and centre,
// so the goal spans -0.5 to 0.5. A vertex's normal holds its blob's angle and distance (0 to 2 pi each),
// which set where the blob circles the centre as Time goes on.
// param Projection matrix
// param Texture texture
// param Time int
#vertex
attribute vec4 inPosition;
attribute vec4 inNormal;
attribute vec4 inTexCoord;
uniform vec4 posFixup;
varying vec2 vTexCoord;

void main()
{
	float angle = inNormal.x + 0.02 * Time;
	float dist = 0.15 + 0.15 * sin(inNormal.y + 0.05 * Time);
	vec2 centre = dist * vec2(sin(angle), -cos(angle));
	gl_Position = vec4(centre + 0.4 * inPosition.xy, 0.0, 1.0) * Projection;
	vTexCoord = inTexCoord.xy;
	gl_Position.y = gl_Position.y * posFixup.y;
	gl_Position.xy += posFixup.zw * gl_Position.ww;
	gl_Position.z = gl_Position.z * 2.0 - gl_Position.w;
}
#pixel
varying vec2 vTexCoord;

void main()
{
	gl_FragColor = texture2D(Texture, vTexCoord);
}
