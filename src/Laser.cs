/*
 * Runs a map-placed laser emitter that fires in one direction until the map blocks it, killing the
 * player on contact and throwing sparks from the hit point. The beams of all lasers are packed
 * into one static vertex array drawn with a BasicEffect, while emitter bodies go through a shared
 * Instances batch. Reset zeroes both, Draw fills them, and DrawAll draws them. One looping sound
 * cue is shared: ResetSound runs, then every laser's Update, then AdjustSound sets the cue from
 * the nearest laser.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using System.IO;

namespace GrowingPains {

//laser, it goes until it hits something
internal class Laser : Mover {
	const int LASER_COUNT = 124, CIRCLE_SEGS = 16;
	const float THICKNESS = 0.1f;
	/// <summary>
	/// The base mesh is two quads (4 triangles, 8 vertices) plus a 16-triangle fan with a centre
	/// vertex, giving 20 triangles, 25 vertices and 60 indices.
	/// </summary>
	const int PRIM_COUNT = 20, VERTEX_COUNT = 25, INDEX_COUNT = 60;
	const int MAX_LASERS = 64;

	static BasicEffect effect;
	static int nextid = 0;
	static Instances<VertexPositionColor> instances;
	/// <summary>
	/// Room for MAX_LASERS beams, with six vertices and 12 indices (four triangles) each, filled by
	/// Draw at slot nextid.
	/// </summary>
	static VertexPositionColor[] verts = new VertexPositionColor[MAX_LASERS * 2 * 3];
	static short[] indices = new short[MAX_LASERS * 2 * 3 * 2];
	static Cue sound;
	static float closestsound;

	Player player;
	Direction dirn; //direction
	Vector2 hitpos; //position it collides with
	Spark[] sparks; //sparks track
	int nextspark; //next spark to trigger

	//static initialisation, loads content
	public static void StaticInit() {
		effect = new BasicEffect(Global.graphics.GraphicsDevice);
		effect.VertexColorEnabled = true;
		effect.World = Matrix.Identity; //we'll leave it here because it won't change
		for (int i = 0; i < MAX_LASERS; ++i) {
			// Edge vertices are transparent and centre vertices opaque, so the beam fades out
			// toward both sides across its width.
			verts[i * 6].Color = new Color(1f, 1f, 1f, 0.0f);
			verts[i * 6 + 1].Color = new Color(1f, 1f, 1f, 1.0f);
			verts[i * 6 + 2].Color = new Color(1f, 1f, 1f, 0.0f);
			verts[i * 6 + 3].Color = new Color(1f, 1f, 1f, 0.0f);
			verts[i * 6 + 4].Color = new Color(1f, 1f, 1f, 1.0f);
			verts[i * 6 + 5].Color = new Color(1f, 1f, 1f, 0.0f);
			indices[i * 12] = (short)(i * 6);
			indices[i * 12 + 1] = (short)(i * 6 + 1);
			indices[i * 12 + 2] = (short)(i * 6 + 3);
			indices[i * 12 + 3] = (short)(i * 6 + 4);
			indices[i * 12 + 4] = (short)(i * 6 + 3);
			indices[i * 12 + 5] = (short)(i * 6 + 1);
			indices[i * 12 + 6] = (short)(i * 6 + 1);
			indices[i * 12 + 7] = (short)(i * 6 + 2);
			indices[i * 12 + 8] = (short)(i * 6 + 4);
			indices[i * 12 + 9] = (short)(i * 6 + 5);
			indices[i * 12 + 10] = (short)(i * 6 + 4);
			indices[i * 12 + 11] = (short)(i * 6 + 2);
		}
		VertexPositionColor[] baseverts = new VertexPositionColor[LASER_COUNT * VERTEX_COUNT];
		short[] baseindices = new short[LASER_COUNT * INDEX_COUNT];
		for (int i = 0; i < LASER_COUNT; ++i) {
			CreateBase(ref baseverts, ref baseindices, i);
		}
		instances = new Instances<VertexPositionColor>(
			baseverts, baseindices,
			VERTEX_COUNT, INDEX_COUNT,
			LASER_COUNT
		);
		sound = Sound.PlaySound("Laser", 1000f);
	}

	//create the base
	static void CreateBase(ref VertexPositionColor[] verts, ref short[] indices, int id) {
		int firstvert = id * VERTEX_COUNT;
		int firstind = id * INDEX_COUNT;
		// Vertices 0-3 form a 0.5-wide block from y 0 to 0.5, and vertices 4-7 form a 0.1-wide
		// barrel from y -0.5 to 0, the side that angle 0 points to under Global.AngleDistToVector.
		verts[firstvert] = new VertexPositionColor(
			new Vector3(-0.25f, 0, id), Color.Green
		);
		verts[firstvert + 1] = new VertexPositionColor(
			new Vector3(0.25f, 0, id), Color.White
		);
		verts[firstvert + 2] = new VertexPositionColor(
			new Vector3(-0.25f, 0.5f, id), Color.Gray
		);
		verts[firstvert + 3] = new VertexPositionColor(
			new Vector3(0.25f, 0.5f, id), Color.Gray
		);
		verts[firstvert + 4] = new VertexPositionColor(
			new Vector3(-0.05f, -0.5f, id), Color.Gray
		);
		verts[firstvert + 5] = new VertexPositionColor(
			new Vector3(0.05f, -0.5f, id), Color.Gray
		);
		verts[firstvert + 6] = new VertexPositionColor(
			new Vector3(-0.05f, 0, id), Color.Gray
		);
		verts[firstvert + 7] = new VertexPositionColor(
			new Vector3(0.05f, 0, id), Color.Gray
		);
		for (int i = 0; i < 2; ++i) {
			indices[firstind + i * 6] = (short)(firstvert + i * 4);
			indices[firstind + i * 6 + 1] = (short)(firstvert + i * 4 + 1);
			indices[firstind + i * 6 + 2] = (short)(firstvert + i * 4 + 2);
			indices[firstind + i * 6 + 3] = (short)(firstvert + i * 4 + 1);
			indices[firstind + i * 6 + 4] = (short)(firstvert + i * 4 + 3);
			indices[firstind + i * 6 + 5] = (short)(firstvert + i * 4 + 2);
		}
		for (int i = 0; i < CIRCLE_SEGS; ++i) {
			var angle = MathHelper.TwoPi * i / CIRCLE_SEGS;
			var position = Global.AngleDistToVector(angle, 0.25f);
			// Green shading runs from 0 to 1 with sin(angle), brightest at the +x side of the
			// circle.
			var color = new Color(0, 0.5f + 0.5f * (float)Math.Sin(angle), 0);
			verts[firstvert + 8 + i] = new VertexPositionColor(
				new Vector3(position, id), color
			);
			indices[firstind + 12 + i * 3] = (short)(firstvert + 8 + i);
			indices[firstind + 12 + i * 3 + 1] = (short)(firstvert + 8 + (i+1) % CIRCLE_SEGS);
			indices[firstind + 12 + i * 3 + 2] = (short)(firstvert + 8 + CIRCLE_SEGS);
		}
		verts[firstvert + 8 + CIRCLE_SEGS] = new VertexPositionColor(
			new Vector3(0, 0, id), new Color(0, 0.8f, 0)
		);
	}

	public static void ResetSound() {
		closestsound = 1000f;
	}

	public static void AdjustSound() {
		sound.SetVariable("Distance", closestsound);
	}

	public static void Reset() {
		nextid = 0;
		instances.Reset();
	}

	//draw lasers
	public static void DrawAll(Map map) {
		if (nextid == 0) { //if there's nothing to draw, don't bother
			return;
		}
		effect.Projection = Global.projection;
		effect.View = map.GetView();
		effect.CurrentTechnique.Passes[0].Apply();
		// Each beam uses 6 vertices and 4 triangles, so 3 lasers draw 18 vertices and 12
		// triangles.
		Global.graphics.GraphicsDevice.DrawUserIndexedPrimitives(
			PrimitiveType.TriangleList, verts, 0, nextid * 6, indices, 0, nextid*4
		);
		// Bodies are queued by the same Draw call as beams, so the early return above skips no
		// bodies.
		instances.DrawAll(ContentStore.Effects.basic, PrimitiveType.TriangleList);
	}

	//external constructor, called from map reading
	public Laser(BinaryReader reader, Map map, Objects objects, Player player) : base(ObjectType.Laser, reader, map, objects) {
		this.player = player;
		// This is read after the base constructor has taken the reader, so it follows the base
		// fields in the map data.
		dirn = (Direction)reader.ReadInt32();
		sparks = new Spark[100];
		for (int i = 0; i < sparks.Length; ++i) {
			sparks[i] = new Spark(scale.X);
		}
		FindHitPos(map);
	}

	//reinitialize
	public override void ReInit(Map map) {
		for (int i = 0; i < sparks.Length; ++i) {
			sparks[i].ReInit();
		}
		base.ReInit(map);
	}

	//update laser
	public override void Update(Map map, Objects objects) {
		// The hit point is recomputed first because CheckHitPlayer, CalculateSound and the new
		// sparks all use it.
		FindHitPos(map);
		CheckHitPlayer();
		CalculateSound(map);
		for (int i = 0; i < sparks.Length; ++i) {
			sparks[i].Update();
		}
		// Two ring slots restart per update, so each of the 100 sparks is reused every 50 updates.
		CreateSpark();
		CreateSpark(); //in case there are 2 sparks going off at the very start
		base.Update(map, objects);
	}

	//check if laser is hitting player
	void CheckHitPlayer() {
		// The danger rectangle runs from the laser's facing edge to hitpos and is 2*thick wide
		// around the beam's centre line. Rect takes top, bottom, left and right, and reorders
		// swapped pairs.
		float thick = THICKNESS * scale.X;
		Rect playerrect;
		if (dirn == Direction.Up) {
			playerrect = new Rect(hitpos.Y, pos.Y, Centre.X - thick, Centre.X + thick);
		} else if (dirn == Direction.Down) {
			playerrect = new Rect(pos.Y + scale.Y, hitpos.Y, Centre.X - thick, Centre.X + thick);
		} else if (dirn == Direction.Left) {
			playerrect = new Rect(Centre.Y - thick, Centre.Y + thick, hitpos.X, pos.X);
		} else {
			playerrect = new Rect(Centre.Y - thick, Centre.Y + thick, pos.X + scale.X, hitpos.X);
		}
		if (player.Hit(playerrect)) {
			player.Kill(Vector2.Zero);
		}
	}

	//create spark
	void CreateSpark() {
		// Sparks head back toward the emitter, spread up to 1.4 radians either side, with a vector
		// length of 0.1 to 0.2.
		float angle = Global.AngleFromDirn(Global.Opposite(dirn));
		angle += Global.RndFloat(2.8f) - 1.4f;
		float dist = THICKNESS + Global.RndFloat(THICKNESS);
		var vector = Global.AngleDistToVector(angle, dist);
		sparks[nextspark].Start(hitpos, vector);
		if (++nextspark == sparks.Length) {
			nextspark = 0;
		}
	}

	void FindHitPos(Map map) {
		Vector2 root, size;
		float thick = THICKNESS * scale.X;
		// The probe strip is 2*thick wide and 256*scale.X long, starting at the facing edge. With
		// scale.X 1, facing Up gives root pos+(0.4,-256) and size (0.2,256).
		float dist = 256f * scale.X;
		float hit;
		if (dirn == Direction.Up || dirn == Direction.Down) {
			size = new Vector2(thick * 2, dist);
			if (dirn == Direction.Up) {
				root = pos + new Vector2(scale.X/2 - thick, -dist);
			} else {
				root = pos + new Vector2(scale.X/2 - thick, scale.Y);
			}
			map.Collide(root, size, dirn, out hit);
			// hit is used as the beam's end coordinate along its axis, and the other coordinate is
			// the laser's centre line.
			hitpos = new Vector2(pos.X + scale.X/2, hit);
		} else if (dirn == Direction.Left || dirn == Direction.Right) {
			size = new Vector2(dist, thick * 2);
			if (dirn == Direction.Left) {
				root = pos + new Vector2(-dist, scale.Y/2 - thick);
			} else {
				root = pos + new Vector2(scale.X, scale.Y/2 - thick);
			}
			map.Collide(root, size, dirn, out hit);
			hitpos = new Vector2(hit, pos.Y + scale.Y/2);
		}
	}

	void CalculateSound(Map map) {
		float dist1 = Sound.CalculateDistance(map, Centre, scale.X);
		float dist2 = Sound.CalculateDistance(map, hitpos, scale.X);
		// The nearer of the emitter and the hit point counts, and it is kept only if it is below
		// the current minimum.
		float dist = Math.Min(dist1, dist2);
		if (dist < closestsound) closestsound = dist;
	}

	//draw the laser
	public override void Draw(Map map) {
		float angle = Global.AngleFromDirn(dirn);
		// These are perpendicular offsets of THICKNESS*scale.X; facing Up (angle 0) with scale 1,
		// they are (-0.1,0) and (0.1,0).
		var offset1 = Global.AngleDistToVector(angle - MathHelper.PiOver2, THICKNESS * scale.X);
		var offset2 = Global.AngleDistToVector(angle + MathHelper.PiOver2, THICKNESS * scale.X);
		// toppos is the middle of the emitter's facing edge, where the beam starts.
		var toppos = pos;
		if (dirn == Direction.Up) {
			toppos += new Vector2(scale.X/2, 0);
		} else if (dirn == Direction.Down) {
			toppos += new Vector2(scale.X/2, scale.Y);
		} else if (dirn == Direction.Left) {
			toppos += new Vector2(0, scale.Y/2);
		} else if (dirn == Direction.Right) {
			toppos += new Vector2(scale.X, scale.Y/2);
		}
		verts[nextid*6].Position = new Vector3(toppos + offset2, 0);
		verts[nextid*6+1].Position = new Vector3(toppos, 0);
		verts[nextid*6+2].Position = new Vector3(toppos + offset1, 0);
		verts[nextid*6+3].Position = new Vector3(hitpos + offset2, 0);
		verts[nextid*6+4].Position = new Vector3(hitpos, 0);
		verts[nextid*6+5].Position = new Vector3(hitpos + offset1, 0);
		nextid++;
		for (int i = 0; i < sparks.Length; ++i) {
			sparks[i].Draw();
		}
		// The body is drawn at the laser's centre, rotated by its direction, with alpha 1.
		instances.Draw(Centre, Global.AngleFromDirn(dirn), scale.X, 1);
		base.Draw(map);
	}

	public override Rect? DrawRect {
		get { return null; }
	}

}

}
