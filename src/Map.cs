/*
 * Holds the play field as a tree of MapSection tiles covering a fixed square around the origin,
 * and a camera whose centre and zoom ease toward targets on each Update. World and screen
 * coordinates convert through that camera, and the draw methods use it to find the visible world
 * rectangle before drawing tiles with different effects. A ring of 16 ripple vectors and two
 * fractal transforms are kept here and handed to the shaders as parameters. Save and Load write
 * the fractal settings and the tile tree, and Load then rebuilds the tree's derived links.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GrowingPains
{
    class Map
    {
      const int MAP_VERSION   = 0;
      const float MAP_SIZE = 8192.0f;
      BasicEffect debugeffect;
      Vector2 centre;
      Vector2 oldcentre;
      Vector2 centretarget;
      /// <summary>
      /// Camera zoom, in screen pixels per world unit; ScreenToWorld divides by it.
      /// </summary>
      float scale = 0.02f;
      float scaletarget;
      MapSection rootsection;
      int fractaltype;
      int iterations = 40;
      FractalInfo[] fractals = new FractalInfo[2];
      /// <summary>
      /// Each ripple is (position X, position Y, radius, flag), and a zero radius marks the slot as
      /// free.
      /// </summary>
      Vector4[] ripples;
      int nextripple;
      /// <summary>
      /// Set by SetTile and cleared by Save and Load, so it means the tiles were edited since the
      /// last save or load.
      /// </summary>
      bool changed;

      public int FractalType { set { fractaltype = value; } }
      public int Iterations { set { iterations = value; } }
      public bool Changed { get { return changed; } }

      public Vector2 Centre
      {
        get { return centre; }
        // Sets the target as well, so the move is instant and Update does no easing.
        set { centre = centretarget = value; }
      }

      public float Scale
      {
        get { return scale; }
        set { scale = scaletarget = value; }
      }

      public float ScaleForRelativeStuff
      {
        // Scales the zoom to a 1920-pixel-wide screen; e.g. scale 0.02 with screenWidth 1280 gives
        // 0.03.
        get { return (scale*1920.0f)/Global.screenWidth; }
      }
      
      public Vector2 TargetCentre
      {
        set
        {
          // The current centre is kept as the zoom-out anchor used by Update.
          oldcentre = centre;
          centretarget = value;
        }
      }
      
      public float TargetScale
      {
        set
        {
          scaletarget = value;
        }
      }

      Rect FullArea
      {
        get
        {
          // Spans MAP_SIZE on each side of the origin on both axes.
          return new Rect(-MAP_SIZE, MAP_SIZE, -MAP_SIZE, MAP_SIZE);
        }
      }

      public Map()
      {      
        rootsection = new MapSection(FullArea, MapSection.Tile.Solid);
        debugeffect = new BasicEffect(Global.graphics.GraphicsDevice);
        debugeffect.VertexColorEnabled = true;
        debugeffect.TextureEnabled = false;
        debugeffect.LightingEnabled = false;
        fractals[0].Init();
        fractals[1].Init();
        
        Reset();
      }
              
      public void Reset()
      {
        nextripple = 0;
        ripples = new Vector4[16];
      }
      
      public void SetTile(Rect area, bool solid)
      {
        if (solid)
        {
          rootsection.SetTile(MapSection.Tile.Solid, area);
        }
        else
        {
          rootsection.SetTile(MapSection.Tile.Empty, area);
        }
        
        changed = true;
      }
      
      public bool Collide(Vector2 pos, Vector2 size, Direction dirn, out float newpos)
      {
        // MapSection.Collide may move this rectangle through ref, and the edge that faces the
        // movement direction is reported in newpos.
        var area = new Rect(pos, pos+size);
        
        bool ret = rootsection.Collide(ref area, dirn);
        
        if (dirn == Direction.Up) newpos = area.t;
        else if (dirn == Direction.Down) newpos = area.b;
        else if (dirn == Direction.Left) newpos = area.l;
        else newpos = area.r;
        
        return ret;
      }
      
      public Matrix GetView()
      {
        // Translates the camera centre to the origin, then scales; the screen-centre offset that
        // WorldToScreen adds is not part of this matrix.
        return
          Matrix.CreateTranslation(-centre.X, -centre.Y, 0) *
          Matrix.CreateScale(scale);
      }

      public Vector2 WorldToScreen(Vector2 worldpos)
      {
        // Inverse of ScreenToWorld; e.g. centre (100,0), scale 0.5, screen centre (640,360): world
        // (300,0) becomes (740,360), and ScreenToWorld maps it back.
        worldpos -= centre;
        return worldpos*scale + Global.CentreScreen();
      }
      
      public Vector2 ScreenToWorld(Vector2 scrpos)
      {
        scrpos -= Global.CentreScreen();
        return centre + scrpos/scale;
      }

      public Vector2 GetFractalConstant(int id)
      {
        return fractals[id].Constant;
      }
      
      public void ChangeFractalConstant(int id, Vector2 diff)
      {
        // fractals[id] is an array element, so the struct method changes the stored value and not
        // a copy.
        fractals[id].ChangeConstant(diff);
      }
      
      public void MoveFractalTrans(int id, Vector2 diff)
      {
        fractals[id].MoveTrans(diff);
      }
      
      public void AdjustFractalScale(int id, float scale)
      {
        fractals[id].AdjustScale(scale);
      }
      
      public void RotateFractalAngle(int id, float diff)
      {
        fractals[id].RotateAngle(diff);
      }
      
      public void Update()
      {
        // A target scale of zero turns the easing off.
        if (scaletarget != 0)
        {
          Vector2 centreoftarget;
          // Zooming in anchors on the target centre, while zooming out or holding the scale
          // anchors on the centre saved when the target was set.
          if (scaletarget > scale) centreoftarget = centretarget; else centreoftarget = oldcentre;
          // cur is the anchor's screen-space offset from the camera now, target is that offset
          // once zoomed, and each call closes one eighth of the gap.
          Vector2 cur = (centreoftarget - centre) * scale;
          Vector2 target = (centreoftarget - centretarget) * scaletarget;
          cur += (target-cur) / 8;
          // Scale moves by one eighth of the log ratio; e.g. 0.02 toward 0.04 gives
          // 0.02*(1+ln2/8), about 0.0217. When scale equals the target the log is zero and scale
          // does not change.
          if (scaletarget > scale) scale *= 1.0f + ((float)Math.Log(scaletarget / scale)/8.0f);
          else scale /= 1.0f + ((float)Math.Log(scale/scaletarget)/8.0f);
          // Places the centre so that the anchor stays at the eased screen offset.
          centre = centreoftarget - cur / scale;
        }

        for (int i=0; i<ripples.Length; i++)
        {
          if (ripples[i].Z != 0)
          {
            ripples[i].W = 1.0f;
            // Active ripples grow 5% per update and are freed once radius times scale, their size
            // on screen, passes 1000.
            ripples[i].Z *= 1.05f;
            if (ripples[i].Z / (1 / scale) > 1000)
              ripples[i].Z = 0;
          }
        }          
      }

      public void NewRipple(Vector2 pos, float scale)
      {
        // The radius starts at a fifth of the given scale, and after 16 ripples the oldest slot is
        // overwritten.
        ripples[nextripple] = new Vector4(pos, scale*0.2f, 0);
        if (++nextripple == ripples.Length) nextripple = 0;
      }

      public void DrawBg(float hue, float minscale, bool fillscreen)
      {
        var fx = ContentStore.Effects.map;
        fx.Parameters["Projection"].SetValue(Global.projection);
        fx.Parameters["View"].SetValue(GetView());
        // ticker & 1023 makes the angle repeat every 1024 ticks, so each factor component swings
        // between -1 and 3.
        float angle = MathHelper.TwoPi * ((Global.ticker & 1023) / 1024.0f);
        float x = (float)Math.Sin(angle);
        float y = (float)Math.Cos(angle);
        Vector2 factor = new Vector2(1 + 2*x, 1 + 2*y);
        fx.Parameters["ScaleFactor"].SetValue(factor);
        fx.Parameters["Hue"].SetValue(hue);
        fx.Parameters["Scale"].SetValue(16 / scale);
        fx.Parameters["Ripples"].SetValue(ripples);
        // Ripples are only switched on when the background does not fill the screen.
        fx.Parameters["Ripple"].SetValue(!fillscreen);
        fx.CurrentTechnique.Passes[0].Apply();
        Vector2 scrtl = new Vector2(0,0);
        Vector2 scrbr = new Vector2(Global.screenWidth, Global.screenHeight);
        Vector2 wldtl = ScreenToWorld(scrtl);
        Vector2 wldbr = ScreenToWorld(scrbr);
        rootsection.DrawAll(new Rect(wldtl, wldbr), MapSection.Tile.Empty, minscale, fillscreen);
      }

      public void DrawShadow(float minscale)
      {
        // The area is widened up and left by 16 scaled pixels so tiles just off screen still throw
        // their shadow into view.
        Vector2 scrtl = new Vector2(-Global.ScaleToScreen(16), -Global.ScaleToScreen(16));
        Vector2 scrbr = new Vector2(Global.screenWidth, Global.screenHeight);
        Vector2 wldtl = ScreenToWorld(scrtl);
        Vector2 wldbr = ScreenToWorld(scrbr);
        
        Matrix view = GetView();
        // The offset is a screen distance divided by scale, so the shadow stays 16 scaled pixels
        // down and right at any zoom; the translation is applied in world space before the view.
        float shadowoffset = Global.ScaleToScreen(16) / scale;
        view = Matrix.CreateTranslation(shadowoffset, shadowoffset, 0.0f) * view;

        var fx = ContentStore.Effects.outline;
        fx.Parameters["Projection"].SetValue(Global.projection);
        fx.Parameters["View"].SetValue(view);
        fx.Parameters["Color"].SetValue(new Vector4(0, 0, 0, 0.7f));
        fx.CurrentTechnique.Passes[0].Apply();
        rootsection.DrawAll(new Rect(wldtl, wldbr), MapSection.Tile.Solid, minscale, false);
      }

      public void Draw(float hue, float offset, float minscale)
      {
        var fx = ContentStore.Effects.fractals[fractaltype];
        fx.Parameters["Projection"].SetValue(Global.projection);
        fx.Parameters["View"].SetValue(GetView());
        fx.Parameters["Iterations"].SetValue(iterations);
        fx.Parameters["Offset"].SetValue(offset);
        fx.Parameters["Hue"].SetValue(hue);
        fx.Parameters["FractalTrans0"].SetValue(fractals[0].Transform);
        fx.Parameters["FractalTrans1"].SetValue(fractals[1].Transform);
        fx.Parameters["Constant0"].SetValue(fractals[0].Constant);
        fx.Parameters["Constant1"].SetValue(fractals[1].Constant);
        fx.CurrentTechnique.Passes[0].Apply();
        Vector2 scrtl = new Vector2(0,0);
        Vector2 scrbr = new Vector2(Global.screenWidth, Global.screenHeight);
        Vector2 wldtl = ScreenToWorld(scrtl);
        Vector2 wldbr = ScreenToWorld(scrbr);
        rootsection.DrawAll(new Rect(wldtl, wldbr), MapSection.Tile.Solid, minscale, false);
      }
      
      public void DrawOutline(float minscale)
      {
        Vector2 scrtl = new Vector2(0,0);
        Vector2 scrbr = new Vector2(Global.screenWidth, Global.screenHeight);
        Vector2 wldtl = ScreenToWorld(scrtl);
        Vector2 wldbr = ScreenToWorld(scrbr);
        // Alpha blending and no culling are set before both outline passes.
        Global.graphics.GraphicsDevice.BlendState = BlendState.AlphaBlend;
        Global.graphics.GraphicsDevice.RasterizerState = RasterizerState.CullNone;

        var fx = ContentStore.Effects.outline;
        fx.Parameters["Projection"].SetValue(Global.projection);
        fx.Parameters["View"].SetValue(GetView());
        fx.Parameters["Color"].SetValue(new Vector4(1, 1, 1, 0.5f));
        fx.CurrentTechnique.Passes[0].Apply();
        // Two passes over the same tiles: first white at half alpha with the flag true, then
        // opaque black with the flag false.
        rootsection.DrawAllOutline(rootsection, new Rect(wldtl, wldbr), minscale, true);

        fx.Parameters["Color"].SetValue(new Vector4(0, 0 ,0 ,1));
        fx.CurrentTechnique.Passes[0].Apply();
        rootsection.DrawAllOutline(rootsection, new Rect(wldtl, wldbr), minscale, false);
      }
      
      public void DrawDebug()
      {
        Vector2 scrtl = new Vector2(0,0);
        Vector2 scrbr = new Vector2(Global.screenWidth, Global.screenHeight);
        Vector2 wldtl = ScreenToWorld(scrtl);
        Vector2 wldbr = ScreenToWorld(scrbr);
        debugeffect.Projection = Global.projection;
        debugeffect.View = GetView();
        debugeffect.Techniques[0].Passes[0].Apply();
        rootsection.DrawDebug(new Rect(wldtl, wldbr));
      }
      
      public void Save(BinaryWriter writer)
      {
        // Order is version, fractal type, both fractals, then the tile tree, and Load reads in the
        // same order; iterations is not stored.
        writer.Write(Map.MAP_VERSION);
        writer.Write(fractaltype);
        for (int i=0; i<fractals.Length; i++)
          fractals[i].Save(writer);
        rootsection.Save(writer);
        changed = false;
      }

      public void Load(BinaryReader reader)
      {
        int map_version = reader.ReadInt32();
        // The version is checked before anything is read, so a mismatch throws and leaves the
        // current map unchanged.
        if (map_version != Map.MAP_VERSION)
          throw new Exception("Unsupported map version");
        fractaltype = reader.ReadInt32();
        for (int i=0; i<fractals.Length; i++)
          fractals[i].Load(reader);
        rootsection = new MapSection(FullArea, reader);
        // These links are not in the stream, so they must be rebuilt after every load and before
        // the tree is used.
        rootsection.FindAllMostSplits(rootsection);
        rootsection.FindAllNeighbours(rootsection);
        changed = false;
      }

      /// <summary>
      /// Position, zoom, rotation and constant for one fractal layer, passed to the fractal shader
      /// by Draw.
      /// </summary>
      struct FractalInfo
      {
        Vector2 constant;
        Vector2 trans;
        float scale;
        float angle;
        
        public void Init()
        {
          constant = new Vector2(0.123f, 0.745f);
          trans = Vector2.Zero;
          // 1 << 13 is 8192, the same as MAP_SIZE, so the starting scale is its reciprocal.
          scale = 1.0f / (1 << 13);
          angle = 0.0f;
        }
      
        public Vector2 Constant { get { return constant; } }
        
        public Matrix Transform
        {
          get
          {
            // XNA multiplies row vectors, so a point is translated first, then scaled, then
            // rotated.
            Matrix ret = Matrix.Identity;
            ret = ret * Matrix.CreateTranslation(trans.X, trans.Y, 0.0f);
            ret = ret * Matrix.CreateScale(scale);
            ret = ret * Matrix.CreateRotationZ(angle);
            return ret;
          }
        }

        public void ChangeConstant(Vector2 diff)
        {
          constant += diff;
        }
        
        public void MoveTrans(Vector2 diff)
        {
          trans += diff;
        }
        
        public void AdjustScale(float scale)
        {
          this.scale *= scale;
        }
        
        public void RotateAngle(float diff)
        {
          angle += diff;
        }
        
        public void Save(BinaryWriter writer)
        {
          // Field order here is constant, scale, angle, trans, not the declaration order, and Load
          // must read in exactly this sequence.
          writer.Write(constant.X);
          writer.Write(constant.Y);
          writer.Write(scale);
          writer.Write(angle);
          writer.Write(trans.X);
          writer.Write(trans.Y);
        }
        
        public void Load(BinaryReader reader)
        {
          constant.X = reader.ReadSingle();
          constant.Y = reader.ReadSingle();
          scale = reader.ReadSingle();
          angle = reader.ReadSingle();
          trans.X = reader.ReadSingle();
          trans.Y = reader.ReadSingle();
      }
    }
  }
}
