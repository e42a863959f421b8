/*
 * Keeps a static list of rectangular map views that can be saved, loaded, drawn as outlines and
 * searched by position. Loading sorts the list smallest first, so FindViewAt returns the first,
 * and so the smallest loaded, view that holds the point; AddView appends without sorting. GetView
 * turns a view into a centre and a zoom that fit it on screen.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.IO;

namespace GrowingPains
{
    class View : IComparable
    {
		static List<View> views;
		static VertexPositionColor[] verts;

		protected Rect area;

		/// <summary>
		/// A unit square whose fifth point closes the loop; Draw scales it and moves it onto each
		/// view's area.
		/// </summary>
		static View()
		{
			views = new List<View>();

			verts = new VertexPositionColor[5];

			verts[0] = new VertexPositionColor( new Vector3( 0f, 0f, 0f ), Color.Red );
            verts[1] = new VertexPositionColor( new Vector3( 1f, 0f, 0f ), Color.Red );
            verts[2] = new VertexPositionColor( new Vector3( 1f, 1f, 0f ), Color.Red );
            verts[3] = new VertexPositionColor( new Vector3( 0f, 1f, 0f ), Color.Red );
            verts[4] = new VertexPositionColor( new Vector3( 0f, 0f, 0f ), Color.Red );
		}

		public static void AddView( View view )
		{
			views.Add( view );
		}

		public static View FindViewAt( Vector2 pos, float maxscale )
		{
			for( int i=0; i < views.Count; i++ )
			{
				if( views[i].Within(pos, maxscale ) )
				{
					return views[i];
				}
			}

			return null;
		}

		public static void DeleteView( View view )
		{
			views.Remove( view );
		}

		public static void DrawAll( BasicEffect effect )
		{
			for( int i=0; i < views.Count; i++ )
			{
				views[i].Draw( effect );
			}
		}

		public static void SaveAll( BinaryWriter writer )
		{
			writer.Write( views.Count );
			for( int i=0; i < views.Count; i++ )
			{
				views[i].Save( writer );
			}
		}

		/// <summary>
		/// Replaces the list with the views read after an Int32 count, the layout SaveAll writes.
		/// </summary>
		public static void LoadAll( BinaryReader reader )
		{
			int count = reader.ReadInt32();
			views = new List<View>(count);
			for( int i=0; i < count; i++ )
			{
				views.Add( new View( reader ) );
			}
			views.Sort();
		}

        public View( Vector2 tl, Vector2 br )
		{
			area = new Rect( tl, br );
		}

        public View( BinaryReader reader )
		{
			area.Load( reader );
		}

		public float Width
		{
			get { return area.r-area.l; }
		}
		public float Height
		{
			get { return area.b-area.t; }
		}
        public Vector2 BR { set { area.r = value.X; area.b = value.Y; } }

		public bool Within( Vector2 pt, float maxscale )
		{
			if( area.Width > maxscale ) return false;
            return area.Within(pt);
		}

		/// <summary>
		/// Takes the smaller of the two fits, with the view's size multiplied by 1.4 first, so the
		/// whole view shows. For example, a 100 by 100 view on a 1280 by 720 screen gives 9.14 and
		/// 5.14, so the scale is 5.14.
		/// </summary>
		public void GetView( out Vector2 centre, out float scale )
		{
			centre = area.Centre;

			float scalex = Global.screenWidth / (area.Width*1.4f);
			float scaley = Global.screenHeight / (area.Height*1.4f);

			if( scalex > scaley )
			{
				scale = scaley;
			}
			else
			{
				scale = scalex;
			}
		}

		public void Draw( BasicEffect effect )
		{
			effect.World = Matrix.CreateScale( area.r-area.l, area.b-area.t, 0f );
            effect.World *= Matrix.CreateTranslation( area.l, area.t, 0f );
			
			effect.CurrentTechnique.Passes[0].Apply();
			Global.graphics.GraphicsDevice.DrawUserPrimitives( PrimitiveType.LineStrip, verts, 0, 4 );
		}

		public void Save( BinaryWriter writer )
		{
			area.Save( writer );
		}

		public void Load( BinaryReader reader )
		{
			area.Load( reader );
		}

		/// <summary>
		/// Orders views by the larger of width and height, so a tall, narrow view sorts by its
		/// height.
		/// </summary>
		public int CompareTo( object obj )
		{
			View v = (View)obj;
			float a = Math.Max( area.Width, area.Height );
			float b = Math.Max( v.area.Width, v.area.Height );
			return a.CompareTo(b);
		}
    }
}
