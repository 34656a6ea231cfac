/*
 * Runs the game on the XNA/MonoGame framework: LoadContent registers every sound, starts the
 * looping tracks and sets up the menu buttons, and SetRender sizes the render targets and screen
 * layout from the back buffer. Update moves through the pause check, a timed splash, then either
 * the title screen or the puzzle logic, and eases a blur matrix toward or away from level
 * selection. Draw builds each frame in off-screen targets (particles, scrolling background,
 * darkening, circles, blur) and then copies the result to the screen through the camera's offset
 * and zoom. Most shared state lives in static members of other classes such as Circle,
 * MenuManager, DrawEffects, CameraManager and SongsManager, so the order of calls inside Update
 * and LoadContent matters.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Circle_puzzle.Objetos;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;

namespace Circle_puzzle
{
    /// <summary>
    /// The framework calls the constructor, Initialize and LoadContent once, then Update and Draw
    /// repeatedly until exit.
    /// </summary>
    internal class Game1 : Game
    {
        /// <summary>
        /// Created in the constructor so the graphics device exists by the time LoadContent runs.
        /// </summary>
        readonly GraphicsDeviceManager graphics;

        SpriteFont font;
        SpriteBatch spriteBatch;

        /// <summary>
        /// Both effects are applied as spriteBatch shaders in DrawToTexture; blur also gets its
        /// screen size in SetRender and its _blurMatrix each Update.
        /// </summary>
        Effect blur;
        Effect darkEffect;

        /// <summary>
        /// render and render2 match the back buffer and are used in turn as source and target;
        /// renderEffects is smaller by the zoom factor, e.g. 1280x720 gives zoom 2.4 and a 533x300
        /// particle layer that is later stretched over the full screen.
        /// </summary>
        RenderTarget2D render, render2, renderEffects;
        Rectangle bounds;

        /// <summary>
        /// currentMatrix is interpolated between initMatrix and endMatrix by currentMatrixAmount
        /// each Update.
        /// </summary>
        Matrix initMatrix, endMatrix, currentMatrix;
        /// <summary>
        /// Starts halfway, but Update eases it toward 0 or 1 from the first puzzle frame.
        /// </summary>
        float currentMatrixAmount=0.5f;

        /// <summary>
        /// Fixed pool of slots; only the first Circle.circleIndex entries are updated and drawn.
        /// </summary>
        Circle[] circles;

        /// <summary>
        /// rectOffX/rectOffY scroll the background tiles and wrap at two tile sizes; angle sets the
        /// scroll direction and changes only while Map.NextLevel is set.
        /// </summary>
        float rectOffX, rectOffY, angle;

        /// <summary>
        /// Set by OnDeactivated and cleared by OnActivated; while true, Update and Draw return at
        /// once.
        /// </summary>
        static bool isPaused;
        /// <summary>
        /// While F6 is held and the counter is positive, Update only subtracts elapsed milliseconds
        /// and returns; the first frame that reaches 0 runs fully and resets it to 300, so holding
        /// F6 lets about one update through every 300 ms.
        /// </summary>
        int debugCounter;

        bool inTitleScreen = true;
        /// <summary>
        /// Scale of the start region on the title screen; jumps to 1.5 on a tap and eases back to
        /// 1.
        /// </summary>
        float startZoom = 1;
        /// <summary>
        /// Title alpha; it fades only after the start region is tapped, and the title ends once it
        /// drops below -100.
        /// </summary>
        int titleOpacity = 255;
        /// <summary>
        /// Kept between 0 and 1, rising over 3 seconds while Circle.finalize is set and falling
        /// otherwise.
        /// </summary>
        float finalAlpha;

        bool isMenuDrawing = true;

        readonly Stopwatch time;
        /// <summary>
        /// splashScreen counts milliseconds down from 4000; logoAlpha starts below zero so the
        /// fade-in begins from fully transparent.
        /// </summary>
        int splashScreen = 4000, logoAlpha = -100;
        /// <summary>
        /// Frame budget used by StopCPU: 1000 / 60 gives about 16.7 ms per frame.
        /// </summary>
        int FPS = 60;

        public bool Qpress
        {
            get;
            private set;
        }
        public int UpdateCounter
        {
            get;
            private set;
        }
        /// <summary>
        /// Toggled with F1; when true, the particle layer is not redrawn.
        /// </summary>
        public bool HideParticles
        {
            get;
            private set;
        }
        public bool LightDraw
        {
            get;
            private set;
        }
        
        /// <summary>
        /// Latch that stops F1 and F2 from toggling again every frame while a key stays down.
        /// </summary>
        public bool DPPress
        {
            get;
            private set;
        }
        /// <summary>
        /// Set when the title's start region is tapped; it starts the title fade and blocks further
        /// title taps.
        /// </summary>
        public bool TitleTimer
        {
            get;
            private set;
        }

        private Vector2 WindowSize;

        public Game1()
        {
            graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content/";
            IsMouseVisible = true;

            // Only tap gestures are enabled on the touch panel.
            TouchPanel.EnabledGestures = GestureType.Tap;

            WindowSize = new Vector2(Window.ClientBounds.Width, Window.ClientBounds.Height);

            // Non-mouse input gets full screen, locked to the two landscape orientations; mouse
            // input gets a resizable window, whose size changes Update detects through bounds.
            if (!inputManager.isMouse)
            {
                graphics.IsFullScreen = true;
                graphics.SupportedOrientations = DisplayOrientation.LandscapeLeft | DisplayOrientation.LandscapeRight;
                WindowSize = new Vector2(Window.ClientBounds.Width, Window.ClientBounds.Height);
            }
            else
            {
                Window.AllowUserResizing = true;
            }

            graphics.PreferMultiSampling = true;

            time = new Stopwatch();
        }

        protected override void Initialize()
        {
            base.Initialize();
        }

        protected override void LoadContent()
        {
            // Saved data is loaded before anything else, so later steps such as LoadMap can use
            // it.
            GameDataManager.LoadData();

            // The highest slot index used below is 27, so 28 slots are reserved.
            SongsManager.setup(28);

            // Slots: 0-4 clicks, 5-9 matches, 10 spike, 11, 12 and 25-27 base loops, 13-17 notes,
            // 18-21 level clears, 22-23 menu open and close, 24 select.
            SongsManager.AddEffect(Content.Load<SoundEffect>("circle 1 click"), 0);
            SongsManager.AddEffect(Content.Load<SoundEffect>("circle 2 click"), 1);
            SongsManager.AddEffect(Content.Load<SoundEffect>("circle 4 click"), 2);
            SongsManager.AddEffect(Content.Load<SoundEffect>("circle 8 click"), 3);
            SongsManager.AddEffect(Content.Load<SoundEffect>("circle 16 click"), 4);

            SongsManager.AddEffect(Content.Load<SoundEffect>("circle 1 match"), 5);
            SongsManager.AddEffect(Content.Load<SoundEffect>("circle 2match"), 6);
            SongsManager.AddEffect(Content.Load<SoundEffect>("circle 4match"), 7);
            SongsManager.AddEffect(Content.Load<SoundEffect>("circle 8 match"), 8);
            SongsManager.AddEffect(Content.Load<SoundEffect>("circle 16 match"), 9);

            SongsManager.AddEffect(Content.Load<SoundEffect>("spike"), 10);

            SongsManager.AddEffect(Content.Load<SoundEffect>("base loop lvl 2"), 11);
            SongsManager.AddEffect(Content.Load<SoundEffect>("base loop"), 12);
            SongsManager.AddEffect(Content.Load<SoundEffect>("base loop lvl 3"), 25);
            SongsManager.AddEffect(Content.Load<SoundEffect>("base loop lvl 3-2"), 26);
            SongsManager.AddEffect(Content.Load<SoundEffect>("base loop lvl 4"), 27);

            SongsManager.AddEffect(Content.Load<SoundEffect>("note 1"), 13);
            SongsManager.AddEffect(Content.Load<SoundEffect>("note 2"), 14);
            SongsManager.AddEffect(Content.Load<SoundEffect>("note 3"), 15);
            SongsManager.AddEffect(Content.Load<SoundEffect>("note 4"), 16);
            SongsManager.AddEffect(Content.Load<SoundEffect>("note 5"), 17);
            SongsManager.AddEffect(Content.Load<SoundEffect>("level clear"), 18);
            SongsManager.AddEffect(Content.Load<SoundEffect>("level clear 2"), 19);
            SongsManager.AddEffect(Content.Load<SoundEffect>("level clear 3"), 20);
            SongsManager.AddEffect(Content.Load<SoundEffect>("level clear 4"), 21);

            SongsManager.AddEffect(Content.Load<SoundEffect>("open menu"), 22);
            SongsManager.AddEffect(Content.Load<SoundEffect>("close menu"), 23);

            SongsManager.AddEffect(Content.Load<SoundEffect>("select"), 24);

            // The loops and notes are started once here; afterwards musicUpdate only changes their
            // volumes by slot index every frame.
            SongsManager.PlayInstancedEffect(12, true);
            SongsManager.PlayInstancedEffect(11, true);

            SongsManager.PlayInstancedEffect(25, true);
            SongsManager.PlayInstancedEffect(26, true);
            SongsManager.PlayInstancedEffect(27, true);

            SongsManager.PlayInstancedEffect(13, true);
            SongsManager.PlayInstancedEffect(14, true);
            SongsManager.PlayInstancedEffect(15, true);
            SongsManager.PlayInstancedEffect(16, true);
            SongsManager.PlayInstancedEffect(17, true);

            // Gives SongsManager the candidate slots it picks currentNote and currentNextLevel
            // from; Update offers the same sets again on each level advance and title tap.
            SongsManager.chooseNote(new []{13,14,15,16,17});
            SongsManager.chooseNextLevel(new []{18,19,20,21});

            spriteBatch = new SpriteBatch(GraphicsDevice);

            // Only the centre of the upper-left 3x3 block is 1, so at amount 0 the _blurMatrix
            // weights keep just the centre sample.
            initMatrix = new Matrix(0, 0, 0, 1,
                                    0, 1, 0, 1,
                                    0, 0, 0, 1,
                                    1, 1, 1, 1);
            // The upper-left 3x3 block holds 1-2-1 weights that add up to 16; dividing by 16 below
            // makes them add up to 1.
            endMatrix = new Matrix(1, 2, 1, 1,
                                   2, 4, 2, 1,
                                   1, 2, 1, 1,
                                   1, 1, 1, 1);
            endMatrix /= 16;

            // Must be loaded before SetRender runs, because SetRender writes blur's screenW and
            // screenH parameters.
            blur = Content.Load<Effect>("Fx");
            darkEffect = Content.Load<Effect>("fxDark");
            font = Content.Load<SpriteFont>("File");

            // One shared sprite sheet; Game1 also draws its splash, title and finale images from
            // it with source rectangles.
            DrawEffects.tex = Content.Load<Texture2D>("sprite sheet slimes");

            // tex is disposed at the end of this method, after setPallete has read it.
            Texture2D tex=Content.Load<Texture2D>("paleta");

            PalleteManager.setPallete(tex);

            // Delays step by 100 in the order menu, music, sound, restart, selectLvl.
            MenuManager.menu.ativationDelay = 0;
            MenuManager.music.ativationDelay = 100;
            MenuManager.sound.ativationDelay = 200;
            MenuManager.restart.ativationDelay = 300;
            MenuManager.selectLvl.ativationDelay = 400;

            // Every button uses palette entry 0 for all four colours; they differ only by
            // iconIndex.
            MenuManager.menu.edgesCor = PalleteManager.palete[0];
            MenuManager.menu.centerCor = PalleteManager.palete[0];
            MenuManager.menu.shadowCor = PalleteManager.palete[0];
            MenuManager.menu.lightCor = PalleteManager.palete[0];
            MenuManager.menu.iconIndex = 1;

            MenuManager.music.edgesCor = PalleteManager.palete[0];
            MenuManager.music.centerCor = PalleteManager.palete[0];
            MenuManager.music.shadowCor = PalleteManager.palete[0];
            MenuManager.music.lightCor = PalleteManager.palete[0];
            MenuManager.music.iconIndex = 2;

            MenuManager.sound.edgesCor = PalleteManager.palete[0];
            MenuManager.sound.centerCor = PalleteManager.palete[0];
            MenuManager.sound.shadowCor = PalleteManager.palete[0];
            MenuManager.sound.lightCor = PalleteManager.palete[0];
            MenuManager.sound.iconIndex = 3;

            MenuManager.restart.edgesCor = PalleteManager.palete[0];
            MenuManager.restart.centerCor = PalleteManager.palete[0];
            MenuManager.restart.shadowCor = PalleteManager.palete[0];
            MenuManager.restart.lightCor = PalleteManager.palete[0];
            MenuManager.restart.iconIndex = 4;

            MenuManager.selectLvl.edgesCor = PalleteManager.palete[0];
            MenuManager.selectLvl.centerCor = PalleteManager.palete[0];
            MenuManager.selectLvl.shadowCor = PalleteManager.palete[0];
            MenuManager.selectLvl.lightCor = PalleteManager.palete[0];
            MenuManager.selectLvl.iconIndex = 0;

            MenuManager.menu.normalAlpha = 0;
            MenuManager.music.normalAlpha = 0;
            MenuManager.sound.normalAlpha = 0;
            MenuManager.restart.normalAlpha = 0;
            MenuManager.selectLvl.normalAlpha = 0;

            MenuManager.menu.normalEdgesAlpha = 255;
            MenuManager.music.normalEdgesAlpha = 255;
            MenuManager.sound.normalEdgesAlpha = 255;
            MenuManager.restart.normalEdgesAlpha = 255;
            MenuManager.selectLvl.normalEdgesAlpha = 255;

            MenuManager.menu.EdgesA = 255;
            MenuManager.music.EdgesA = 255;
            MenuManager.sound.EdgesA = 255;
            MenuManager.restart.EdgesA = 255;
            MenuManager.selectLvl.EdgesA = 255;

            // Delay grows with both i % 10 and i / 10, e.g. i = 23 gives 50*3 + 50*2 = 250.
            for (int i = 0; i < MenuManager.leveis.Length; i++)
            {
                MenuManager.leveis[i].ativationDelay = 50 * (i % 10) + 50 * (i / 10);
                MenuManager.leveis[i].normalAlpha = 255;
            }

            // The array must exist before SetRender, which passes it to Circle.LoadCircles.
            circles = new Circle[64];

            // Runs before LoadMap so that Circle's sizes and offsets are already set.
            SetRender();

            Circle.LoadMap(ref circles);

            // Zero for IndexMap 5, negative above it, and scaled by zoomF so the level menu moves
            // by the same on-screen amount at any resolution.
            MenuManager.MenuYoffset = -(int)(42 * ((Map.IndexMap - 5) / 5) * DrawEffects.zoomF);

            tex.Dispose();

            base.LoadContent();
        }
        /// <summary>
        /// Rebuilds everything that depends on the window size; it runs from LoadContent and again
        /// whenever Update sees ClientBounds change.
        /// </summary>
        private void SetRender()
        {
            // On touch devices full screen is forced back on before the back-buffer size is read.
            if (!inputManager.isMouse&&!graphics.IsFullScreen)
            {
                graphics.ToggleFullScreen();
            }
            int width = GraphicsDevice.PresentationParameters.BackBufferWidth;
            int height = GraphicsDevice.PresentationParameters.BackBufferHeight;
            SurfaceFormat format = GraphicsDevice.PresentationParameters.BackBufferFormat;

            // Stored so Update can compare it with Window.ClientBounds to detect a resize.
            bounds = Window.ClientBounds;

            // The targets and the particles' effect are only rebuilt on resize, so dispose the
            // previous ones first. SetRender runs again from Update whenever ClientBounds changes.
            if (render != null)
            {
                render.Dispose();
                render2.Dispose();
                renderEffects.Dispose();
                DrawEffects._be.Dispose();
            }

            // Everything scales with the shorter side: 720 gives zoom 2.4, maxOffset 60 and
            // maxZoom 600.
            int minSize = height < width ? height : width;

            float zoom = minSize / 300f;

            CameraManager.maxOffset = (int)(25f * zoom);
            CameraManager.maxZoom = (int)(250f * zoom);

            render = new RenderTarget2D(GraphicsDevice, width, height, false, format, DepthFormat.Depth24);
            render2 = new RenderTarget2D(GraphicsDevice, width, height, false, format, DepthFormat.Depth24);

            renderEffects = new RenderTarget2D(GraphicsDevice, (int)(width / zoom), (int)(height / zoom), false, format, DepthFormat.Depth24);

            blur.Parameters["screenW"].SetValue(renderEffects.Width);
            blur.Parameters["screenH"].SetValue(renderEffects.Height);

            DrawEffects.zoomF = zoom;

            DrawEffects.screenW = renderEffects.Width;
            DrawEffects.screenH = renderEffects.Height;

            // A new BasicEffect is made on every call; the previous one was disposed above.
            DrawEffects._be = new BasicEffect(GraphicsDevice);

            // For 1280x720: diameter 90, margin 9, Xoffset 640 - 270 = 370 and Yoffset 90, which
            // centres seven positions spaced one diameter apart.
            Circle.circleDiam = minSize / 8;
            Circle.circleMargin = Circle.circleDiam / 10;
            Circle.Xoffset = width / 2 - (7 * Circle.circleDiam - Circle.circleDiam) / 2;
            Circle.Yoffset = height / 2 - (7 * Circle.circleDiam - Circle.circleDiam) / 2;


            // The menu button sits one diameter in from the right and top edges, e.g. (1190, 90);
            // the other buttons start there at scale 0, collapsed into it.
            MenuManager.menu.currPos = new Vector2(width - Circle.circleDiam, Circle.circleDiam);

            MenuManager.menu.pos = MenuManager.menu.currPos;
            MenuManager.menu.menuRadius = Circle.circleDiam/2;

            MenuManager.menu.currScale = 1;
            MenuManager.menu.scale = MenuManager.menu.currScale;

            // The chained assignment sets both visible and initVisibleState to false.
            MenuManager.menu.visible = MenuManager.menu.initVisibleState = false;


            MenuManager.music.currPos = MenuManager.menu.pos;
            MenuManager.music.pos = MenuManager.music.currPos;
            MenuManager.music.menuRadius = Circle.circleDiam / 2;

            MenuManager.music.currScale = 0;
            MenuManager.music.scale = MenuManager.music.currScale;

            MenuManager.music.visible = MenuManager.music.initVisibleState = false;


            MenuManager.sound.currPos = MenuManager.menu.pos;
            MenuManager.sound.pos = MenuManager.sound.currPos;
            MenuManager.sound.menuRadius = Circle.circleDiam / 2;

            MenuManager.sound.currScale = 0;
            MenuManager.sound.scale = MenuManager.sound.currScale;

            MenuManager.sound.visible = MenuManager.sound.initVisibleState = false;


            MenuManager.restart.currPos = MenuManager.menu.pos;
            MenuManager.restart.pos = MenuManager.restart.currPos;
            MenuManager.restart.menuRadius = Circle.circleDiam / 2;

            MenuManager.restart.currScale = 0;
            MenuManager.restart.scale = MenuManager.restart.currScale;

            MenuManager.restart.visible = MenuManager.restart.initVisibleState = false;


            MenuManager.selectLvl.currPos = MenuManager.menu.pos;
            MenuManager.selectLvl.pos = MenuManager.selectLvl.currPos;
            MenuManager.selectLvl.menuRadius = Circle.circleDiam / 2;

            MenuManager.selectLvl.currScale = 0;
            MenuManager.selectLvl.scale = MenuManager.selectLvl.currScale;

            MenuManager.selectLvl.visible = MenuManager.selectLvl.initVisibleState = false;

            // Every resize, including the first, leaves level selection.
            MenuManager.inLevelSelection = false;


            // Level buttons form rows of five spaced 1.5 diameters apart; with diameter 90 the
            // spacing is 135, the first column is at 640 - 270 = 370, and level 7 sits at column
            // 2, row 1, i.e. (640, 225).
            int mapSize = 5;
            int leveisOffset;

            leveisOffset = (int)(Circle.circleDiam * 1.5f);
            int leveisXoffset = width / 2 - (mapSize * leveisOffset - leveisOffset) / 2;
            int leveisYoffset = height / 2 - (mapSize * leveisOffset - leveisOffset) / 2;

            for (int i = 0; i < MenuManager.leveis.Length; i++)
            {
                MenuManager.leveis[i].currPos = new Vector2(leveisXoffset + (i % mapSize) * leveisOffset, leveisYoffset + (i / mapSize) * leveisOffset);

                MenuManager.leveis[i].pos = MenuManager.leveis[i].currPos;
                MenuManager.leveis[i].menuRadius = Circle.circleDiam / 2;

                MenuManager.leveis[i].currScale = 0;
                MenuManager.leveis[i].scale = MenuManager.leveis[i].currScale;

                MenuManager.leveis[i].visible = MenuManager.leveis[i].initVisibleState = false;
            }


            // Re-lays out the current circles with the new sizes after a resize.
            Circle.LoadCircles(ref circles, 1);
        }
        protected override void UnloadContent()
        {
            Content.Dispose();
            render.Dispose();
            render2.Dispose();
            base.UnloadContent();
        }

        /// <summary>
        /// Order per frame: F6 hold, full-screen check, pause, splash, finale fade, music, debug
        /// keys, resize, map reload, then input, menu, effects, camera and either the puzzle or the
        /// title logic.
        /// </summary>
        protected override void Update(GameTime _gt)
        {
            if (debugCounter > 0 && Keyboard.GetState().IsKeyDown(Keys.F6))
            {
                debugCounter -= _gt.ElapsedGameTime.Milliseconds;
                return;
            }
            debugCounter = 300;

            // Checked every frame, so leaving full screen on a touch device is undone on the next
            // update.
            if(!graphics.IsFullScreen&&!inputManager.isMouse)
            {
                graphics.ToggleFullScreen();
            }

            if (isPaused)
            {
                return;
            }
            // During the splash nothing else updates; logoAlpha moves 4 per frame rather than per
            // millisecond, rising until 1500 ms remain (capped at 255) and then falling.
            if (splashScreen > 0)
            {
                splashScreen -= _gt.ElapsedGameTime.Milliseconds;

                if (splashScreen < 1500)
                {
                    logoAlpha -= 4;
                }
                else
                {
                    logoAlpha += 4;

                    if (logoAlpha > 255)
                        logoAlpha = 255;
                }

                return;
            }

            if (Circle.finalize)
            {
                // At 16 ms per frame this adds about 0.0053, so a full fade takes 3 seconds
                // whatever the frame rate.
                finalAlpha += _gt.ElapsedGameTime.Milliseconds / 3000f;
                if (finalAlpha > 1f)
                    finalAlpha = 1f;
            }
            else
            {
                finalAlpha -= _gt.ElapsedGameTime.Milliseconds / 3000f;
                if (finalAlpha < 0f)
                    finalAlpha = 0f;
            }
            

            musicUpdate();

            // DPPress is set by either key and cleared only when both are up, so holding F1 and
            // then pressing F2 toggles nothing until both are released.
            if (Keyboard.GetState().IsKeyDown(Keys.F1) && !DPPress)
            {
                HideParticles = !HideParticles;
                DPPress = true;
            }
            if (Keyboard.GetState().IsKeyDown(Keys.F2) && !DPPress)
            {
                LightDraw = !LightDraw;
                DPPress = true;
            }
            else if (!Keyboard.GetState().IsKeyDown(Keys.F1))
            {
                if (!Keyboard.GetState().IsKeyDown(Keys.F2))
                    DPPress = false;
            }

            if (Map.NextLevel)
            {
                // Total seconds as an angle, so the background scroll direction keeps turning
                // during a level change and stays fixed otherwise.
                angle = (float)(_gt.TotalGameTime.TotalMilliseconds / 1000);
            }

            // Runs before LoadMap in the same frame, so a reloaded map uses the new sizes.
            if (bounds != Window.ClientBounds)
            {
                SetRender();
            }

            if (Map.NextLevel||Map.reload)
            {
                Circle.LoadMap(ref circles);
            }

            #region Logic
            // Inputs are read first so that the menu, effects, camera and circles all see the same
            // state this frame.
            inputManager.UpdateInputs();
            MenuManager.Update(_gt);
            DrawEffects.Update(_gt);
            CameraManager.Update(_gt);

            
            if (!inTitleScreen)
            {
                if (!MenuManager.menu.visible)
                {
                    // Outside the menu, circles are locked whenever more than one is active and
                    // IndexMap is below 20; level selection then overrides this and unlocks them.
                    Circle.locked = (Circle.circleIndex>1&&Map.IndexMap<20);
                }

                if (MenuManager.inLevelSelection)
                {
                    Circle.locked = false;
                }

                // MovingUpdate runs for every active circle even while the menu is open; only each
                // circle's own Update stops.
                for (int i = 0; i < Circle.circleIndex; i++)
                {
                    if(!MenuManager.menu.visible)
                        circles[i].Update(_gt);

                    Circle.MovingUpdate(ref circles, i);
                }
                // nextLevelCount falls by one each frame, and the advance fires on the frame it
                // reads 1, so it runs once per countdown; it does not run during the finale or
                // from map 79 upward.
                if (Circle.nextLevelCount == 1 && !Circle.finalize&& Map.IndexMap < 79)
                {
                    Save();
                    Map.NextLevel = true;
                    SongsManager.chooseNote(new []{13,14,15,16,17});
                    SongsManager.Volume = 1;
                }

                if (Circle.nextLevelCount > 0)
                    Circle.nextLevelCount--;
            }
            else
            {
                if (inputManager.getInputStateIsPressed()&&!TitleTimer)
                {
                    // The hit rectangle matches where DrawToTexture draws the start region at
                    // startZoom 1; for 1280x720 and zoom 2.4 it is (534, 446, 211, 67), and the
                    // comparisons are strict, so border pixels miss.
                    int w = GraphicsDevice.PresentationParameters.BackBufferWidth, h = GraphicsDevice.PresentationParameters.BackBufferHeight;

                    int x = (int)(w / 2 - 44 * DrawEffects.zoomF);
                    int y = (int) (h / 3 * 2 - 14 * DrawEffects.zoomF);

                    Rectangle rect = new Rectangle(x, y, (int) (88 * DrawEffects.zoomF), (int) (28 * DrawEffects.zoomF));

                    int xTouch, yTouch;
                    inputManager.getInputs(out xTouch, out yTouch);

                    if (xTouch > rect.X && xTouch < rect.X + rect.Width && yTouch > rect.Y &&
                        yTouch < rect.Y + rect.Height)
                    {
                        TitleTimer = true;
                        // The touch point is divided by zoomF because particles live in the
                        // smaller renderEffects coordinates.
                        DrawEffects.AddcParticles(new Vector2(xTouch / DrawEffects.zoomF, yTouch / DrawEffects.zoomF), Vector2.Zero, 10, 10, 1, 500, 1000, Color.White, new Color(255,255,255,0));
                        startZoom = 1.5f;
                        
                        SongsManager.PlayInstancedEffect(SongsManager.currentNextLevel, false);
                        SongsManager.chooseNextLevel(new[] { 18, 19, 20, 21 });
                    }
                }
                // Eases 2% of the remaining gap per frame, so the 1.5 pop shrinks back toward 1.
                startZoom += (1 - startZoom) * 0.02f;

                if (TitleTimer)
                {
                    // Eases toward -200 so it passes -100 in a finite number of frames; it is then
                    // reset to 0 and the puzzle begins.
                    titleOpacity += (int)((-200 - titleOpacity) * 0.02f);

                    if (titleOpacity < -100)
                    {
                        titleOpacity = 0;
                        inTitleScreen = false;
                    }
                }
            
        }

            // Level selection eases the blur weights toward 1, disables circle input and fades
            // circles toward 128; leaving eases back toward 0 and 255. From the initial 0.5,
            // shrinking 5% per frame goes under 0.001 after about 121 frames, and the value then
            // snaps exactly.
            if (MenuManager.inLevelSelection)
            {
                currentMatrixAmount += (1 - currentMatrixAmount)*0.05f;

                Circle.inputOn = false;
                Circle.circleOpacity += (byte)((128 - Circle.circleOpacity) * 0.05f);

                if (currentMatrixAmount > 0.999f)
                {
                    currentMatrixAmount = 1;
                    Circle.circleOpacity = 128;
                }
            }
            else
            {
                currentMatrixAmount += (0 - currentMatrixAmount)*0.05f;

                Circle.inputOn = true;
                Circle.circleOpacity += (byte)((256 - Circle.circleOpacity) * 0.05f);

                if (currentMatrixAmount < 0.001f)
                {
                    currentMatrixAmount = 0;
                    Circle.circleOpacity = 255;
                }
            }

            #endregion

            // Matrix.Lerp blends each element separately, and the result is pushed into the blur
            // effect every frame.
            currentMatrix = Matrix.Lerp(initMatrix, endMatrix, currentMatrixAmount);

            blur.Parameters["_blurMatrix"].SetValue(currentMatrix);

            base.Update(_gt);
        }
        /// <summary>
        /// Notes 13-17: the current note is handled by VolumeManagerNote, and every other note
        /// loses 0.001 of volume per frame, about 1000 frames from 1 to 0. Volume falls by 0.0001
        /// per frame and is set back to 1 on each level advance.
        /// </summary>
        void musicUpdate()
        {
            for (int i = 13; i < 18; i++)
            {
                if (SongsManager.currentNote==i)
                {
                    SongsManager.VolumeManagerNote(i);
                }
                else
                {
                    SongsManager.setIeffectVolume(SongsManager.getIeffectVolume(i)-(0.001f), i);
                }

            }

            SongsManager.VolumeManagerMelody(12, -1);
            SongsManager.VolumeManagerMelody(11, 19);
            SongsManager.VolumeManagerMelody(25, 39);
            SongsManager.VolumeManagerMelody(26, 39);
            SongsManager.VolumeManagerMelody(27, 59);
            SongsManager.Volume -= 0.0001f;
        }

        /// <summary>
        /// Builds the frame off screen: particles into renderEffects, tiled background into render,
        /// darkEffect from render into render2, then back into render with the particle shadow, the
        /// particles and the circles or title, and finally blur into render2, which Draw then
        /// samples.
        /// </summary>
        protected void DrawToTexture(GameTime _gt)
        {
            Color tintColor = Color.White;
            Color shadowColor = Color.Black;
            shadowColor.A = 128;

            int screenW = GraphicsDevice.PresentationParameters.BackBufferWidth,
                screenH = GraphicsDevice.PresentationParameters.BackBufferHeight;

            if (!HideParticles)
                DrawEffects.Draw(renderEffects, GraphicsDevice);
            
            GraphicsDevice.SetRenderTarget(render);///Textura 1

            GraphicsDevice.Clear(Color.Black);
            
            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied, SamplerState.PointClamp);

            // Works out to about one diameter minus the margin, e.g. 81; each 27x27 source tile is
            // drawn at twice that size.
            int slimeSize = (int)(27 * ((Circle.circleDiam - Circle.circleMargin) * (1/27f)));
            Rectangle rect = new Rectangle();

            rect.Width = slimeSize * 2; rect.Height = slimeSize * 2;

            Rectangle tile = new Rectangle(135, 0, 27, 27);

            Rectangle screen = new Rectangle(0, 0, screenW, screenH);

            // With slimeSize 81 and a 16 ms frame, offset is 2.59 and each axis moves at most 0.65
            // px; the C# % keeps the sign, so offsets stay between minus and plus one tile size.
            float offset = slimeSize * 0.001f * _gt.ElapsedGameTime.Milliseconds * 2;
            rectOffX = (rectOffX +  ((float)Math.Sin(angle) * offset * 0.25f)) % (slimeSize * 2);
            rectOffY = (rectOffY +  ((float)Math.Cos(angle) * offset * 0.25f)) % (slimeSize * 2);

            int tilesX = screenW / slimeSize + 1;
            int tilesY = screenH / slimeSize + 1;
            int size = slimeSize * 2;

            // Tiles are two slimeSize wide, so half the slimeSize-based count covers the width;
            // starting at -1 and ending one further covers a shift of up to one tile either way.
            int halfTilesX = tilesX / 2 + 1;
            int halfTilesY = tilesY / 2 + 1;
            for (int i = -1; i <= halfTilesX; i++)
            {
                rect.X = i * size + (int) rectOffX;
                
                for (int j = -1; j <= halfTilesY; j++)
                {
                    rect.Y = j * size + (int) rectOffY;
                    spriteBatch.Draw(DrawEffects.tex, rect, tile, tintColor);
                }
            }


            spriteBatch.End();

            GraphicsDevice.SetRenderTarget(render2);//Textura 2

            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied, SamplerState.PointClamp, null, null, darkEffect);

            spriteBatch.Draw(render, screen, tintColor);

            spriteBatch.End();

            GraphicsDevice.SetRenderTarget(render);///Textura 1

            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied, SamplerState.PointClamp);

            spriteBatch.Draw(render2, screen, tintColor);

            // The particle layer is drawn twice, first offset by an eighth of a diameter in
            // half-transparent black as a shadow, then normally, with the small target stretched
            // to the full screen.
            spriteBatch.Draw(renderEffects, new Rectangle(Circle.circleDiam/8, Circle.circleDiam/8, screenW, screenH), shadowColor);
            
            spriteBatch.Draw(renderEffects, screen, tintColor);

            if (!inTitleScreen)
            {
                //Draw levels
                for (int i = 0; i < Circle.circleIndex; i++)
                {
                    circles[i].Draw(spriteBatch);
                }
            }
            else
            {
                int posX, posY;
                Color color = new Color(225, 255, 255, titleOpacity);

                // The title source region is 200x36 and is drawn at 1.5 times zoomF in both axes,
                // centred at one third of the height.
                posX = (int) (screenW/2 - 300/2 * DrawEffects.zoomF);
                posY = (int) (screenH/3 - 54/2 * DrawEffects.zoomF);

                spriteBatch.Draw(DrawEffects.tex,
                    new Rectangle(posX, posY, (int) (300 * DrawEffects.zoomF), (int) (54 * DrawEffects.zoomF)),
                    new Rectangle(0, 82, 200, 36), color);

                // Drawn centred at two thirds of the height with startZoom, in the same place
                // Update tests for taps.
                posX = (int) (screenW/2 - 88/2 * startZoom * DrawEffects.zoomF);
                posY = (int) (screenH/3 * 2 - 28/2 * startZoom * DrawEffects.zoomF);

                spriteBatch.Draw(DrawEffects.tex,
                    new Rectangle(posX, posY, (int) (88 * startZoom * DrawEffects.zoomF), (int) (28 * startZoom * DrawEffects.zoomF)),
                    new Rectangle(0, 54, 88, 28), color);
            }

            spriteBatch.End();

            GraphicsDevice.SetRenderTarget(render2);//Textura 2

            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied, SamplerState.PointClamp, null, null, blur);

            spriteBatch.Draw(render, screen, tintColor);

            spriteBatch.End();
            GraphicsDevice.SetRenderTarget(null);//Normal
        }

        /// <summary>
        /// During the splash only the sheet region is drawn at twice zoomF, centred on palette
        /// colour 0; otherwise the finished render2 goes to the back buffer, with the menu and the
        /// finale on top and not blurred.
        /// </summary>
        protected override void Draw(GameTime _gt)
        {
            if (isPaused)
            {
                return;
            }
            int screenW = GraphicsDevice.PresentationParameters.BackBufferWidth,
                screenH = GraphicsDevice.PresentationParameters.BackBufferHeight;

            if (splashScreen > 0)
            {
                GraphicsDevice.Clear(PalleteManager.palete[0]);
                Rectangle r = new Rectangle(162, 54, 58, 8);

                spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied, SamplerState.PointClamp);

                spriteBatch.Draw(DrawEffects.tex, new Rectangle(screenW/2 - (int)(r.Width/2*DrawEffects.zoomF*2), screenH/2 - (int)(r.Height/2*DrawEffects.zoomF*2), (int)(r.Width*DrawEffects.zoomF*2), (int)(r.Height*DrawEffects.zoomF*2)), r, new Color(Color.White, logoAlpha));

                spriteBatch.End();

                return;
            }

            DrawToTexture(_gt);

            GraphicsDevice.Clear(Color.Black);
            

            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied, SamplerState.PointClamp);

            // The camera crops render2 by CameraManager.zoom and shifts it by the offsets before
            // stretching it to the screen; zoom 100 at 1280x720 with no offset samples (50, 50,
            // 1180, 620).
            Rectangle screen = new Rectangle(CameraManager.offsetX, CameraManager.offsetY, render2.Width - CameraManager.zoom, render2.Height - CameraManager.zoom);
            screen.X += CameraManager.zoom / 2;
            screen.Y += CameraManager.zoom / 2;

            spriteBatch.Draw(render2, new Rectangle(0, 0, screenW, screenH), screen, Color.White);

            if (!inTitleScreen&&isMenuDrawing)
            {
                MenuManager.Draw(spriteBatch, font);
            }
            

            spriteBatch.End();

            // Draws the finale image at four times zoomF twice: first in palette colour 0 at half
            // finalAlpha, shifted by circleDiam / 30 scaled the same way, then in white at full
            // finalAlpha.
            if (Circle.finalize)
            {
                spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied, SamplerState.PointClamp);
                Rectangle r = new Rectangle(162, 64, 46, 11);
                spriteBatch.Draw(DrawEffects.tex, new Rectangle(screenW/2 - (int)((r.Width/2 - Circle.circleDiam/30)*DrawEffects.zoomF * 4), screenH/2 - (int)((r.Height/2 - Circle.circleDiam / 30)*DrawEffects.zoomF * 4), (int)(r.Width*DrawEffects.zoomF * 4), (int)(r.Height*DrawEffects.zoomF * 4)), r, new Color(PalleteManager.palete[0], finalAlpha / 2));
                spriteBatch.Draw(DrawEffects.tex, new Rectangle(screenW/2 - (int)(r.Width/2*DrawEffects.zoomF * 4), screenH/2 - (int)(r.Height/2*DrawEffects.zoomF * 4), (int)(r.Width*DrawEffects.zoomF * 4), (int)(r.Height*DrawEffects.zoomF * 4)), r, new Color(Color.White, finalAlpha));
                spriteBatch.End();
            }

            base.Draw(_gt);
        }

        protected override void OnActivated(object sender, EventArgs args)
        {
            Unpause();
            base.OnActivated(sender, args);
        }

        /// <summary>
        /// Pausing on deactivation stops both Update and Draw until OnActivated clears the flag.
        /// </summary>
        protected override void OnDeactivated(object sender, EventArgs args)
        {
            Pause();
            base.OnDeactivated(sender, args);
        }

        /// <summary>
        /// Data is also saved on every level advance, so exiting only adds progress made since
        /// then.
        /// </summary>
        protected override void OnExiting(object sender, EventArgs args)
        {
            Save();
            base.OnExiting(sender, args);
        }

        public void Save()
        {
            GameDataManager.SaveData();
        }

        public void Pause()
        {
            isPaused = true;
        }

        public void Unpause()
        {
            isPaused = false;
        }

        /// <summary>
        /// Sleeps for the rest of the 1000 / FPS budget, clamped at 0: 10 ms of work sleeps 6 ms.
        /// The stopwatch is restarted at the end, so each call measures from the end of the
        /// previous one.
        /// </summary>
        void StopCPU()
        {
            time.Stop();

            int sleepTime = (int)(1000f / FPS - time.ElapsedMilliseconds);

            sleepTime = sleepTime < 0 ? 0 : sleepTime;

            Thread.Sleep(sleepTime);

            Console.Clear();
            Console.WriteLine(sleepTime);
            Console.WriteLine(time.ElapsedMilliseconds);
            time.Restart();
        }
    }
}
