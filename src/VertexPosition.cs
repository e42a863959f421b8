/*
 * Position-only vertex type; the static constructor builds one declaration with a single Vector3
 * position element that every instance returns.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GrowingPains
{
	public struct VertexPosition : IVertexType
	{
		private Vector3 pos;
		
		private static VertexDeclaration vertexdecl;

		public static VertexElement[] Elements;
		public static int SizeInBytes;

		public VertexPosition(Vector3 pos)
		{
			this.pos = pos;
		}

		public VertexDeclaration VertexDeclaration
		{
			get { return vertexdecl; }
		}

		static VertexPosition()
		{
		 	Elements = new VertexElement[]
			{
				new VertexElement(0, VertexElementFormat.Vector3,				 VertexElementUsage.Position, 0),
			};

			// 12 bytes: three 4-byte floats of the Vector3 position.
			SizeInBytes = 12;
			vertexdecl = new VertexDeclaration(Elements);
		}
	}

}
