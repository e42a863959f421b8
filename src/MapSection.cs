/*
 * Holds the map as a quadtree whose leaves are wholly empty or solid, and whose split sections
 * have four equal quarters and a kind saying whether the area under them is mostly empty or mostly
 * solid. The tree is read and written in pre-order, edited by SetTile, and tested by Collide,
 * which clamps a moving rectangle against solid leaves. After edits, FindAllMostSplits refreshes
 * the split kinds that coarse drawing uses, and FindAllNeighbours rebuilds the per-direction links
 * that outline drawing reads. All drawing shares one static vertex buffer and primitive counter.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.IO;

namespace GrowingPains
{
    class MapSection
    {
		public enum Tile
		{
			SplitMostEmpty = 0,
			Empty = 1,
			Solid = 2,
			SplitMostSolid = 3,
		}

		private Rect area;
		private MapSection tl;
		private MapSection tr;
		private MapSection bl;
		private MapSection br;

		/// <summary>
		/// Indexed like Global.dirns; it stays null on sections created since FindAllNeighbours
		/// last ran.
		/// </summary>
		private MapSection[] neighbours;

		private Tile tile;

		/// <summary>
		/// Shared by all sections. At four vertices and six indices per rectangle, both arrays hold
		/// 2048 rectangles; at two vertices per line they hold 4096 lines. curprim counts triangles
		/// in DrawAll but lines in DrawAllOutline, and each of those resets it.
		/// </summary>
		static VertexPosition[] verts = new VertexPosition[8192];
		static short[] indices = new short[3*8192/2];
		static int curprim = 0;

		public MapSection( Rect area, Tile tile )
		{
			this.area = area;
			this.tile = tile;
		}

        /// <summary>
        /// Reads a tile byte and, for a split kind, then reads the quarters tl, tr, bl and br in
        /// turn, which is the pre-order layout Save writes.
        /// </summary>
        public MapSection( Rect area, BinaryReader reader )
		{
			this.area = area;
			this.tile = (Tile)reader.ReadByte();
			if( TileSplit )
			{
				float midx = (area.l + area.r)/2f;
				float midy = (area.t + area.b)/2f;

				tl = new MapSection( new Rect( area.t, midy, area.l, midx ), reader );
				tr = new MapSection( new Rect( area.t, midy, midx, area.r ), reader );
				bl = new MapSection( new Rect( midy, area.b, area.l, midx ), reader );
				br = new MapSection( new Rect( midy, area.b, midx, area.r ), reader );
			}
        }

		/// <summary>
		/// Links this section and every section under it to the section beside it in each
		/// direction, searched from the root. DrawOutline reads these links, so this must run again
		/// after SetTile.
		/// </summary>
		public void FindAllNeighbours( MapSection rootsection )
		{
			// Neighbours are splits in the same direction who don't overlap this one
			// then last split that doesnt' overlap but does still overlap corner

			neighbours = new MapSection[Global.dirns.Length];

			for( int dirn=0; dirn < Global.dirns.Length; dirn++ )
			{
				neighbours[dirn] = rootsection.FindNeighbour( area, Global.dirns[dirn] );
			}

			if( TileSplit )
			{
				tl.FindAllNeighbours( rootsection );
				tr.FindAllNeighbours( rootsection );
				bl.FindAllNeighbours( rootsection );
				br.FindAllNeighbours( rootsection );
			}
		}

		/// <summary>
		/// Descends towards the map beside findarea in dirn and returns the first leaf reached, or
		/// a split section whose edge meets findarea's edge with the same span, so a neighbour may
		/// be larger than findarea or split into smaller pieces. At a map border the descent
		/// follows findarea's own corner and ends on findarea's section or a leaf inside it.
		/// </summary>
		MapSection FindNeighbour( Rect findarea, Direction dirn )
		{
			// As we are going from a whole section to a particular position we ignore centre lines for left and down dirns

			bool top = false;
			bool left = false;

			if( !TileSplit )
			{
				return this;
			}

			if( dirn == Direction.Left )
			{
				if( area.r == findarea.l && area.t == findarea.t && area.b == findarea.b ) return this;
				
				// An edge on the centre line is sent to the half beyond it: Left and Up use
				// less-or-equal, while Right and Down use strict less. With area 0..16 and
				// findarea.l = 8, Left continues in the left quarters.
				left = (findarea.l <= (area.l+area.r)/2f );
				top = findarea.t < (area.t + area.b)/2f;
			}
			if( dirn == Direction.Right )
			{
				if( area.l == findarea.r && area.t == findarea.t && area.b == findarea.b ) return this;

				left = findarea.r < (area.l+area.r)/2f;
                top = findarea.t < (area.t + area.b)/2f;
            }
			if( dirn == Direction.Up )
			{
				if( area.b == findarea.t && area.l == findarea.l && area.r == findarea.r ) return this;

				left = findarea.l < (area.l+area.r)/2f;
				top = findarea.t <= (area.t + area.b) / 2f;
			}
			if( dirn == Direction.Down )
			{
				if( area.t == findarea.b && area.l == findarea.l && area.r == findarea.r ) return this;

				left = findarea.l < (area.l+area.r)/2f;
				top = findarea.b < (area.t + area.b) / 2f;
			}

			if( top && left ) return tl.FindNeighbour( findarea, dirn );
			if( top && !left ) return tr.FindNeighbour( findarea, dirn );
			if( !top && left ) return bl.FindNeighbour( findarea, dirn );
			if( !top && !left ) return br.FindNeighbour( findarea, dirn );
			
			return null;
		}

		public void FindAllMostSplits( MapSection rootsection )
		{
			int empty, solid;
			rootsection.FindMostSplits( out empty, out solid );
		}

		/// <summary>
		/// Returns empty and solid counts, one per leaf, and sets a split section's kind from them.
		/// Each quarter is scaled to the largest quarter total so it weighs the same however deeply
		/// it is split. For example, tl Empty (1,0), tr split (3,1), and bl and br Solid (0,1) give
		/// scale 4, so tl becomes (4,0) and bl and br become (0,4); the totals are 7 against 9,
		/// giving SplitMostSolid.
		/// </summary>
		void FindMostSplits( out int empty, out int solid )
		{
			// Combine splits of lower areas so they all have the same area (by doing one split to a standard level) then combine and scale according to the number of splits per line in each section

			if( tile == Tile.Empty )
			{
				empty = 1;
				solid = 0;
				return;
			}
			if( tile == Tile.Solid )
			{
				empty = 0;
				solid = 1;
				return;
			}

			int tlempty, tlsolid;
			int trempty, trsolid;
			int blempty, blsolid;
			int brempty, brsolid;

			tl.FindMostSplits( out tlempty, out tlsolid );
			tr.FindMostSplits( out trempty, out trsolid );
			bl.FindMostSplits( out blempty, out blsolid );
			br.FindMostSplits( out brempty, out brsolid );

			int tlsum = tlempty+tlsolid;
			int trsum = trempty+trsolid;
			int blsum = blempty+blsolid;
			int brsum = brempty+brsolid;

			// Counts reach 65536 and their sums twice that, so the products are taken in long.
			long scale = Math.Max( Math.Max(tlsum,trsum), Math.Max(blsum,brsum) );
			// Division truncates, so (1,2) scaled to 4 stays (1,2). No sum is ever zero, because a
			// leaf gives 1 and the loop below leaves the larger count at 4096 or more.
			tlempty = (int)(tlempty*scale/tlsum);
			tlsolid = (int)(tlsolid*scale/tlsum);
			trempty = (int)(trempty*scale/trsum);
			trsolid = (int)(trsolid*scale/trsum);
			blempty = (int)(blempty*scale/blsum);
			blsolid = (int)(blsolid*scale/blsum);
			brempty = (int)(brempty*scale/brsum);
			brsolid = (int)(brsolid*scale/brsum);

			empty = tlempty + trempty + blempty + brempty;
			solid = tlsolid + trsolid + blsolid + brsolid;

			// Ties count as mostly empty.
			if( empty < solid )
			{
				tile = Tile.SplitMostSolid;
			}
			else
			{
				tile = Tile.SplitMostEmpty;
			}

			// Dividing both by 16 roughly keeps their ratio; for example, (131072, 20) becomes
			// (8192, 1).
			while( empty > 65536 || solid > 65536 )
			{
				empty /= 16;
				solid /= 16;
			}
		}

		/// <summary>
		/// Wholly covered sections become leaves of tile. Partly covered leaves split into four
		/// quarters of their old kind, which are then visited, and a section whose quarters all end
		/// as tile merges back. Split kinds set here hold until FindAllMostSplits runs.
		/// </summary>
		public void SetTile( Tile tile, Rect setrect )
		{
			if( !area.Overlaps( setrect ) ) return;

			if( area.Within( setrect ) )
			{
				this.tile = tile;
				tl = tr = bl = br = null;
				return;
			}

			// if we are already an emptyarea or solidarea we need to convert to a (most emptyarea) SplitArea

			if( !TileSplit )
			{
				float midx = (area.l + area.r)/2f;
				float midy = (area.t + area.b)/2f;

				tl = new MapSection( new Rect( area.t, midy, area.l, midx ), this.tile );
				tr = new MapSection( new Rect( area.t, midy, midx, area.r ), this.tile );
				bl = new MapSection( new Rect( midy, area.b, area.l, midx ), this.tile );
				br = new MapSection( new Rect( midy, area.b, midx, area.r ), this.tile );
				this.tile = Tile.SplitMostEmpty;
			}

			tl.SetTile( tile, setrect );
			tr.SetTile( tile, setrect );
			bl.SetTile( tile, setrect );
			br.SetTile( tile, setrect );

			if( tl.tile == tile && tr.tile == tile && bl.tile == tile && br.tile == tile )
			{
				this.tile = tile;
				tl = tr = bl = br = null;
			}
		}

		/// <summary>
		/// Clamps move against each overlapped solid leaf and reports whether any was hit: the edge
		/// of move facing dirn is set to the leaf's near side, so Up sets move.t to the leaf's
		/// bottom. Quarters are visited nearest first along dirn, so a clamp from a nearer quarter
		/// shrinks move before the farther quarters are tested.
		/// </summary>
		public bool Collide( ref Rect move, Direction dirn )
		{
			if( !move.Overlaps( area ) ) return false;

			if( tile == Tile.Empty ) return false;

			if( tile == Tile.Solid )
			{
				if( dirn == Direction.Up ) move.t = area.b;
                if( dirn == Direction.Down ) move.b = area.t;
                if( dirn == Direction.Left ) move.l = area.r;
                if( dirn == Direction.Right ) move.r = area.l;
				return true;
			}

			// As we're using the expanded move rectangle collision with timespan ending at 1 (ie at the end of the frame) is full timespan collision

			bool collided = false;

			if( dirn == Direction.Up )
			{
				if( bl.Collide( ref move, dirn ) ) collided = true;
				if( br.Collide( ref move, dirn ) ) collided = true;
				if( tl.Collide( ref move, dirn ) ) collided = true;
				if( tr.Collide( ref move, dirn ) ) collided = true;
            }
			if( dirn == Direction.Down )
			{
				if( tl.Collide( ref move, dirn ) ) collided = true;
				if( tr.Collide( ref move, dirn ) ) collided = true;
                if( bl.Collide( ref move, dirn ) ) collided = true;
                if( br.Collide( ref move, dirn ) ) collided = true;
			}
			if( dirn == Direction.Left )
			{
				if( tr.Collide( ref move, dirn ) ) collided = true;
                if( br.Collide( ref move, dirn ) ) collided = true;
                if( tl.Collide( ref move, dirn ) ) collided = true;
                if( bl.Collide( ref move, dirn ) ) collided = true;
			}
			if( dirn == Direction.Right )
			{
				if( tl.Collide( ref move, dirn ) ) collided = true;
                if( bl.Collide( ref move, dirn ) ) collided = true;
                if( tr.Collide( ref move, dirn ) ) collided = true;
                if( br.Collide( ref move, dirn ) ) collided = true;
			}

			return collided;
		}

		/// <summary>
		/// Draws one indexed triangle list: the leaves of kind tiletype within drawarea, or all of
		/// drawarea if fillscreen is set. Three rectangles leave curprim at 6, which means 12
		/// vertices and 6 triangles.
		/// </summary>
		public void DrawAll( Rect drawarea, Tile tiletype, float minscale, bool fillscreen )
		{
			curprim = 0;
			if( fillscreen )
			{
				AddDrawRect( drawarea );
			}
			else
			{
				Draw( drawarea, tiletype, minscale );
			}

			if( curprim > 0 )
			{
				Global.graphics.GraphicsDevice.DrawUserIndexedPrimitives( PrimitiveType.TriangleList, verts, 0, curprim*2, indices, 0, curprim );
			}
		}

		/// <summary>
		/// A split section narrower than minscale times the drawarea width is not opened: it is
		/// drawn as one block if its mostly-kind matches tiletype and skipped otherwise. Width 8 in
		/// a 1000-wide view with minscale 0.01 gives 0.008, which is below the limit.
		/// </summary>
		private void Draw( Rect drawarea, Tile tiletype, float minscale )
		{
			if( !area.Overlaps( drawarea ) ) return;

			if( TileSplit )
			{
				float scale = area.Width / drawarea.Width;
                if( scale < minscale )
				{
					if( tiletype == Tile.Empty && tile == Tile.SplitMostEmpty|| tiletype == Tile.Solid && tile == Tile.SplitMostSolid )
					{
						AddDrawRect( area );
					}
					return;
				}

				tl.Draw( drawarea, tiletype, minscale );
				tr.Draw( drawarea, tiletype, minscale );
				bl.Draw( drawarea, tiletype, minscale );
				br.Draw( drawarea, tiletype, minscale );
				
				return;
			}

			if( tile == tiletype )
			{
				AddDrawRect( area );
			}
		}

		/// <summary>
		/// Vertices go at curprim*2 and indices at curprim*3, and curprim then gains 2 for the two
		/// triangles.
		/// </summary>
		static private void AddDrawRect( Rect area )
		{
			verts[curprim*2+0] = new VertexPosition( new Vector3( area.l, area.t, 0f ) );
			verts[curprim*2+1] = new VertexPosition( new Vector3( area.r, area.t, 0f ) );
			verts[curprim*2+2] = new VertexPosition( new Vector3( area.l, area.b, 0f ) );
			verts[curprim*2+3] = new VertexPosition( new Vector3( area.r, area.b, 0f ) );
			indices[curprim*3+0] = (short)(curprim*2+0);
			indices[curprim*3+1] = (short)(curprim*2+1);
			indices[curprim*3+2] = (short)(curprim*2+2);
			indices[curprim*3+3] = (short)(curprim*2+2);
			indices[curprim*3+4] = (short)(curprim*2+1);
			indices[curprim*3+5] = (short)(curprim*2+3);
            curprim += 2;
		}

		public void DrawAllOutline( MapSection rootsection, Rect drawarea, float minscale, bool highlight )
		{
			curprim = 0;
			DrawOutline( rootsection, drawarea, minscale, highlight );
			if( curprim > 0 )
			{
				Global.graphics.GraphicsDevice.DrawUserPrimitives( PrimitiveType.LineList, verts, 0, curprim );
			}
		}

        /// <summary>
        /// Unlike Draw, this skips sections below minscale outright, leaves included. For a solid
        /// leaf, an empty leaf neighbour means its own edge is drawn; otherwise the neighbour draws
        /// its empty facing pieces. With highlight set, only Up and Down edges are drawn; without
        /// it, only Left and Right.
        /// </summary>
        private void DrawOutline( MapSection rootsection, Rect drawarea, float minscale, bool highlight )
        {
			if( !area.Overlaps( drawarea ) )
			{
				return;
			}

            float scale = area.Width / drawarea.Width;
            if( scale < minscale )
            {
                return;
            }

			if( TileSplit )
			{
				tl.DrawOutline( rootsection, drawarea, minscale, highlight );
				tr.DrawOutline( rootsection, drawarea, minscale, highlight );
				bl.DrawOutline( rootsection, drawarea, minscale, highlight );
				br.DrawOutline( rootsection, drawarea, minscale, highlight );
			}

			if( tile == Tile.Solid )
			{
				for( int dirn=0; dirn < Global.dirns.Length; dirn++ )
				{
					if( highlight && ( Global.dirns[dirn] == Direction.Left || Global.dirns[dirn] == Direction.Right ) ) continue;
                    if( !highlight && ( Global.dirns[dirn] == Direction.Up || Global.dirns[dirn] == Direction.Down ) ) continue;

					if( neighbours[dirn].tile == Tile.Empty )
                    {
						DrawLine( Global.dirns[dirn] );
                    }
					else
					{
						neighbours[dirn].DrawOutlineIfEmpty( Global.Opposite(Global.dirns[dirn]) );
					}
				}
			}
        }

		/// <summary>
		/// A split neighbour passes the call only to the two quarters along that side, so Up
		/// reaches tl and tr, while an empty leaf draws its own edge on that side.
		/// </summary>
		private void DrawOutlineIfEmpty( Direction dirn )
		{
			if( TileSplit ) // the neighbour could be split - we have to find its neighbour edge depending on our direction.
			{
				if( dirn == Direction.Up || dirn == Direction.Left ) tl.DrawOutlineIfEmpty( dirn );
				if( dirn == Direction.Up || dirn == Direction.Right ) tr.DrawOutlineIfEmpty( dirn );
				if( dirn == Direction.Down || dirn == Direction.Left ) bl.DrawOutlineIfEmpty( dirn );
                if( dirn == Direction.Down || dirn == Direction.Right ) br.DrawOutlineIfEmpty( dirn );
			}
			else if( tile == Tile.Empty ) // the neighbour is a complete empty tile and we need to draw a line on its side
			{
				DrawLine( dirn );
			}
		}

		private void DrawLine( Direction dirn )
		{
			if( dirn == Direction.Up ) { verts[curprim*2] = new VertexPosition( new Vector3( area.l, area.t, 0f ) ); verts[curprim*2+1] = new VertexPosition( new Vector3( area.r, area.t, 0f ) ); }
			if( dirn == Direction.Down ) { verts[curprim*2] = new VertexPosition( new Vector3( area.l, area.b, 0f ) ); verts[curprim*2+1] = new VertexPosition( new Vector3( area.r, area.b, 0f ) ); }
			if( dirn == Direction.Left ) { verts[curprim*2+1] = new VertexPosition( new Vector3( area.l, area.t, 0f ) ); verts[curprim*2] = new VertexPosition( new Vector3( area.l, area.b, 0f ) ); }
			if( dirn == Direction.Right ) { verts[curprim*2+1] = new VertexPosition( new Vector3( area.r, area.t, 0f ) ); verts[curprim*2] = new VertexPosition( new Vector3( area.r, area.b, 0f ) ); }
			curprim++;
		}

		static VertexPositionColor[] debugverts = new VertexPositionColor[5];

		/// <summary>
		/// Outlines every section overlapping drawarea, quarters before their parent, with one draw
		/// call each and no minscale limit.
		/// </summary>
		public void DrawDebug( Rect drawarea )
		{
			if( !area.Overlaps( drawarea ) )
			{
				return;
			}

			if( TileSplit )
			{
				tl.DrawDebug( drawarea);
				tr.DrawDebug( drawarea);
				bl.DrawDebug( drawarea);
				br.DrawDebug( drawarea);
			}

			debugverts[0] = new VertexPositionColor( new Vector3( area.l, area.t, 0f ), Color.White );
			debugverts[1] = new VertexPositionColor( new Vector3( area.r, area.t, 0f ), Color.White );
			debugverts[2] = new VertexPositionColor( new Vector3( area.r, area.b, 0f ), Color.White );
			debugverts[3] = new VertexPositionColor( new Vector3( area.l, area.b, 0f ), Color.White );
			debugverts[4] = new VertexPositionColor( new Vector3( area.l, area.t, 0f ), Color.White );

			Global.graphics.GraphicsDevice.DrawUserPrimitives( PrimitiveType.LineStrip, debugverts, 0, 4 );
		}

		private bool TileSplit
		{
			get { return tile == Tile.SplitMostEmpty || tile == Tile.SplitMostSolid; }
		}

		/// <summary>
		/// Writes the tile bytes in pre-order, the layout the reading constructor expects.
		/// </summary>
		public void Save( BinaryWriter writer )
		{
			writer.Write( (byte)tile );
			if( TileSplit )
			{
				tl.Save( writer );
				tr.Save( writer );
				bl.Save( writer );
				br.Save( writer );
			}
		}
	}
}
