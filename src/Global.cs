using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.GamerServices;

namespace GrowingPains {

//central static class for misc global variables
internal static class Global {
	public static GraphicsDeviceManager graphics;
	public static Random rnd = new Random();
	public static Direction[] dirns = new Direction[] {
		Direction.Up, Direction.Down, Direction.Left, Direction.Right
	};
	public static int ticker;
	public static int screenWidth, screenHeight;
	public static Matrix projection;
	public static Vector2 restartpos;
	public static Vector2 restartscale;
	public static StorageDevice device;
	public static bool usedevice;

	static bool guideopen;

	public static Vector2 ScreenSize() {
		return new Vector2(screenWidth, screenHeight);
	}

	public static Vector2 CentreScreen() {
		return new Vector2(screenWidth / 2, screenHeight / 2);
	}

	/// <summary>
	/// Halves use integer division, so an odd width such as 1281 gives a centre X of 640, not
	/// 640.5.
	/// </summary>
	public static float ScaleToScreen(float value) {
		// Sizes are authored against a 1920-pixel-wide screen, so at 1280 wide a value of 300
		// becomes 200.
		return value * screenWidth / 1920;
	}

	public static float RndFloat() {
		return (float)rnd.NextDouble();
	}

	public static float RndFloat(float maxval) {
		return maxval * (float)rnd.NextDouble();
	}

	//open the guide, returns false if the guide is open, or other controls are open
	public static bool OpenGuide() {
		// Both the system guide and any control flagged through here block opening, so only one
		// caller at a time gets true and must call CloseGuide afterwards.
		bool canopen = !Guide.IsVisible && !guideopen;
		if (canopen) {
			guideopen = true;
		}
		return canopen;
	}

	//close the guide
	public static void CloseGuide() {
		guideopen = false;
	}

	//angle from direction
	public static float AngleFromDirn(Direction dirn) {
		switch (dirn) {
		// Angles run clockwise from up, matching AngleDistToVector, so Right is a quarter turn and
		// Up falls through to 0.
		case Direction.Right: return MathHelper.PiOver2;
		case Direction.Down: return MathHelper.Pi;
		case Direction.Left: return MathHelper.Pi + MathHelper.PiOver2;
		}
		return 0;
	}

	//get the opposite direction
	public static Direction Opposite(Direction dirn) {
		// Only the first set flag is honoured, checked in the order Up, Down, Left, Right; None or
		// an unknown value gives None.
		if ((dirn & Direction.Up) != 0) {
			return Direction.Down;
		}
		if ((dirn & Direction.Down) != 0) {
			return Direction.Up;
		}
		if ((dirn & Direction.Left) != 0) {
			return Direction.Right;
		}
		if ((dirn & Direction.Right) != 0) {
			return Direction.Left;
		}
		return Direction.None;
	}

	//change value towards 0 by amount (doesn't cross 0)
	public static float TendToZero(float val, float amount) {
		return TendTo(val, amount, 0);
	}

	//change value towards target, by amount (doesn't cross target)
	public static float TendTo(float val, float amount, float target) {
		// A negative amount would move away from target without ever being clamped.
		if (val > target) {
			if ((val -= amount) < target) {
				return target;
			}
		}
		if (val < target) {
			if ((val += amount) > target) {
				return target;
			}
		}
		return val;
	}

	//convert an angle and distance to a vector
	public static Vector2 AngleDistToVector(float angle, float distance) {
		var result = Vector2.Zero;
		// Angle 0 points up the screen (negative Y) and increases clockwise, so angle Pi/2 with
		// distance 2 gives (2, 0).
		result.X = (float)(distance * Math.Sin(angle));
		result.Y = -(float)(distance * Math.Cos(angle));
		return result;
	}

	//convert a vector to an angle
	public static float VectorToAngle(Vector2 vector) {
		// Inverse of AngleDistToVector: (0, -1) gives 0 and (1, 0) gives Pi/2.
		return (float)Math.Atan2(vector.X, -vector.Y);
	}

	//calculate an acceleration from a starting speed and end speed over a distance
	public static float CalcAccel(float startspeed, float endspeed, float distance) {
		// From v^2 = u^2 + 2as; for start 0, end 4 over distance 8 this is 1. A zero distance
		// divides by zero.
		return (endspeed * endspeed - startspeed * startspeed) / (2 * distance);
	}

	//calculate the time taken from an acceleration from a starting speed and end speed
	public static float CalcTime(float startspeed, float endspeed, float accel) {
		// A zero acceleration divides by zero, giving infinity or NaN rather than an error.
		return (endspeed - startspeed) / accel;
	}

	//convert from difficulty key to value in OptionButton (0-2)
	public static int DifficultyToValue(Difficulty diff) {
		if (diff == Difficulty.Easy) {
			return 0;
		} else if (diff == Difficulty.Medium) {
			return 1;
		} else if (diff == Difficulty.Hard) {
			return 2;
		}
		// Callers get -1 for any other value, which is outside the 0-2 option range.
		return -1; //shouldn't happen
	}

}

}
