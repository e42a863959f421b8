/*
 * Player hair drawn through one shared Instances object. StaticInit builds 124 thin triangles with
 * slightly varied player colours, writing each strand's id into Z. Each Hair bends its angle from
 * a push vector and eases back toward its home angle, and Draw passes its position and angle to
 * the shared instances. DrawAll submits them with the basic effect, and Reset clears the
 * instances.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace GrowingPains
{
	class Hair : GameObject
	{
		const int HAIR_COUNT = 124;
		const int PRIM_COUNT = 1;
		const int VERTEX_COUNT = 3;
		const int INDEX_COUNT = 3;
		const float PUSH_FACTOR = 0.4f;

		static Instances<VertexPositionColor> instances;
		float homeangle;
		float angle;

		public static void StaticInit()
		{
			VertexPositionColor[] verts = new VertexPositionColor[HAIR_COUNT*VERTEX_COUNT];
			short[] indices = new short[HAIR_COUNT*INDEX_COUNT];

			for(int i=0;i<HAIR_COUNT;i++)
			{
				CreateHair(ref verts, ref indices, i);
			}

			instances = new Instances<VertexPositionColor>(verts,indices,VERTEX_COUNT,INDEX_COUNT,HAIR_COUNT);
		}

		static void CreateHair(ref VertexPositionColor[] verts, ref short[] indices, int id)
		{
			int voffset=id*VERTEX_COUNT;
			int ioffset=id*INDEX_COUNT;
			
			// Make hair colour
			float hue = Colors.PLAYER_HUE + Global.RndFloat(0.2f)-0.1f;
			float sat = Colors.PLAYER_SAT + Global.RndFloat(0.5f)-0.25f;
			float val = Colors.PLAYER_VAL + Global.RndFloat(0.4f)-0.2f;
			
			Color col = Colors.HSVtoColor(hue,sat,val);

			// Just write ID into Z

			verts[voffset+0]=new VertexPositionColor(new Vector3(0   ,-4  ,id), col);
			verts[voffset+1]=new VertexPositionColor(new Vector3( 0.4f, 0.5f,id), col);
			verts[voffset+2]=new VertexPositionColor(new Vector3(-0.4f, 0.5f,id), col);

			// Set triangle

			indices[ioffset+0] = (short)(voffset+0);
			indices[ioffset+1] = (short)(voffset+1);
			indices[ioffset+2] = (short)(voffset+2);
		}

		public static void Reset()
		{
			instances.Reset();
		}
		
		public static void DrawAll(Map map)
		{
			instances.DrawAll(ContentStore.Effects.basic, PrimitiveType.TriangleList);
		}

		public Hair(Vector2 pos, float angle)
			: base(ObjectType.Hair)
		{
			this.pos = pos;
			this.angle = this.homeangle = angle;
		}

		public void Update(Vector2 vector)
		{
			// Just use Y, and get the closest surface... mainly to support Cozies.
			if(vector.Y>0)
			{
				float diff = MathHelper.WrapAngle(0-angle);
				angle += diff*vector.Y*PUSH_FACTOR;
			}
			else
			{
				float diff = MathHelper.WrapAngle(MathHelper.Pi-angle);
				angle -= diff*vector.Y*PUSH_FACTOR;
			}

			// ... and then add a bit of X
			float diff2 = MathHelper.WrapAngle(-MathHelper.PiOver2-angle);
			// Any horizontal push, either direction, bends the hair towards -Pi/2, the short way
			// round.
			angle += diff2*Math.Abs(vector.X)*PUSH_FACTOR;

			// Gravitate towards home angle
			angle += (homeangle-angle)*0.05f;
		}
		
		public void Draw()
		{
			instances.Draw(pos,angle,0.1f,1f);
		}
	}
}
