/*
 * Draws a pool of background snakes, each a trail of recent positions shown as textured, tinted
 * quads. Init must run before UpdateAll or DrawAll, because it builds the snake list and the
 * shared effect. Each update moves a snake one step into a circular point buffer while it slowly
 * steers toward a random heading and fades in or out. A snake respawns at a random screen point
 * when it strays past a margin offscreen or fades out while too small. DrawAll clears a shared
 * triangle counter, each snake's Draw appends its quads to the static arrays, and one indexed draw
 * call submits them all.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using System.Collections.Generic;

namespace GrowingPains
{
	class BgSnake : GameObject
	{
		/// <summary>
		/// Sizes the list and the shared arrays: 48 snakes × 8 segments = 384 quads, so 1536
		/// vertices and 2304 indices, and every vertex index fits in a short.
		/// </summary>
		const int MAX_SNAKES = 48;

		const int SEGMENTS = 8;
		const int SEGMENT_PTS=12;
		/// <summary>
		/// 96 trail points; Draw samples every 12th one, so the 8 segments span the whole trail.
		/// </summary>
		const int MAX_PTS = SEGMENTS*SEGMENT_PTS;

		/// <summary>
		/// Scaled by the snake's screen scale in Update before it is compared with screen
		/// coordinates.
		/// </summary>
		const int OFFSCR_DIST=128;		// Min 'wasted' space before snakes are reset

		static List<BgSnake> list;
		/// <summary>
		/// Circular buffer; curpt indexes the newest point.
		/// </summary>
		Vector2[] points = new Vector2[MAX_PTS];
		int curpt = 0;

		float speed = 0.1f;
		float hueoffset;
		float alpha;
		float angle;		// current movement direction
		float targetangle;	// go towards this slowly
		float ripple;

		public static void Init(Map map)
		{
			list=new List<BgSnake>();
			for(int i=0;i<MAX_SNAKES;i++)
			{
				// Spreads hues evenly: i=0 gives -0.5, i=24 gives 0, i=47 gives about 0.479.
				float hueoffset = (float)i/MAX_SNAKES - 0.5f;

				list.Add( new BgSnake(map,hueoffset) );
			}

			effect = new BasicEffect(Global.graphics.GraphicsDevice);
			effect.LightingEnabled=false;
			effect.VertexColorEnabled=true;
			effect.TextureEnabled=true;
		}

		public static void UpdateAll(Map map)
		{
			for(int i=0;i<list.Count;i++)
				list[i].Update(map,null);
		}

		/// <summary>
		/// Refilled every frame by Draw; curprim counts triangles, two per quad, and positions both
		/// the vertex and index writes.
		/// </summary>
		static VertexPositionColorTexture[] verts = new VertexPositionColorTexture[MAX_SNAKES*SEGMENTS*4];
		static short[] indices = new short[MAX_SNAKES*SEGMENTS*6];
		static int curprim = 0;

		static BasicEffect effect;
		public static void DrawAll(Map map)
		{
			effect.Projection = Global.projection;
			effect.View = map.GetView();
			effect.Texture = ContentStore.snake_shape;

			effect.CurrentTechnique.Passes[0].Apply();

			// Restarts the arrays at the beginning; without this the frame's quads would be
			// written past earlier ones and outrun the arrays.
			curprim=0;
			for(int i=0;i<list.Count;i++)
			{
				list[i].Draw(map);
			}

			// Vertex count curprim*2 is four per quad; primitive count is curprim triangles.
			Global.graphics.GraphicsDevice.DrawUserIndexedPrimitives(PrimitiveType.TriangleList,verts,0,curprim*2,indices,0,curprim);
		}

		public BgSnake(Map map,float hueoffset) : base(ObjectType.BgSnake)
		{
			// Init segments

			Reset(map);
			// Set after Reset, which leaves hueoffset alone; alpha 1 overrides the 0 Reset sets,
			// so the first snakes start fully visible.
			this.hueoffset=hueoffset;
			alpha=1;
		}

		public override void Update(Map map,Objects objects)
		{
			Move(map);

			// Reset if too far offscreen

			Vector2 screenscale = scale/(8/map.Scale);
			// Example: scale.X 16 and map.Scale 1 give screenscale 2 and a 256-pixel margin, so
			// larger snakes may stray further before respawning.
			int hitreset = (int)(OFFSCR_DIST*screenscale.X);

			// Runs on roughly one update in twenty (Next(20) returns 0..19).
			if(Global.rnd.Next(20)==19)		// Have to do this every so often, especially since someone could have just collected the goal
			{
				Vector2 scrpos = map.WorldToScreen(pos);
				if(scrpos.X < -hitreset || scrpos.X > Global.screenWidth+hitreset)
				{
					Reset(map);
				}
			if(scrpos.Y < -hitreset || scrpos.Y > Global.screenHeight+hitreset)
				{
					Reset(map);
				}
			}

			// Fade in if not too small

			// 1 is about right so it gradually fades in. 8 is 100% bg coverage

			if(screenscale.X < 1)
			{
				if( (alpha -= 0.01f) < 0)
					Reset(map);
			}
			else
			{
				if( (alpha += 0.01f) > 1)
					alpha = 1;
			}

			// Update segments
			base.Update(map,objects);
		}

		void Reset(Map map)
		{	
			// Position somewhere on screen...
			float x = Global.RndFloat(Global.screenWidth);
			float y = Global.RndFloat(Global.screenHeight);

			pos = map.ScreenToWorld( new Vector2(x,y) );

			// Scale between 8 and 32*map scale...
			scale = new Vector2((8*1/map.ScaleForRelativeStuff)*(1+(Global.RndFloat()*3)));

			// Angle

			NewTargetAngle();
			// Starts already facing its target so it does not turn at birth.
			angle = targetangle;

			// Fade
			alpha = 0;

			// Running MAX_PTS moves fills the whole trail, so no points from the previous life
			// remain; the snake ends 96 steps from its spawn point.
			for(int i=0;i<MAX_PTS;i++)
			{
				Move(map);
			}
		}

		void Move(Map map)
		{
			// The index advances before the store, so points[curpt] holds the position before this
			// step's move.
			curpt = (curpt+1)%MAX_PTS;
			points[curpt] = pos;

			Vector2 vel = Global.AngleDistToVector(angle,scale.X*speed);

			pos += vel;

			// WrapAngle keeps the difference in -π..π so the turn takes the shorter way; the
			// heading turns 0.02 rad per step and snaps to the target if that step overshoots.
			if(MathHelper.WrapAngle(targetangle-angle) > 0)
			{
				angle+=0.02f;
				if(MathHelper.WrapAngle(targetangle-angle) < 0)
					angle = targetangle;
			}
			if(MathHelper.WrapAngle(targetangle-angle) < 0)
			{
				angle-=0.02f;
				if(MathHelper.WrapAngle(targetangle-angle) > 0)
					angle = targetangle;
			}

			ripple+=0.04f;
			
			// About one move in fifty picks a fresh random heading.
			if(Global.rnd.Next(50)==21)
				NewTargetAngle();
		}

		void NewTargetAngle()
		{
			targetangle = Global.RndFloat(MathHelper.TwoPi);
		}

		public override void Draw(Map map)
		{
			// Walks backward through the trail from the newest point, using a local copy of ripple
			// so the stored phase is unchanged.
			int i = curpt;
			float ripple = this.ripple;

			for(int seg=0;seg<SEGMENTS;seg++)
			{
				// Make quad size the size of a segment...
				float sx = scale.X*(float)(1+0.5*Math.Sin(ripple));
				float sy = scale.Y*(float)(1+0.5*Math.Cos(ripple));

				Vector3 pt = new Vector3(points[i],0);

				// One colour per snake, with alpha 0..1 turned into a 0..255 byte.
				Color col = Colors.HSVtoColor(Colors.BgHue+hueoffset,1,1);
				col.A = (byte)((255f*alpha));

				// Corners are top-left, top-right, bottom-left, bottom-right, matching the texture
				// corners.
				verts[curprim*2+0] = new VertexPositionColorTexture( pt + new Vector3(-sx,-sy,0), col, new Vector2(0,0) );
				verts[curprim*2+1] = new VertexPositionColorTexture( pt + new Vector3( sx,-sy,0), col, new Vector2(1,0) );
				verts[curprim*2+2] = new VertexPositionColorTexture( pt + new Vector3(-sx, sy,0), col, new Vector2(0,1) );
				verts[curprim*2+3] = new VertexPositionColorTexture( pt + new Vector3( sx, sy,0), col, new Vector2(1,1) );
				
				// Two triangles per quad: (0,1,2) and (2,1,3) relative to the quad's first vertex.
				indices[curprim*3+0] = (short)(curprim*2+0);
				indices[curprim*3+1] = (short)(curprim*2+1);
				indices[curprim*3+2] = (short)(curprim*2+2);

				indices[curprim*3+3] = (short)(curprim*2+2);
				indices[curprim*3+4] = (short)(curprim*2+1);
				indices[curprim*3+5] = (short)(curprim*2+3);
				
				curprim += 2;

				// Next segment
				ripple-=1.2f;
				
				// Steps back one segment of 12 points, wrapping below zero to the end of the
				// buffer.
				i-=SEGMENT_PTS;
				if(i<0)
					i+=MAX_PTS;
			}

			base.Draw(map);
		}
	}
}
