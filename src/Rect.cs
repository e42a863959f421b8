using System.IO;
using Microsoft.Xna.Framework;

namespace GrowingPains {
//structure holding a rectangle record
//float because all the cars are set as floats as opposed to ints
//t = top, b = bottom, l = left, and r = right
public struct Rect {

	//top
	public float t;
	//bottom
	public float b;
	//left
	public float l;
	//right
	public float r;

	//constructor
	public Rect(float t, float b, float l, float r) {
		this.t = t;
		this.b = b;
		this.l = l;
		this.r = r;
		// Swaps reversed edges so t <= b and l <= r hold for every constructed rect.
		Fix();
	}

	public Rect(Vector2 tl, Vector2 br) {
		t = tl.Y;
		b = br.Y;
		l = tl.X;
		r = br.X;
		Fix();
	}

	public Vector2 Centre {
		get { return new Vector2((r + l) / 2, (b + t) / 2); }
	}

	public float Width {
		// Never negative, because Fix keeps l <= r.
		get { return r - l; }
	}

	public float Height {
		get { return b - t; }
	}

	public bool Within(Rect rect) {
		// Edges may touch or coincide and still count as inside.
		return t >= rect.t &&
			b <= rect.b &&
			l >= rect.l &&
			r <= rect.r;
	}

	public bool Within(Vector2 pt) {
		// Points on the border count as inside.
		return pt.X >= l && pt.X <= r && pt.Y >= t && pt.Y <= b;
	}

	//check to see if rectangles overlap some
	public bool Overlaps(Rect rect) {
		return rect.t < b &&   //has to be strict so any lines that touch are not an overlap
			rect.b > t &&   //same here
			rect.l < r &&   //and here
			rect.r > l;     //and here
	}

	//write a rectangle to a file
	public void Save(BinaryWriter writer) {
		// Field order t, b, l, r must match Load exactly.
		writer.Write(t);
		writer.Write(b);
		writer.Write(l);
		writer.Write(r);
	}

	//read a rectangle from a file
	public void Load(BinaryReader reader) {
		t = reader.ReadSingle();
		b = reader.ReadSingle();
		l = reader.ReadSingle();
		r = reader.ReadSingle();
		// Reversed edges in stored data are normalised on load as well.
		Fix();
	}

	//check and fix it to make sure it doesn't have bottom < top or left > right
	private void Fix() {
		if (t > b) {
			var temp = t;
			t = b;
			b = temp;
		}
		if (l > r) {
			var temp = l;
			l = r;
			r = temp;
		}
	}

}

}
