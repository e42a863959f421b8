/*
 * Runs a pool of 64 glowing particles that bounce off the map under their own gravity and leave a
 * trail of circles, all drawn through one shared Instances batch. StaticInit builds the circle
 * mesh and then fills the pool; New recycles pool slots in turn, and UpdateAll and DrawAll visit
 * only enabled blobs.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GrowingPains {
internal class GlowBlob : GameObject {
	const int GLOWBLOB_COUNT = 124, CIRCLE_SEGS = 16;
	/// <summary>
	/// Each circle is a 16-triangle fan round a centre vertex, so each copy has 17 vertices and 48
	/// indices.
	/// </summary>
	const int PRIM_COUNT = CIRCLE_SEGS, VERTEX_COUNT = CIRCLE_SEGS + 1, INDEX_COUNT = CIRCLE_SEGS * 3;

	static Instances<VertexPositionColor> instances;
	static GlowBlob[] bloblist;
	static int nextblob;
	Vector2[] prevpos;
	int curpos, endpos;
	Vector2 gravity;
	float hue;
	int time;

	public static void StaticInit() {
		VertexPositionColor[] verts = new VertexPositionColor[GLOWBLOB_COUNT * VERTEX_COUNT];
		short[] indices = new short[GLOWBLOB_COUNT * INDEX_COUNT];
		for (int blob = 0; blob < GLOWBLOB_COUNT; ++blob) {
			int firstvert = blob * VERTEX_COUNT;
			int firstind = blob * INDEX_COUNT;
			for (int i = 0; i < CIRCLE_SEGS; ++i) {
				var angle = MathHelper.TwoPi * i / CIRCLE_SEGS;
				var position = Global.AngleDistToVector(angle, 0.5f);
				// Copies differ only in z, which holds their index and matches the instance slot
				// each copy is drawn with.
				verts[firstvert + i] = new VertexPositionColor(
					new Vector3(position, blob), Color.White
				);
				indices[firstind + i * 3] = (short)(firstvert + i);
				indices[firstind + i * 3 + 1] = (short)(firstvert + (i+1) % CIRCLE_SEGS);
				indices[firstind + i * 3 + 2] = (short)(firstvert + CIRCLE_SEGS);
			}
			verts[firstvert + CIRCLE_SEGS] = new VertexPositionColor(
				new Vector3(0, 0, blob), Color.White
			);
		}
		instances = new Instances<VertexPositionColor>(
			verts, indices,
			VERTEX_COUNT, INDEX_COUNT,
			GLOWBLOB_COUNT
		);
		StaticReInit();
	}

	public static void StaticReInit() {
		bloblist = new GlowBlob[64];
		for (int i = 0; i < bloblist.Length; ++i) {
			bloblist[i] = new GlowBlob();
		}
	}

	public static void UpdateAll(Map map, Objects objects) {
		for (int i = 0; i < bloblist.Length; ++i) {
			if (!bloblist[i].Disabled) {
				bloblist[i].Update(map, objects);
			}
		}
	}

	public static void Reset() {
		instances.Reset();
	}

	public static void DrawAll(Map map) {
		for (int i = 0; i < bloblist.Length; ++i) {
			if (!bloblist[i].Disabled) {
				bloblist[i].Draw(map);
			}
		}
		instances.DrawAll(ContentStore.Effects.basic, PrimitiveType.TriangleList);
	}

	//create new glow blob
	public static void New(Vector2 pos, Vector2 scale, Vector2 vector, float gravityangle, float hue) {
		// Once all 64 blobs are live, the least recently started one is restarted.
		bloblist[nextblob].Start(pos, scale, vector, gravityangle, hue);
		if (++nextblob == bloblist.Length) {
			nextblob = 0;
		}
	}

	//constructor, the blob starts disabled
	public GlowBlob() : base(ObjectType.GlowBlob) {
		prevpos = new Vector2[64];
		Disabled = true;
	}

	//start the glow blob going
	void Start(Vector2 pos, Vector2 scale, Vector2 vector, float gravityangle, float hue) {
		this.pos = pos;
		this.scale = scale;
		this.vector = vector;
		this.gravity = Global.AngleDistToVector(gravityangle, 0.01f);
		this.hue = hue;
		this.endpos = -1;
		time = 60 + Global.rnd.Next(30);
		Disabled = false;
		// Filling the ring with the start point stops Draw, which walks all 64 slots, from showing
		// points left from the blob's previous run.
		for (int i = 0; i < prevpos.Length; ++i) {
			prevpos[i] = pos;
		}
	}

	public override void Update(Map map, Objects objects) {
		var oldcentre = Centre;
		var collides = Move(map, objects);
		if ((collides & Direction.Left) != 0 || (collides & Direction.Right) != 0) {
			// On a bounce the hit velocity part flips and keeps 70%, so an X of 2 becomes -1.4.
			vector.X = -vector.X * 0.7f;
		}
		if ((collides & Direction.Up) != 0 || (collides & Direction.Down) != 0) {
			vector.Y = -vector.Y * 0.7f;
		}
		vector += gravity;
		// Two points are stored per update, the midpoint and the new centre, so the 64-slot ring
		// spans 32 updates.
		AddNewPos((oldcentre + Centre) / 2);
		AddNewPos(Centre);
		if (time > 0) {
			if (--time == 0) {
				// After 60 to 89 updates, endpos marks the oldest slot; with two points written
				// per update, curpos gets back to it 32 updates later and the blob disables.
				endpos = curpos;
			}
		} else if (curpos == endpos) {
			Disabled = true;
		}
		base.Update(map, objects);
	}

	void AddNewPos(Vector2 p) {
		prevpos[curpos] = p;
		if (++curpos == prevpos.Length) {
			curpos = 0;
		}
	}

	public override void Draw(Map map) {
		int draw = curpos;
		var color = Colors.HSVtoColor(hue, 1, 1);
		// Walks from the oldest point to the newest. Once endpos is set, it stops there and leaves
		// out points written since, so the drawn trail stops growing and loses its two oldest
		// points each update.
		do {
			instances.Draw(prevpos[draw], 0, scale.X, color.ToVector4());
			if (++draw == prevpos.Length) {
				draw = 0;
			}
		} while (draw != curpos && draw != endpos);
		base.Draw(map);
	}
}

}
