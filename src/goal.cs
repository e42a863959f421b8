/*
 * Level goal drawn as a cloud of 256 blob quads held in static GPU buffers built once at
 * construction and drawn with the goalblob effect, centred on the goal and scaled by its width.
 * When the player touches it, it plays a sound, sets the player's ReachedGoal and switches to a
 * collected state. After that, each update pulls its centre toward the player while its size first
 * grows and later shrinks.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using System.IO;

namespace GrowingPains
{
	class Goal : GameObject
	{
		const int BLOB_COUNT = 256;
		Player player;
		VertexBuffer vertexbuffer;
		IndexBuffer indexbuffer;

		bool collected=false;
		float scalevec;

		public static void StaticInit()
		{
		}

		public Goal(BinaryReader reader, Player player)
			: base(ObjectType.Goal, reader)
		{
			this.player = player;

			// Create blob primitives

			VertexPositionNormalTexture[] verts = new VertexPositionNormalTexture[BLOB_COUNT*4];
			// Four vertices and six indices per blob; 1024 vertices fit in 16-bit indices.
			short[] indices = new short[BLOB_COUNT*6];
			
			for(int i=0;i<BLOB_COUNT;i++)
			{
				// Store texture coordinates in normals because Reach doesn't support shader inputs other than basic ones, and Texcoord0 is being used for 'which blob corner'.

				float angle = Global.RndFloat(MathHelper.TwoPi);
				// Both values are random in 0..2π and go to the shader through the normal.
				float dist = Global.RndFloat(MathHelper.TwoPi);
				Vector3 info=new Vector3(angle,dist,0);
				// Picks one of four texture quarters: each coordinate of tl is 0 or 0.5.
				Vector2 tl = new Vector2(Global.rnd.Next(2)*0.5f,Global.rnd.Next(2)*0.5f);
				Vector2 tr = tl+new Vector2(0.5f,0);
				Vector2 bl = tl+new Vector2(0,0.5f);
				Vector2 br = tl+new Vector2(0.5f,0.5f);
			
				verts[i*4+0] = new VertexPositionNormalTexture(new Vector3(-0.5f, -0.5f, 0), info, tl);
				verts[i*4+1] = new VertexPositionNormalTexture(new Vector3( 0.5f, -0.5f, 0), info, tr);	
				verts[i*4+2] = new VertexPositionNormalTexture(new Vector3(-0.5f,  0.5f, 0), info, bl);
				verts[i*4+3] = new VertexPositionNormalTexture(new Vector3( 0.5f,  0.5f, 0), info, br);

				// Triangles (0,1,2) and (1,3,2) relative to the blob's first vertex.
				indices[i*6+0] = (short) (i*4);
				indices[i*6+1] = (short) (i*4+1);
				indices[i*6+2] = (short) (i*4+2);
				indices[i*6+3] = (short) (i*4+1);
				indices[i*6+4] = (short) (i*4+3);
				indices[i*6+5] = (short) (i*4+2);
			}
			
			vertexbuffer = new VertexBuffer(Global.graphics.GraphicsDevice, typeof(VertexPositionNormalTexture), verts.Length, BufferUsage.WriteOnly);
			vertexbuffer.SetData(verts);
			indexbuffer = new IndexBuffer(Global.graphics.GraphicsDevice, IndexElementSize.SixteenBits, indices.Length, BufferUsage.WriteOnly);
			indexbuffer.SetData(indices);
		}

		public override void Update(Map map,Objects objects)
		{
			if(collected)
			{
				// Fall into player 
				Vector2 goalcentre = Centre;
		
				// Covers 10% of the remaining distance to the player each update.
				goalcentre += (player.Centre-Centre)*0.1f;

				// scalevec starts at 1.05 and shrinks 0.1% per update, so scale grows for about 49
				// updates (until 1.05 × 0.999^n drops below 1) and shrinks after that.
				scale *= scalevec;
				scalevec *= 0.999f;

				// Keeps the moved centre at the middle by setting the top-left corner from the new
				// size.
				pos = goalcentre - scale/2;

				if(scale.X<0)
					scale.X = 0;
			}
			else if(Hit(player))
			{
				Sound.PlaySound("Goal");
				player.ReachedGoal=true;
				collected = true;
				scalevec = 1.05f;
			}

			base.Update(map,objects);
		}

		public override void Draw(Map map)
		{
			// Create world matrix so the blobs are centred on the goal...
			Effect eff = ContentStore.Effects.goalblob;

			// The scale is applied before the translation, so blobs scale about the goal centre.
			Matrix world = Matrix.CreateTranslation(new Vector3(Centre,0));

			// ... and scaled to the goal's scale in x.
			world = Matrix.CreateScale(Scale.X)*world;


			eff.Parameters["Projection"].SetValue( world * map.GetView()*Global.projection);
			eff.Parameters["Texture"].SetValue(ContentStore.goalblob);
			eff.Parameters["Time"].SetValue(Global.ticker);

			eff.Techniques[0].Passes[0].Apply();

			// Additive blending; 1024 vertices form 512 triangles.
			Global.graphics.GraphicsDevice.BlendState = BlendState.Additive;
			Global.graphics.GraphicsDevice.RasterizerState = RasterizerState.CullNone;
			Global.graphics.GraphicsDevice.SetVertexBuffer( vertexbuffer );
			Global.graphics.GraphicsDevice.Indices = indexbuffer;
			Global.graphics.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList,0,0,BLOB_COUNT*4,0,BLOB_COUNT*2);

			base.Draw(map);
		}
	}
}
