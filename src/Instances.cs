/*
 * Queues per-instance data and draws many copies of one prebuilt mesh in batches of maxcount. Each
 * Draw call writes position, angle and scale into Info0 and a colour or other vector into Info1 at
 * the next slot. DrawAll hands each batch's arrays to the effect and draws as many mesh copies as
 * that batch has filled. Reset rewinds the counters but keeps the arrays for reuse.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GrowingPains {

internal class Instances<T> where T : struct {
	VertexBuffer vertexbuffer;
	IndexBuffer indexbuffer;
	int vertexcount;
	int indexcount;
	int maxcount;

	/// <summary>
	/// There is one array pair per batch; the lists grow on demand and are never shrunk.
	/// </summary>
	List<Vector4[]> info0, info1;
	int curlist;
	int nextid;

	public Instances(T[] vertices, short[] indices, int vertexcount, int indexcount, int maxcount) {
		vertexbuffer = new VertexBuffer(Global.graphics.GraphicsDevice, typeof(T), vertices.Length, BufferUsage.WriteOnly);
		vertexbuffer.SetData<T>(vertices);
		indexbuffer = new IndexBuffer(Global.graphics.GraphicsDevice, IndexElementSize.SixteenBits, indices.Length, BufferUsage.WriteOnly);
		indexbuffer.SetData<short>(indices);
		this.vertexcount = vertexcount;
		this.indexcount = indexcount;
		this.maxcount = maxcount;
		info0 = new List<Vector4[]>();
		info1 = new List<Vector4[]>();
	}

	public Instances(T[] vertices, int vertexcount, int maxcount) {
		vertexbuffer = new VertexBuffer(Global.graphics.GraphicsDevice, typeof(T), vertices.Length, BufferUsage.WriteOnly);
		vertexbuffer.SetData<T>(vertices);
		this.vertexcount = vertexcount;
		this.maxcount = maxcount;
		info0 = new List<Vector4[]>();
		info1 = new List<Vector4[]>();
	}

	public void Reset() {
		curlist = 0;
		nextid = 0;
	}

	public void DrawAll(Effect effect, PrimitiveType primtype) {
		for (int i = 0; i <= curlist; ++i) {
			if (i < info0.Count) {
				effect.Parameters["Info0"].SetValue(info0[i]);
				effect.Parameters["Info1"].SetValue(info1[i]);
				effect.Techniques[0].Passes[0].Apply();
				Global.graphics.GraphicsDevice.SetVertexBuffer(vertexbuffer);
				Global.graphics.GraphicsDevice.Indices = indexbuffer;
				int instnum = maxcount;
				// Earlier batches are full, and the current one draws only nextid copies: 130
				// draws with maxcount 124 give 124 copies, then 6. A batch whose arrays remain
				// from a larger earlier round but has nothing queued gets instnum 0 and is
				// skipped.
				if (i == curlist) {
					instnum = nextid;
				}
				if (instnum != 0) {
					if (indexbuffer != null) {
						Global.graphics.GraphicsDevice.DrawIndexedPrimitives(primtype, 0, 0, instnum * vertexcount, 0, instnum * indexcount / 3);
					} else {
						int primnum = 0;
						if (primtype == PrimitiveType.TriangleList) {
							primnum = instnum * vertexcount / 3;
						}
						Global.graphics.GraphicsDevice.DrawPrimitives(primtype, 0, primnum);
					}
				}
			}
		}
	}

	public void Draw(Vector2 pos, float angle, float scale, float alpha) {
		Draw(pos, angle, scale, new Vector4(1, 1, 1, alpha));
	}

	//pos = centre
	public void Draw(Vector2 pos, float angle, float scale, Vector4 other) {
		// A new array pair is added only when the counters reach a batch that has never been used
		// before.
		if (nextid == 0 && curlist == info0.Count) {
			info0.Add(new Vector4[maxcount]);
			info1.Add(new Vector4[maxcount]);
		}
		info0[curlist][nextid] = new Vector4(pos.X, pos.Y, angle, scale);
		info1[curlist][nextid] = other;
		if (++nextid == maxcount) {
			nextid = 0;
			curlist++;
		}
	}
}

}
