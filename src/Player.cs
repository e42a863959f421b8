/*
 * Drives the player blob: it moves and jumps from input, grows without stop at an exponential
 * rate, and draws a jelly-like body with an eye and hair. Each frame, Update runs MoveUpdate, or
 * only the death blobs after Kill. It then eases the map camera toward the player's view.
 * MoveUpdate moves the body, applies gravity and input, handles jumps and wall slides, and calls
 * ScaleUp. ScaleUp grows the box about its feet and clamps the growth against walls; when the box
 * is squeezed from both sides it spends power or kills the player. StaticInit must run before the
 * constructor, which pre-renders 128 hair-animation frames through the shared static effect and
 * meshes.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GrowingPains
{
	class Player : GameObject
	{
		/// <summary>
		/// Speeds are world units per update, scaled later by the player's size. Horizontal input
		/// adds 1.2 * DECEL (0.048) and TendToZero then removes 0.04, so the net push per frame is
		/// 0.008, which equals PLAYER_ACCEL.
		/// </summary>
		const float PLAYER_DECEL = 0.04f;
		const float PLAYER_ACCEL = 0.008f;
		const float PLAYER_MAX_SPEED = 0.35f;
		const float PLAYER_JUMP = 0.5f;
		const float PLAYER_GRAVITY = 0.02f;

		public const int DOUBLE_TIME = 700; // 10s @ 70fps

		const int SQUIDGE_COUNT = 20;
		const int SLIDE_COUNT = 10;
		/// <summary>
		/// Each frame UsePower succeeds costs one unit, so a full bar lasts 1000 frames of holding
		/// back growth.
		/// </summary>
		const int MAX_POWER = 1000;

		static BasicEffect effect;
		static VertexPositionColor[] bodyverts;
		static short[] bodyindices;
		static VertexPositionColor[] eyeverts;
		static short[] eyeindices;
		List<Hair> hair;
		static RenderTarget2D[] prerenders;

		float scale_rate;
		PlayerBlob[] deadblobs;

		PowerBar powerbar;
		int power;
		int powersounddelay;
		/// <summary>
		/// Plays a sound at most once per 50 decrements of powersounddelay. That counter only
		/// counts down inside ScaleUp, so calls are throttled to ScaleUp frames.
		/// </summary>
		void PowerSound(string sound)
		{
			if (powersounddelay == 0) {
				Sound.PlaySound(sound);
				powersounddelay = 50;
			}
		}

		/// <summary>
		/// Each squidge pair is a damped spring: the vector is a per-frame multiplier and the scale
		/// is the resulting stretch. Both rest at (1,1).
		/// </summary>
		Vector2 landsquidgevector, landsquidgescale;
		Vector2 leftsquidgevector, leftsquidgescale;
		Vector2 rightsquidgevector, rightsquidgescale;
		/// <summary>
		/// Frames left in which a wall jump off the last-touched wall is still allowed.
		/// </summary>
		int leftslidecount, rightslidecount;

		View view;
		Player_Flags playerflags;
		bool onground;
		bool faceright;
		/// <summary>
		/// Cycles in [0,2). It is held at 1.5 when standing still and at 1.0 in the air, and picks
		/// the frame for DrawAt.
		/// </summary>
		float foottime;

		bool reachedgoal;
		float arrowalpha;

		const float EYE_XPOS = 0.28f;
		const float EYE_YPOS = -0.2f;

		public static void StaticInit()
		{
			effect = new BasicEffect(Global.graphics.GraphicsDevice);
			effect.VertexColorEnabled = true;
			Color innercolor = Colors.HSVtoColor(Colors.PLAYER_HUE, Colors.PLAYER_SAT,
				Colors.PLAYER_VAL);
			Color outercolor = Colors.HSVtoColor(Colors.PLAYER_HUE, Colors.PLAYER_SAT - 0.25f,
				Colors.PLAYER_VAL);

			// The rim vertices get innercolor and the fan centre gets outercolor, which is 0.25
			// less saturated, to form a highlight spot.
			CreateRoundRect(out bodyverts, out bodyindices, Vector2.Zero, 1.0f, 0.3f,
				innercolor, outercolor);

			// The eye is a 16-segment disc. Its triangles fan from vertex 16, a grey point set 0.1
			// above the eye centre, so the colour blends toward a highlight.
			int EYE_DIV = 16;
			eyeverts = new VertexPositionColor[EYE_DIV + 1];
			eyeindices = new short[EYE_DIV * 3];
			for (int i = 0; i < EYE_DIV; i++) {
				Vector2 p = new Vector2(EYE_XPOS, EYE_YPOS);
				p += Global.AngleDistToVector(i * MathHelper.TwoPi / EYE_DIV,
					0.2f); 
				eyeverts[i] = new VertexPositionColor(new Vector3(p, 0),
					Color.Black);
				eyeindices[i * 3 + 0] = (short)i;
				eyeindices[i * 3 + 1] = (short)((i+1) % EYE_DIV);
				eyeindices[i * 3 + 2] = (short)EYE_DIV;
			}
			eyeverts[EYE_DIV] = new VertexPositionColor(
				new Vector3(EYE_XPOS, EYE_YPOS - 0.1f, 0),
				new Color(0.8f, 0.8f, 0.8f, 1));

			batch = new SpriteBatch(Global.graphics.GraphicsDevice);
		}

		/// <summary>
		/// Builds a rounded square of side size as a triangle fan. Four arcs of ARC_DIV points sit
		/// around corner centres at ±p, and one extra vertex is the fan hub. With size 1 and
		/// arcdist 0.3, p is 0.2, so the shape spans ±0.5.
		/// </summary>
		static void CreateRoundRect(out VertexPositionColor[] verts, out short[] indices, Vector2 centre,
			float size, float arcdist, Color outercolor, Color hicolor)
		{
			int ARC_DIV = 8;
			float p = (size / 2) - arcdist;
			verts = new VertexPositionColor[1 + ARC_DIV*4];
			indices = new short[ARC_DIV*4*3];

			for (int i = 0; i < ARC_DIV; i++) {
				// Dividing by ARC_DIV-1 makes each arc run the full 0 to 90 degrees, so both end
				// points of each arc are included.
				float ang = i*MathHelper.PiOver2/(ARC_DIV-1);
				float s, c;
				s = (float)Math.Sin(ang);
				c = (float)Math.Cos(ang);

				Vector3 v1, v2, v3, v4;
				v1 = new Vector3(centre.X-p-arcdist*c, centre.Y-p-arcdist*s, 0);
				v2 = new Vector3(centre.X+p+arcdist*s, centre.Y-p-arcdist*c, 0);
				v3 = new Vector3(centre.X+p+arcdist*c, centre.Y+p+arcdist*s, 0);
				v4 = new Vector3(centre.X-p-arcdist*s, centre.Y+p+arcdist*c, 0);
				verts[i] = new VertexPositionColor(v1, outercolor);
				verts[ARC_DIV+i] = new VertexPositionColor(v2, outercolor);
				verts[ARC_DIV*2+i] = new VertexPositionColor(v3, outercolor);
				verts[ARC_DIV*3+i] = new VertexPositionColor(v4, outercolor);
			}

			// The hub is off-centre, up and left, so the rim-to-hub gradient reads as a highlight.
			// Its colour is the last vertex, which the draw code skips when recolouring.
			Vector2 hipoint = centre + new Vector2(-0.25f, EYE_YPOS) * size;
			verts[ARC_DIV*4] = new VertexPositionColor(new Vector3(hipoint,0), hicolor);

			for (int i = 0; i < ARC_DIV*4; i++) {
				indices[i*3+0] = (short)(ARC_DIV*4); // hipoint
				indices[i*3+1] = (short)(i);
				indices[i*3+2] = (short)(i+1);
			}
			// The last triangle would be (32, 31, 32); this wraps its final index to vertex 0 and
			// closes the fan.
			indices[indices.Length - 1] = (short)(0);
		}

		public static void DrawAt(SpriteBatch batch, Vector2 pos, float scale, float foottime)
		{
			// Maps foottime in [0,2) onto the frame ring. For example, 1.5 * 128 = 192, and 192 %
			// 128 gives frame 64.
			int index = (int)((foottime * prerenders.Length)) % prerenders.Length;
			batch.Draw(prerenders[index], pos, Color.White);
		}
	
		static SpriteBatch batch = null;

		const int HAIR_GRID = 12;

		const float HAIR_TL_ANGLE = -MathHelper.PiOver4;
		const float HAIR_TR_ANGLE = MathHelper.PiOver4;
		const float HAIR_BL_ANGLE = -MathHelper.Pi * 0.75f;
		const float HAIR_BR_ANGLE = MathHelper.Pi * 0.75f;

		public Player(Map map) : base(GrowingPains.ObjectType.Player)
		{
			// The player starts tiny, at 1/8192 world units. It is then lifted by its own height
			// so that its bottom sits where pos was.
			scale = new Vector2(1.0f / 8192);
			pos.Y -= scale.Y;
			Global.restartpos = pos;
			Global.restartscale = scale;

			// e^(ln2 / DOUBLE_TIME) is the per-update factor that doubles the size after
			// DOUBLE_TIME updates, about 1.00099 per frame.
			scale_rate = (float)Math.Pow(Math.E, Math.Log(2) / DOUBLE_TIME);
			powerbar = new PowerBar();
			power = MAX_POWER;

			hair = new List<Hair>();
			// Each row adds the left columns 0 to 5 in order, then the right columns 11 down to 6.
			// Cells outside the body or near the eye are dropped.
			for (int j = 0; j < HAIR_GRID; j++) {
				for (int i = 0; i < 6; i++) {
					CreateHair(i, j);
				}
				for (int i = 11; i >= 6; i--) {
					CreateHair(i, j);
				}
			}


			// The frames of the player before this one are released.
			if (prerenders != null) {
				for (int i = 0; i < prerenders.Length; i++) {
					prerenders[i].Dispose();
				}
			}

			// The 128 frames replay an accelerate-then-brake run. For the first 64 the hair is
			// driven by a speed that grows by PLAYER_ACCEL up to the cap; for the last 64 it falls
			// by PLAYER_DECEL to 0. Each frame is rendered before the hair step it shows.
			prerenders = new RenderTarget2D[128];
			float xv = 0.0f;
			for (int i = 0; i < prerenders.Length; i++) {
				int size_pixels = (int)(Global.ScaleToScreen(48));
				prerenders[i] =
					new RenderTarget2D(Global.graphics.GraphicsDevice, size_pixels, size_pixels);
				Global.graphics.GraphicsDevice.SetRenderTarget(prerenders[i]);
				Global.graphics.GraphicsDevice.Clear(Color.Transparent);
				PreRenderFrame();

				if (i < prerenders.Length / 2) {
					if ((xv += PLAYER_ACCEL) > PLAYER_MAX_SPEED) {
						xv = PLAYER_MAX_SPEED;
					}
				} else {
					if ((xv -= PLAYER_DECEL) < 0.0f) {
						xv = 0.0f;
					}
				}
				for (int j = 0; j < hair.Count; j++) {
					hair[j].Update(new Vector2(xv, 0));
				}
			}

			Init();
		}

		void CreateHair(int x, int y)
		{
			// Grid cell (x, y) in 0 to 11 maps to xp and yp in [0,1], then to a body position with
			// x in [-0.4, 0.4] and y in [-0.5, 0.4].
			float xp = x / (HAIR_GRID - 1.0f);
			float yp = y / (HAIR_GRID - 1.0f);
			float xpos = -0.4f + 0.8f * xp;
			float ypos = -0.5f + 0.9f * yp;
			Vector2 v = new Vector2(xpos, ypos);

			float maxdist = 0.6f; // distance from middle
			if (v.LengthSquared() > maxdist * maxdist) {
				return;
			}

			float mineyedist = 0.23f;
			if ((v - new Vector2(EYE_XPOS, EYE_YPOS)).LengthSquared() < mineyedist * mineyedist) {
				return;
			}

			// Jitter is in [-0.02, 0.02).
			xpos += Global.RndFloat(0.04f) - 0.02f;
			ypos += Global.RndFloat(0.04f) - 0.02f;

			// The hair angle is blended across the four corner constants. At (0,0) it is -π/4
			// (top-left) and at (1,0) it is π/4 (top-right). At (0,1) it is -3π/4 and at (1,1) it
			// is 3π/4, so the hair fans outward from the body.
			float tlangle = HAIR_TL_ANGLE + MathHelper.PiOver2 * xp;
			float blangle = HAIR_BL_ANGLE + 3 * MathHelper.PiOver2 * xp;
			float ang = tlangle + (blangle - tlangle) * yp;
			ang += Global.RndFloat(0.2f) - 0.1f;

			hair.Add(new Hair(new Vector2(xpos,ypos), ang)); 
		}

		/// <summary>
		/// Renders one frame at 512 pixels into a fresh target and writes it to player.png in the
		/// working folder, upscaled to 2048 square.
		/// </summary>
		void PlayerSnapshot()
		{
			RenderTarget2D target =
				new RenderTarget2D(Global.graphics.GraphicsDevice, 512, 512);
			Global.graphics.GraphicsDevice.SetRenderTarget(target);
			Global.graphics.GraphicsDevice.Clear(Color.Transparent);
			PreRenderFrame();

			Global.graphics.GraphicsDevice.SetRenderTarget(null);

			System.IO.FileStream stream =
				new System.IO.FileStream("player.png", System.IO.FileMode.Create,
					System.IO.FileAccess.Write, System.IO.FileShare.Write);
			target.SaveAsPng(stream, 2048, 2048);
			stream.Close();
		}

		/// <summary>
		/// Respawn: restores the position and size saved by the constructor, resets motion, and
		/// eases the camera back. Only in tutorial mode is power refilled.
		/// </summary>
		public override void ReInit(Map map)
		{
			pos = Global.restartpos;
			scale = Global.restartscale;
			Init();
			SetMapView(map, false);
			if ((playerflags & Player_Flags.Tutorial) != 0) {
				power = MAX_POWER;
			}

			base.ReInit(map);
		}

		public void Init()
		{
			vector.X = 0.0f;
			vector.Y = PLAYER_GRAVITY;
			deadblobs = null;
			landsquidgevector = Vector2.One;
			landsquidgescale = Vector2.One;
			leftsquidgevector = Vector2.One;
			leftsquidgescale = Vector2.One;
			rightsquidgevector = Vector2.One;
			rightsquidgescale = Vector2.One;
			leftslidecount = 0;
			rightslidecount = 0;
			onground = true;
			faceright = true;
			foottime = 1.5f;
		}

		/// <summary>
		/// With a fixed view active this is the view's width over 32; otherwise it is the player's
		/// own width.
		/// </summary>
		public float ScaleForRelativeStuff
		{
			get {
				if (view != null) {
					return view.Width / 32f;
				} else {
					return scale.X;
				}
			}
		}

		public void Tutorial()
		{
			playerflags |= Player_Flags.Tutorial;
			playerflags |= Player_Flags.Tutorial_NoScale;
			playerflags |= Player_Flags.Tutorial_NoPower;
		}

		public void Tutorial_CanUsePower()
		{
			playerflags &= ~Player_Flags.Tutorial_NoPower;
		}

		public void Tutorial_CanScale()
		{
			playerflags &= ~Player_Flags.Tutorial_NoScale;
		}

		public void SetInitialView(Map map)
		{
			SetMapView(map, true);
		}

		public override void Update(Map map, Objects objects)
		{
			if (deadblobs != null) {
				for (int i = 0; i < deadblobs.Length; i++) {
					deadblobs[i].Update(map, objects);
				}
			} else {
				MoveUpdate(map, objects);
			}

			// The arrow fades in over 50 frames while the player is alive and small on screen
			// (scale times map scale below 6), and fades out again otherwise.
			if (scale.X * map.ScaleForRelativeStuff < 6 && deadblobs == null) {
				if ((arrowalpha += 0.02f) > 1.0f) {
					arrowalpha = 1.0f;
				}
			} else {
				if ((arrowalpha -= 0.02f) < 0.0f) {
					arrowalpha = 0.0f;
				}
			}

			SetMapView(map, false);
			base.Update(map, objects);
		}

		void MoveUpdate(Map map, Objects objects)
		{
			Direction hit = Move(map, objects);
			// Move reports which sides were hit this step, and that drives landing, wall sliding
			// and grounding.
			onground = ((hit & Direction.Down) != 0);
			if ((hit & Direction.Down) != 0) {
				// A hard landing squashes the body. For example, vector.Y = 0.3 gives a squidge
				// vector of (1.03, 0.97): wider and shorter.
				if (vector.Y > 0.1f) {
					landsquidgevector.X = 1.0f + vector.Y * 0.1f;
					landsquidgevector.Y = 1.0f - vector.Y * 0.1f;
					Sound.PlaySound("Land");
				}
				vector.Y = 0.0f;
			}
			if ((hit & Direction.Up) != 0) {
				vector.Y = 0.0f;
			}

			// Move particles
			for (int a = 0; a < hair.Count; a++) {
				hair[a].Update(vector);
			}

			// Touching a wall squashes that side by the horizontal speed and opens a
			// SLIDE_COUNT-frame window for a wall jump. The other wall's window is cleared.
			if ((hit & Direction.Left) != 0) {
				leftsquidgevector.X += vector.X * 0.2f;
				leftsquidgevector.Y -= vector.X * 0.2f;
				leftslidecount = SLIDE_COUNT;
				rightslidecount = 0;
			} else if ((hit & Direction.Right) != 0) {
				rightsquidgevector.X -= vector.X * 0.2f;
				rightsquidgevector.Y += vector.X * 0.2f;
				leftslidecount = 0;
				rightslidecount = SLIDE_COUNT;
			} else {
				if (leftslidecount > 0) {
					leftslidecount--;
				}
				if (rightslidecount > 0) {
					rightslidecount--;
				}
			}

			// Against a wall, horizontal speed is dropped and the fall speed is eased toward 0.1,
			// so the player slides down rather than falling freely.
			if ((hit & Direction.Left) != 0 || (hit & Direction.Right) != 0) {
				vector.X = 0.0f;
				vector.Y = Global.TendTo(vector.Y, PLAYER_DECEL, 0.1f);
			} else {
				float grav = 1;
				// Rising without A held doubles gravity, so releasing the button early cuts the
				// jump short.
				if (vector.Y < 0 && !Input.ButtonHit(Input.Button.A, true, false)) {
					grav = 2;
				}
				vector.Y += grav * PLAYER_GRAVITY;
			}

			if (!reachedgoal && Input.ButtonHit(Input.Button.Right, true, false)) {
				vector.X += PLAYER_DECEL*1.2f;
				if (vector.X > PLAYER_MAX_SPEED) {
					vector.X = PLAYER_MAX_SPEED;
				}
			} else if (!reachedgoal && Input.ButtonHit(Input.Button.Left, true, false)) {
				vector.X -= PLAYER_DECEL*1.2f;
				if (vector.X < -PLAYER_MAX_SPEED) {
					vector.X = -PLAYER_MAX_SPEED;
				}
			}

			vector.X = Global.TendToZero(vector.X, PLAYER_DECEL);

			if (vector.X > 0.0f) {
				faceright = true;
			} else if (vector.X < 0.0f) {
				faceright = false;
			} else {
				// Standing still parks foottime at 1.5, the middle of the braking half of the
				// frame ring. Airborne then overrides it to 1.0, the start of that half.
				foottime = 1.5f;
			}

			if (!onground) {
				foottime = 1.0f;
			}

			if (!reachedgoal && Input.ButtonHit(Input.Button.A, true, true)) {
				Jump();
			}

			// foottime advances in proportion to speed and wraps at 2. At top speed, 0.35 * 1.2 =
			// 0.42 per frame.
			if ((foottime += (float)Math.Abs(1.2f * vector.X)) >= 2.0f) {
				foottime -= 2.0f;
			}

			// This is reset every frame; ScaleUp may then set 0.8 (growing faster) or 2.0 (power
			// use) for the bar's pulse.
			powerbar.TargetScale = 1.0f;
			if (!reachedgoal && (playerflags & Player_Flags.Tutorial_NoScale) == 0) {
				ScaleUp(map, objects);
			}
			powerbar.Update();
			UpdateSquidge(ref landsquidgescale, ref landsquidgevector);
			UpdateSquidge(ref leftsquidgescale, ref leftsquidgevector);
			UpdateSquidge(ref rightsquidgescale, ref rightsquidgevector);

			Input.IsItMe();

			// The X button triggers an instant self-kill, which acts as a restart.
			if (!reachedgoal && Input.ButtonHit(Input.Button.X, true, true)) {
				Kill(Vector2.Zero);
			}
		}

		void Jump()
		{
			// A jump needs ground contact or an open wall-slide window. With both, the ground jump
			// wins.
			if (onground || leftslidecount > 0 || rightslidecount > 0) {
				if (onground) {
					Sound.PlaySound("Jump");
					// A bouncing body gives a higher jump. Right after a landing,
					// landsquidgevector.Y - 1 is negative, so the speed is the base 0.5. While the
					// spring is stretching back past rest, the positive part is added six-fold.
					vector.Y = -CalcJumpSpeed(landsquidgevector.Y - 1.0f);
				} else {
					float ang;
					float speed = 0.5f;
					if (leftslidecount > 0) {
						// A wall jump leaves at 0.4 radians off vertical, away from the wall:
						// speed 0.5 gives about 0.195 across and 0.46 up. Clearing the slide count
						// stops a second jump off the same wall.
						ang = 0.4f;
						leftslidecount = 0;
					} else {
						ang = -0.4f;
						rightslidecount = 0;
					}
					Sound.PlaySound("Jump");
					vector.X = speed * (float)Math.Sin(ang);
					vector.Y = -speed * (float)Math.Cos(ang);
				}
			}
		}

		float CalcJumpSpeed(float vector)
		{
			float ret = 0 + 6 * vector;
			if (ret > 0) {
				return 0.5f + ret;
			} else {
				return 0.5f;
			}
		}

		/// <summary>
		/// First the multiplier decays 5% toward 1. Then it is pulled by how far the scale is from
		/// 1. Multiplying the scale by it gives a springy wobble that settles at scale (1,1).
		/// </summary>
		void UpdateSquidge(ref Vector2 scale, ref Vector2 vector)
		{
			vector = (vector - Vector2.One) * 0.95f + Vector2.One;
			vector = vector * ((Vector2.One / scale - Vector2.One) * 0.02f + Vector2.One);
			scale = scale * vector;
		}

		public void ScaleUp(Map map, Objects objects)
		{
			// A local copy, so the extra growth from the triggers and the tutorial applies to this
			// frame only.
			float scale_rate = this.scale_rate;
			if (powersounddelay > 0) {
				powersounddelay--;
			}
			if ((playerflags & Player_Flags.Tutorial_NoPower) == 0) {
				// While this trigger is held and power remains, growth is skipped for the frame
				// entirely.
				if (Input.Trigger(true, true) > 0.5f && UsePower()) {
					return;
				}
				if (Input.Trigger(false, true) > 0.5f) {
					PowerSound("Grow");
					// The rate goes from r to 2r - 1, which doubles the excess growth and halves
					// the time to double in size (about 350 frames).
					scale_rate += this.scale_rate - 1;
					powerbar.TargetScale = 0.8f;
				}
			}

			// Some extra scaling at the start of the tutorial:
			if ((playerflags & Player_Flags.Tutorial) != 0 && scale.X < Global.restartscale.X) {
				scale_rate += 7 * (this.scale_rate - 1);
			}

			// Scale up about the player's feet:
			Vector2 feetpos = pos + new Vector2(scale.X / 2, scale.Y);
			Vector2 newsize = scale * scale_rate;
			Vector2 newpos = feetpos - new Vector2(newsize.X / 2, newsize.Y * 1.0001f);

			// Check the top first:
			Vector2 topchkpos = new Vector2(pos.X, newpos.Y);
			Vector2 topchksize = new Vector2(scale.X, newsize.Y - scale.Y);
			float top;
			if (objects.Collide(map, false, topchkpos, topchksize, Direction.Up, out top)) {
				newpos.Y = top;

				Vector2 botchkpos = new Vector2(pos.X, pos.Y + scale.Y);
				Vector2 botchksize = new Vector2(scale.X, newpos.Y + newsize.Y - (pos.Y + scale.Y));
				float bot;
				// No need to check Objects:
				if (map.Collide(botchkpos, botchksize, Direction.Down, out bot)) {
					if ((playerflags & Player_Flags.Tutorial) != 0 || !UsePower()) {
						Kill(Vector2.Zero);
					}
					return;
				}
			}

			// Growth that hits something on the left pushes the new box to start at that edge, so
			// the growth goes to the right instead.
			Vector2 leftchkpos = new Vector2(newpos.X, newpos.Y);
			Vector2 leftchksize = new Vector2(pos.X - newpos.X, newsize.Y);
			float left;
			if (objects.Collide(map, false, leftchkpos, leftchksize, Direction.Left, out left)) {
				newpos.X = left;
			}

			Vector2 rightchkpos = new Vector2(pos.X + scale.X, newpos.Y);
			Vector2 rightchksize = new Vector2(newpos.X + newsize.X - (pos.X + scale.X), newsize.Y);
			float right;
			if (objects.Collide(map, false, rightchkpos, rightchksize, Direction.Right, out right)) {
				// A hit on the right pulls the box back so that its right edge sits just short of
				// the obstacle. The map to the left is then rechecked, and a squeeze there is
				// handled like the top and bottom case.
				newpos.X = right - newsize.X * 1.000001f;

				Vector2 chkpos = new Vector2(newpos.X, newpos.Y);
				Vector2 chksize = new Vector2(pos.X - newpos.X, newsize.Y);
				float other;
				// No need to check Objects:
				if (map.Collide(chkpos, chksize, Direction.Left, out other)) {
					if ((playerflags & Player_Flags.Tutorial) != 0 || !UsePower()) {
						Kill(Vector2.Zero);
					}
					return;
				}
			}

			// All is well
			pos = newpos;
			scale = newsize;
		}

		bool UsePower()
		{
			if (power <= 0) {
				return false;
			}
			PowerSound("Shrink");
			powerbar.TargetScale = 2.0f;
			power--;
			return true;
		}

		void SetMapView(Map map, bool force)
		{
			// Fixed views are looked up at the player's centre, sized 512 times its width. Without
			// one, the camera follows the player and zooms so that it covers ScaleToScreen(12),
			// with the zoom never below 0.5.
			view = View.FindViewAt(Centre, scale.X * 512);

			Vector2 mapcentre;
			float mapscale;
			if (view != null) {
				view.GetView(out mapcentre, out mapscale);
			} else {
				mapcentre = Centre;
				mapscale = Global.ScaleToScreen(12) / scale.X;
				if (mapscale < 0.5f) {
					mapscale = 0.5f;
				}
			}

			// force snaps the camera at once; otherwise only the targets are set, so the camera
			// moves toward them over time.
			if (force) {
				map.Centre = mapcentre;
				map.Scale = mapscale;
			} else {
				map.TargetCentre = mapcentre;
				map.TargetScale = mapscale;
			}
		}

		public int DoubleLife
		{
			get {
				// This inverts the growth factor and should return about DOUBLE_TIME. Float
				// rounding and the truncating cast may give one less.
				double log2 = Math.Log(2) / Math.Log(scale_rate);
				return (int)log2;
			}
		}
		public bool Dead
		{
			get { return deadblobs != null; }
		}

		public void Kill(Vector2 hitvector)
		{
			// Only the first kill counts. The body bursts into BLOB_COUNT blobs of 0.4 its size,
			// placed at random within its box, and each carries the player's velocity plus the hit
			// push.
			if (deadblobs == null) {
				Sound.PlaySound("Death");
				deadblobs = new PlayerBlob[PlayerBlob.BLOB_COUNT];

				for (int i = 0; i < deadblobs.Length; i++) {
					// Create a blob in a random position!

					Vector2 pos = Vector2.Zero;
					Vector2 newsize = scale * 0.4f;

					pos.X = this.pos.X + newsize.X / 2 +
						Global.RndFloat(scale.X - newsize.X);
					pos.Y = this.pos.Y + newsize.Y / 2 +
						Global.RndFloat(scale.Y - newsize.Y);
					deadblobs[i] = new PlayerBlob(pos, vector + hitvector, newsize);
				}
				vector = Vector2.Zero;
			}
		}
		
		public bool ReachedGoal { get { return reachedgoal; } set { reachedgoal = value; } }

		[Flags]
		enum Player_Flags : int
		{
			Tutorial = 0x0001,
			Tutorial_NoScale = 0x0002,
			Tutorial_NoPower = 0x0004,
		}

		public override void Draw(Map map)
		{
			if (deadblobs != null) {
				for (int i = 0; i < deadblobs.Length; i++) {
					deadblobs[i].Draw(map);
				}
			}

			base.Draw(map);
		}


		public void PreRender()
		{
			powerbar.PreRender();
		}

		public void DrawNow(Map map)
		{
			if (deadblobs == null) {
				// The three squidge scales are combined. Each centre offset then shifts the
				// drawing so that the wobble appears anchored to the floor or wall that caused it.
				Vector2 newscale = scale * leftsquidgescale * rightsquidgescale * landsquidgescale;

				Vector2 newpos = Centre;
				newpos.Y += scale.Y * 0.5f * (1.0f - landsquidgescale.Y);
				newpos.X -= scale.Y * 0.5f * (1.0f - leftsquidgescale.X);
				newpos.Y += scale.Y * 0.5f * (1.0f - leftsquidgescale.Y);
				newpos.X += scale.X * 0.5f * (1.0f - rightsquidgescale.X);
				newpos.Y += scale.Y * 0.5f * (1.0f - rightsquidgescale.Y);

				float val = Colors.PLAYER_VAL;
				// While any squidge is still stretching, the body darkens. For example, a bump of
				// 1.03 lowers the value by 0.18. The last vertex, the highlight, keeps its colour.
				float bump = landsquidgevector.Y * leftsquidgevector.X * rightsquidgevector.X;
				if (bump > 1) {
					val -= 6 * (bump - 1f);
				}
				Color color = Colors.HSVtoColor(Colors.PLAYER_HUE, Colors.PLAYER_SAT, val);
				for (int i = 0; i < bodyverts.Length - 1; i++) {
					bodyverts[i].Color = color;
				}

				Matrix newworld = Matrix.CreateScale(newscale.X, newscale.Y, 0.0f) *
					Matrix.CreateTranslation(newpos.X, newpos.Y, 0.0f);
				effect.View = map.GetView();
				effect.Projection = Global.projection;
				effect.World = newworld;
				effect.CurrentTechnique.Passes[0].Apply();

				Global.graphics.GraphicsDevice.DrawUserIndexedPrimitives(PrimitiveType.TriangleList,
					bodyverts, 0, bodyverts.Length,
					bodyindices, 0, bodyindices.Length / 3);

				// The body is drawn first, because it is symmetric. Only the eye and hair are
				// mirrored across x = 0 when facing left, which moves the eye to the left side.
				if (!faceright) {
					newworld = Matrix.CreateReflection(new
							Plane(1, 0, 0, 0)) * newworld;
					effect.World = newworld;
				}
				effect.CurrentTechnique.Passes[0].Apply();
				Global.graphics.GraphicsDevice.DrawUserIndexedPrimitives(PrimitiveType.TriangleList,
					eyeverts, 0, eyeverts.Length,
					eyeindices, 0, eyeindices.Length / 3);

				Microsoft.Xna.Framework.Graphics.Effect hairEffect = ContentStore.Effects.basic;
				// The hair shader receives the whole world-view-projection in its Projection
				// parameter, so it shares the body's flip and placement.
				hairEffect.Parameters["Projection"].SetValue(
					newworld * map.GetView() * Global.projection);
				Hair.Reset();

				for (int i = 0; i < hair.Count; i++) {
					hair[i].Draw();
				}

				Hair.DrawAll(map);
			}

			if (arrowalpha > 0.0f) {
				DrawArrow(map);
			}

			if ((playerflags & Player_Flags.Tutorial_NoPower) == 0) {
				powerbar.Draw(power / (float)MAX_POWER);
			}
		}

		void DrawArrow(Map map)
		{
			Texture2D arrow = ContentStore.arrow;
			Vector2 screenPos = map.WorldToScreen(
				new Vector2(this.pos.X + scale.X / 2, this.pos.Y));
			// Rotated by π, the arrow points down at the top-centre of the player. Its origin is
			// 64 texture pixels from the top edge.
			Vector2 origin = new Vector2(arrow.Width / 2.0f, 64);
			Color color = new Color(1, 1, 1, arrowalpha);
			// Non-premultiplied blending lets the colour's alpha, arrowalpha, fade the arrow.
			batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
			batch.Draw(arrow, screenPos, null, color, MathHelper.Pi, origin,
				Global.ScaleToScreen(0.4f), SpriteEffects.None, 0);
			batch.End();
		}

		void PreRenderFrame()
		{
			// The base colour is restored first, so a darkened frame left by DrawNow does not get
			// baked into the pre-renders.
			for (int i = 0; i < bodyverts.Length - 1; i++) {
				bodyverts[i].Color = Colors.HSVtoColor(
					Colors.PLAYER_HUE, Colors.PLAYER_SAT, Colors.PLAYER_VAL);
			}

			effect.View = Matrix.Identity;
			// The view is 1.8 units wide and centred, which frames the ±0.5 body and its hair. The
			// negative height flips y so that +y points down, as in the world.
			effect.Projection = Matrix.CreateOrthographic(2.0f - 0.2f, -(2.0f - 0.2f), -1.0f, 1.0f);
			effect.World = Matrix.Identity;
			effect.CurrentTechnique.Passes[0].Apply();

			Global.graphics.GraphicsDevice.DrawUserIndexedPrimitives(PrimitiveType.TriangleList,
				bodyverts, 0, bodyverts.Length,
				bodyindices, 0, bodyindices.Length / 3);

			Global.graphics.GraphicsDevice.DrawUserIndexedPrimitives(PrimitiveType.TriangleList,
				eyeverts, 0, eyeverts.Length,
				eyeindices, 0, eyeindices.Length / 3);

			Microsoft.Xna.Framework.Graphics.Effect hairEffect = ContentStore.Effects.basic;
			hairEffect.Parameters["Projection"].SetValue(effect.Projection);

			// With hair! With hair!
			Hair.Reset();
			for (int i = 0; i < hair.Count; i++) {
				hair[i].Draw();
			}

			// A null map is passed because frames are drawn in local space with no camera.
			Hair.DrawAll(null);
		}
	}
}
