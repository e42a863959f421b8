/*
 * Fills four VertexPositionColor entries for an axis-aligned rectangle at z 0, corners ordered
 * top-left, top-right, bottom-left, bottom-right.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GrowingPains
{
	static class ModelHelp
	{
		public static VertexPositionColor[] CreateRect(bool solid, Vector2 tl, Vector2 br, Color color)
		{
			VertexPositionColor[] verts = new VertexPositionColor[4];

			SetRect(ref verts,solid,0,tl,br,color);

			return verts;
		}

		/// <summary>
		/// Writes entries offset through offset+3, so the array needs at least offset+4 elements.
		/// </summary>
		public static void SetRect(ref VertexPositionColor[] verts, bool solid, int offset, Vector2 tl, Vector2 br, Color color)
		{
			verts[offset+0] = new VertexPositionColor(new Vector3(tl.X,tl.Y,0),color);
			verts[offset+1] = new VertexPositionColor(new Vector3(br.X,tl.Y,0),color);
			verts[offset+2] = new VertexPositionColor(new Vector3(tl.X,br.Y,0),color);
			verts[offset+3] = new VertexPositionColor(new Vector3(br.X,br.Y,0),color);
		}
	}
}
