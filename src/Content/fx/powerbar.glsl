// powerbar: three rings of 64 textured blobs drawn additively into the 512x64 bar (x 0 to 512, y -32 to 32).
// A vertex's normal holds its blob's place along the bar and two angles, which wave it up and down with
// Time; Scale widens the waves.
// param Projection matrix
// param Texture texture
// param Scale float
// param Time int
#vertex
attribute vec4 inPosition;
attribute vec4 inNormal;
attribute vec4 inTexCoord;
uniform vec4 posFixup;
varying vec2 vTexCoord;

void main()
{
	float t = 0.05 * Time;
	float y = Scale * (8.0 * sin(inNormal.y + t) + 4.0 * sin(inNormal.z + t));
	gl_Position = vec4(inNormal.x + 4.0 + inPosition.x, y + inPosition.y, 0.0, 1.0) * Projection;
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
