// circletrans: SpriteBatch's effect for the circle transition (pixel shader only). Inside a circle of Radius
// (in texture coordinates) around the screen centre the drawn frame shows; outside it is transparent.
// technique Circle
// param Radius float
// param Texture texture
#pixel
varying vec4 vFrontColor;
varying vec4 vTexCoord0;

void main()
{
	vec4 colour = texture2D(Texture, vTexCoord0.xy) * vFrontColor;
	float inside = float(length(vTexCoord0.xy - 0.5) < Radius);
	gl_FragColor = vec4(colour.rgb, 1.0) * inside;
}
