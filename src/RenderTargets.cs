/*
 * Creates the shared offscreen render surfaces and two stencil states once, on first use, and
 * hands them out through static properties. The two full-screen targets alternate: one keeps the
 * last snapped frame while the other is drawn to, and SnapFullScreen swaps their roles. The half
 * and sixth targets are reduced-resolution surfaces and are made larger on screens 480 pixels high
 * or less. The stencil states work as a pair: draws with the write state mark pixels with 1, and
 * draws with the read state only reach pixels already marked.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Graphics.PackedVector;
using Microsoft.Xna.Framework.Input;


namespace GrowingPains {
    static class RenderTargets {
        
        private static RenderTarget2D[] fullscreen;
        private static RenderTarget2D halfscreen;
        private static RenderTarget2D sixthscreen;

        
        private static int curfullscreen;


        private static DepthStencilState writestencilstate;
        private static DepthStencilState readstencilstate;

        /// <summary>
        /// A static constructor runs on the first access to the class, so Global.graphics and the
        /// screen size must already be set by then.
        /// </summary>
        static RenderTargets() {
            
            //Full screen, 2 snapping
            fullscreen = new RenderTarget2D[2];
            fullscreen[0] = new RenderTarget2D(
                Global.graphics.GraphicsDevice, Global.screenWidth, Global.screenHeight,
                false, SurfaceFormat.Color, DepthFormat.None);
            fullscreen[1] = new RenderTarget2D(
                Global.graphics.GraphicsDevice, Global.screenWidth, Global.screenHeight,
                false, SurfaceFormat.Color, DepthFormat.None);

            //Half screen
            int halfwidth = (Global.screenWidth / 2);
            int halfheight = (Global.screenHeight / 2);
            // On small screens the half target becomes full size: 800×480 stays 800×480, while
            // 1280×720 gives 640×360.
            if (Global.screenHeight <= 480)
            {
                halfwidth = Global.screenWidth;
                halfheight = Global.screenHeight; 
            }
            // Of these targets only this one has a depth-stencil buffer, so the stencil states
            // below only have an effect while it is bound.
            halfscreen = new RenderTarget2D(
                Global.graphics.GraphicsDevice, 
                halfwidth, halfheight,
                false, SurfaceFormat.Color, DepthFormat.Depth24Stencil8);


            int sixwidth = Global.screenWidth / 6;
            int sixheight = Global.screenHeight / 6;
            // 1280×720 gives a sixth target of 213×120. At 800×480 a third is used instead, giving
            // 266×160.
            if (Global.screenHeight <= 480)
            {
                sixwidth = Global.screenWidth / 3;
                sixheight = Global.screenHeight / 3;
            }          
            //Sixth screen
            sixthscreen = new RenderTarget2D(
                Global.graphics.GraphicsDevice,
                sixwidth, sixheight,
                false, SurfaceFormat.Color, DepthFormat.None);


            //Stencils
            writestencilstate = new DepthStencilState();
            // Every pixel drawn passes and writes 1 into the stencil.
            writestencilstate.StencilEnable = true;
            writestencilstate.StencilFunction = CompareFunction.Always;
            writestencilstate.StencilPass = StencilOperation.Replace;
            writestencilstate.ReferenceStencil = 1;

            readstencilstate = new DepthStencilState();
            readstencilstate.StencilEnable = true;
            // Only pixels whose stencil equals 1 pass, and the stencil value is left unchanged.
            readstencilstate.StencilFunction = CompareFunction.Equal;
            readstencilstate.StencilPass = StencilOperation.Keep;
            readstencilstate.ReferenceStencil = 1;
        }


        public static void SnapFullScreen() {
            // Toggles between 0 and 1, so FullScreen and FullScreenSnapped swap targets.
            curfullscreen = 1 - curfullscreen;
        }
        

        public static RenderTarget2D FullScreenSnapped {
            get { return fullscreen[1-curfullscreen]; }
        }
        public static RenderTarget2D FullScreen {
            get { return fullscreen[curfullscreen]; }
        }
        public static RenderTarget2D HalfScreen {
            get { return halfscreen; }
        }
        public static RenderTarget2D SixthScreen {
            get { return sixthscreen; }
        }


        public static DepthStencilState WriteStencilState {
            get { return writestencilstate; }
        }
        public static DepthStencilState ReadStencilState {
            get { return readstencilstate; }
        }        
    }
}
