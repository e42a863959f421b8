using System;

namespace GrowingPains {

//solve floating point issues, needed for stuff like overlap when the 2 lines passed
//lineup up *perfectly*, which should trigger overlap (otherwise sound records don't
//work).  It turns out there's some small floating point error, enough to start an
//infinite recursion (or at least a very long one).
internal static class FltCmp {
	//check a == b
	public static bool EQ(float a, float b) {
		// Absolute tolerance, so it only suits values near the game's world scale; for large
		// magnitudes 1e-6 is below float precision and this becomes exact equality.
		return Math.Abs(a - b) <= 1e-06f;
	}

	//check a != b
	public static bool NE(float a, float b) {
		return !EQ(a, b);
	}

	//check a >= b
	public static bool GE(float a, float b) {
		return a > b || EQ(a, b);
	}

	//check a <= b
	public static bool LE(float a, float b) {
		return a < b || EQ(a, b);
	}

	//check a > b
	public static bool GT(float a, float b) {
		// Strict compare only when the gap exceeds the tolerance; values within 1e-6 are neither
		// GT nor LT.
		return a > b && !EQ(a, b);
	}

	//check a < b
	public static bool LT(float a, float b) {
		return a < b && !EQ(a, b);
	}
}

}
