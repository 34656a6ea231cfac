/*
 * Drives the game's on-screen menu: a round menu button that opens a column of four option buttons
 * (music, sound, restart and the level picker), and a scrollable grid of 80 level buttons. Update
 * runs once per frame. It reads the pointer, eases the scroll offset, runs BtnUpdate on each
 * button, then acts on the isClicked flags that BtnUpdate raised. Draw renders the same static
 * button structs. DynamicMenuYoffset holds the scroll offset only while level buttons are
 * processed, so their hit tests and drawing follow the scroll. All state is static and shared by
 * Update, BtnUpdate and Draw.
 */
using System;
using Circle_puzzle.Objetos;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Circle_puzzle
{
    struct MenuManager
    {
        public enum MenuStates
        {
            IDLE,
            OPTIONS,
            LEVEL_SELECTION
        }

        /// <summary>
        /// Per-button animation and input state. BtnUpdate eases pos toward currPos, scale toward
        /// currScale, and A and EdgesA toward normalAlpha and normalEdgesAlpha. Setting visible to
        /// true makes a button fade out and ignore presses; setting it to false makes the button
        /// active.
        /// </summary>
        public struct button
        {
            public Vector2 pos;
            public Vector2 currPos;
            public Vector2 speed;
            public float scale;
            public float currScale;
            public bool isClicked { get; internal set; }
            public byte EdgesA { get; internal set; }
            /// <summary>
            /// Milliseconds a button must stay active before it starts easing in; currentDelay
            /// counts up to it.
            /// </summary>
            public int ativationDelay;
            public int currentDelay;
            public int menuRadius;

            /// <summary>
            /// Set on the first pressed frame of a touch whether or not the touch hit, so each
            /// press is hit-tested only once; cleared on release.
            /// </summary>
            public bool clicking;
            public bool visible;
            public bool initVisibleState;

            public Color edgesCor;
            public Color centerCor;
            public Color shadowCor;
            public Color lightCor;

            public byte A;
            public byte iconIndex;
            public byte normalAlpha;

            internal bool isPressed;
            internal float normalEdgesAlpha;
        }

        public static MenuStates state = MenuStates.IDLE;

        /// <summary>
        /// Level buttons, indexed by level number; Draw shows a window of 35 of them.
        /// </summary>
        public static button[] leveis = new button[80];
        public static button menu;
        public static button music;
        public static button sound;
        public static button restart;
        public static button selectLvl;

        public static bool inLevelSelection = false;
        /// <summary>
        /// Vertical shift added to button positions in hit tests and drawing; it is zero except
        /// while the level buttons are processed.
        /// </summary>
        static int DynamicMenuYoffset = 0;
        /// <summary>
        /// Scroll offset of the level grid, clamped between -630*zoomF and 0.
        /// </summary>
        public static int MenuYoffset = 0;
        /// <summary>
        /// SpeedMenuYoffset is the per-frame scroll step. InverseSpeedMenuYoffset lags behind the
        /// target, so their difference decays while the finger rests.
        /// </summary>
        static float SpeedMenuYoffset = 0;
        static float InverseSpeedMenuYoffset = 0;
        /// <summary>
        /// Pointer Y where the current drag began; zero means no drag is in progress.
        /// </summary>
        static int initYclick = 0;
        public static int sinAlpha = 255;
        static float targetMenuSpeed = 0;

        /// <summary>
        /// Countdown in milliseconds: the first pulse comes after 2000, then one every 1500 for as
        /// long as Circle.locked holds.
        /// </summary>
        static int popRestartDelay = 2000;

        public static void Update(GameTime _gt)
        {
            if (Circle.locked)
            {
                popRestartDelay -= _gt.ElapsedGameTime.Milliseconds;

                // A scale of 1.5 makes both buttons pop, because BtnUpdate then eases scale back
                // toward currScale by 10% per frame.
                if (popRestartDelay < 0)
                {
                    popRestartDelay = 1500;
                    menu.scale = 1.5f;
                    restart.scale = 1.5f;
                }
            }

            #region slide menu hability
            if (inputManager.getInputStateIsPressed())
            {
                // Captures the drag start only on the first pressed frame.
                if (initYclick == 0)
                {
                    initYclick = inputManager.MY;
                    SpeedMenuYoffset = InverseSpeedMenuYoffset = 0;
                }

                // when in dymanic menu, allow slide
                if (inLevelSelection)
                {
                    // Set target to control easing
                    targetMenuSpeed = (inputManager.MY - initYclick) * 0.1f;

                    // Speed starts near the target and decays as the lagging value catches up.
                    // Dragging 100 pixels gives a target of 10, a first lagging value of 0.5 and a
                    // speed of 9.5, which falls toward 0 if the finger stays still.
                    InverseSpeedMenuYoffset =
                        MathHelper.Lerp(InverseSpeedMenuYoffset, targetMenuSpeed, 0.05f);
                    SpeedMenuYoffset = targetMenuSpeed - InverseSpeedMenuYoffset;
                }
            }
            else if (inputManager.getInputStateIsReleased())
            {
                // let it slowly stop.
                targetMenuSpeed = 0;
                // Each released frame keeps 98% of the speed, so the list glides to a stop.
                SpeedMenuYoffset = MathHelper.Lerp(SpeedMenuYoffset, 0, 0.02f);
                initYclick = 0;
            }


            // The cast truncates, so once the speed's size is under 1 the offset stops changing.
            MenuYoffset += (int)SpeedMenuYoffset;

            // During a level change the grid jumps toward the new level. The offset grows by
            // 42*zoomF for every five levels past index 5, so levels near 5 give an offset of 0.
            if (Map.ChangingLevel)
                MenuYoffset = -(int)((Map.IndexMap - 5) / 5 * 42 * DrawEffects.zoomF);
            #endregion

            #region menu off screen limits
            // The grid can scroll up by at most 630*zoomF and never past its starting position.
            if (MenuYoffset < -630 * DrawEffects.zoomF)
            {
                MenuYoffset = -(int)(630 * DrawEffects.zoomF);
            }

            if (MenuYoffset > 0)
            {
                MenuYoffset = 0;
            }

            #endregion

            // Every release ends the press of each top-level button, so the next press can be
            // hit-tested.
            if (inputManager.getInputStateIsReleased()) //closes all
            {
                menu.clicking = music.clicking = sound.clicking = restart.clicking = selectLvl.clicking = false;
            }

            #region menù close with cliking ouside.
            if (inputManager.getInputStateIsReleased() && menu.visible && !menu.clicking)
            {
                // A release more than two radii left of the menu, or more than 17 radii below it,
                // closes the options.
                inputManager.getInputs(out int touchX, out int touchY);
                if (touchX < menu.pos.X - menu.menuRadius * 2 || touchY > menu.pos.Y + menu.menuRadius * 17)
                {
                    menu.visible = false;
                    // clicking stays set until the next release, so the menu button ignores the
                    // following press.
                    menu.clicking = true;
                    SongsManager.PlayEffect(23);
                }
            }
            #endregion

            // When music or sound is off, the button's inner layers fade out and only the edges
            // and icon stay.
            music.normalAlpha = (byte)(SongsManager.MusicIsActive ? 255 : 0);
            sound.normalAlpha = (byte)(SongsManager.SfxIsActive ? 255 : 0);

            menu.normalEdgesAlpha = 255;
            music.normalEdgesAlpha = 255;
            sound.normalEdgesAlpha = 255;
            restart.normalEdgesAlpha = 255;
            selectLvl.normalEdgesAlpha = 255;

            // Precision 2 doubles the hit radius for these buttons.
            BtnUpdate(ref menu, _gt, 2);
            BtnUpdate(ref music, _gt, 2);
            BtnUpdate(ref sound, _gt, 2);
            BtnUpdate(ref restart, _gt, 2);
            BtnUpdate(ref selectLvl, _gt, 2);

            #region buttons functions
            if (menu.isClicked)
            {
                menu.visible = true;
                menu.isClicked = false;
                SongsManager.PlayEffect(22);
            }

            if (restart.isClicked)
            {
                // Restart reloads the current map and closes the options.
                Map.reload = true;
                menu.visible = false;
                Circle.finalize = false;
                restart.isClicked = false;
            }

            if (music.isClicked)
            {
                SongsManager.MusicIsActive = !SongsManager.MusicIsActive;
                music.isClicked = false;
            }

            if (sound.isClicked)
            {
                SongsManager.SfxIsActive = !SongsManager.SfxIsActive;
                sound.isClicked = false;
            }
            
            
            if (selectLvl.isClicked)
            {
                // Entering the level grid resets every level button to full scale and zero delay,
                // so the buttons ease in afresh.
                inLevelSelection = true;
                state = MenuStates.IDLE;
                for (int i = 0; i < leveis.Length; i++)
                {
                    leveis[i].currScale = 1;
                    leveis[i].currentDelay = 0;
                }
                Circle.finalize = false;
                selectLvl.isClicked = false;
            }

            #endregion

            // The state follows menu.visible. A menu click sets it; restart, clicking outside or
            // choosing a level clears it.
            if (menu.visible)
            {
                state = MenuStates.OPTIONS;
            }
            else
            {
                state = MenuStates.IDLE;
            }

            switch (state)
            {
                // Closed: the four options sit on the menu button at scale 0 and, flagged visible,
                // fade out.
                case MenuStates.IDLE:
                    music.currPos = sound.currPos 
                        = restart.currPos = selectLvl.currPos 
                        = menu.currPos;

                    music.currScale = sound.currScale 
                        = restart.currScale = selectLvl.currScale 
                        = 0.0f;

                    music.visible = sound.visible = restart.visible = selectLvl.visible = false;
                    music.visible = sound.visible = restart.visible = selectLvl.visible = !menu.visible;
                    break;
                // Open: the options stack below the menu button at 3, 6, 9 and 12 radii (with
                // radius 20, that is 60, 120, 180 and 240 units). They are flagged not visible
                // because menu.visible is true, so they ease in.
                case MenuStates.OPTIONS:
                    music.currPos = menu.currPos + new Vector2(0, menu.menuRadius) * 3;
                    sound.currPos = menu.currPos + new Vector2(0, menu.menuRadius) * 6;
                    restart.currPos = menu.currPos + new Vector2(0, menu.menuRadius) * 9;
                    selectLvl.currPos = menu.currPos + new Vector2(0, menu.menuRadius) * 12;

                    music.currScale = sound.currScale = restart.currScale = selectLvl.currScale = 1;

                    music.visible = sound.visible = restart.visible = selectLvl.visible = true;
                    music.visible = sound.visible = restart.visible = selectLvl.visible = !menu.visible;
                    break;
                case MenuStates.LEVEL_SELECTION:
                    break;
            }
            
            // Inside the level grid every top-level button, the menu included, collapses and fades
            // out, overriding the state set above.
            if(inLevelSelection)
            {
                music.currPos = sound.currPos 
                    = restart.currPos = selectLvl.currPos 
                    = menu.currPos;

                music.currScale = sound.currScale 
                    = restart.currScale = selectLvl.currScale 
                    = 0.0f;
 
                music.visible = sound.visible = restart.visible = selectLvl.visible = menu.visible = false;
            }
            
            
            #region level selection
            // Level buttons use the scroll offset for hit tests; the offset is reset afterwards so
            // the other buttons are unaffected.
            DynamicMenuYoffset = MenuYoffset;
            for (int i = 0; i < leveis.Length; i++)
            {
                BtnUpdate(ref leveis[i], _gt, 1);

                if (inLevelSelection)
                {
                    if (inputManager.getInputStateIsReleased()) //closes all
                    {
                        leveis[i].clicking = false;
                    }

                    if (leveis[i].isClicked)
                    {
                        // Only levels up to currentLevelUnlocked load; a click on a locked level
                        // is just cleared.
                        if (Map.currentLevelUnlocked >= i)
                        {
                            Map.IndexMap = i;
                            Map.reload = true;
                            state = MenuStates.IDLE;
                            menu.visible = false;
                            // As when the menu closes, menu.clicking makes the menu button ignore
                            // the next press.
                            menu.clicking = true;

                            // Collapses every level button to scale 0 and leaves the grid.
                            for (int j = 0; j < leveis.Length; j++)
                            {
                                leveis[j].currScale = 0;
                                leveis[j].currentDelay = 0;
                                inLevelSelection = false;
                            }
                        }
                        leveis[i].isClicked = false;
                    }
                }
            }
            DynamicMenuYoffset = 0;
            #endregion

        }

        /// <summary>
        /// Advances one button per frame. A press inside menuRadius*_precision of its scrolled
        /// position arms the button, and a release still inside sets isClicked. Moving the pointer
        /// more than 10 pixels vertically from the drag start disarms it. The button is then eased
        /// in or out, depending on visible.
        /// </summary>
        public static void BtnUpdate(ref button b, GameTime _gt, int _precision)
        {
            inputManager.getInputs(out int touchX, out int touchY);

            // A button flagged visible keeps its delay at zero. Once it becomes active, easing in
            // waits ativationDelay milliseconds.
            if (b.visible)
            {
                b.currentDelay = 0;
            }
            b.currentDelay += _gt.ElapsedGameTime.Milliseconds;
            
            // The scale check above 0.5 keeps collapsed or still-growing buttons from being
            // pressed.
            if (inputManager.getInputStateIsPressed() && !b.visible && !b.clicking && b.scale > 0.5f)
            {
                b.clicking = true;
                float dy = b.pos.Y + DynamicMenuYoffset - touchY;
                float dx = b.pos.X - touchX;
                if (Math.Sqrt((dx * dx) + (dy * dy)) < b.menuRadius * _precision)
                {
                    b.isPressed = true;
                    b.scale = 1.5f;
                    SongsManager.PlayEffect(24);
                }
            }
            else
            if (inputManager.getInputStateIsReleased() && b.isPressed)
            {
                b.isPressed = false;
                float dy = b.pos.Y + DynamicMenuYoffset - touchY;
                float dx = b.pos.X - touchX;

                if (Math.Sqrt((dx * dx) + (dy * dy)) < b.menuRadius * _precision)
                {
                    b.isClicked = true;
                }
            }


            // A drag of more than 10 pixels cancels the press, so scrolling the grid does not pick
            // a level.
            if (Math.Abs(inputManager.MY - initYclick) > 10) //block if on slide
            {
                b.isPressed = false;
            }

            if (!b.visible && b.currentDelay > b.ativationDelay)
            {
                // Casting to byte truncates, so a rising alpha stops where the step drops below 1.
                // From 0 toward 255 it settles at 246, while fading toward 0 does reach 0.
                b.A = (byte)MathHelper.Lerp(b.A, b.normalAlpha, 0.1f);
                b.EdgesA = (byte)MathHelper.Lerp(b.EdgesA, b.normalEdgesAlpha, 0.1f);
                
                // Speed eases 20% toward half the remaining distance and is then added, which
                // gives a springy approach. From rest with a target 100 away, speed becomes 10 and
                // pos moves 10.
                b.speed.X = MathHelper.Lerp(b.speed.X, (b.currPos.X - b.pos.X) * 0.5f, 0.2f);
                b.speed.Y = MathHelper.Lerp(b.speed.Y, (b.currPos.Y - b.pos.Y) * 0.5f, 0.2f);

                b.pos += b.speed;

                b.scale += (b.currScale - b.scale) * 0.1f;

            }
            else
            if (b.visible)
            {
                b.A = (byte)MathHelper.Lerp(b.A, 0, 0.1f);
                b.EdgesA = (byte)MathHelper.Lerp(b.EdgesA, 0, 0.1f);

                // Fading buttons move straight 10% of the way each frame, with no spring.
                b.pos += (b.currPos - b.pos) * 0.1f;

                b.scale += (b.currScale - b.scale) * 0.1f;
            }
        }

        /// <summary>
        /// Draws the top buttons, the current level number on the level picker, and, in the grid,
        /// 35 level buttons starting near the scroll offset.
        /// </summary>
        internal static void Draw(SpriteBatch batch, SpriteFont font)
        {
            if (!inLevelSelection)
                DrawBtn(batch, menu);

            DrawBtn(batch, music);
            DrawBtn(batch, sound);
            DrawBtn(batch, restart);
            DrawBtn(batch, selectLvl);

            // Text scale is menuRadius*scale/40; half the scaled text size is subtracted to centre
            // the label on the button.
            Vector2 dim = font.MeasureString(Map.IndexMap.ToString()) * menu.menuRadius * selectLvl.scale / 40f / 2;

            batch.DrawString(font, Map.IndexMap.ToString(), selectLvl.pos - dim,
                      new Color(Color.White, selectLvl.EdgesA),
                       0, Vector2.One, menu.menuRadius * selectLvl.scale / 40f, 0, 1);

            if (inLevelSelection)
            {
                DynamicMenuYoffset = MenuYoffset;
                // First drawn index: five levels per 60 zoomed units scrolled, so an offset of
                // -120*zoomF starts at level 10.
                int c = (int)(MenuYoffset / DrawEffects.zoomF / 60 * -5);
                // Near the end, the window is pinned to levels 45 to 79 so it stays inside the
                // 80-element array.
                if (c + 35 >= leveis.Length) c = 45;
                for (int i = c; i < c + 35; i++)
                {
                    int edgesIndex = 45, centerIndex = 44, shadowIndex = 43, lightIndex = 46;
                    // Unlocked levels, the current level and locked levels each use a different
                    // set of four palette slots; locked levels also get alpha 200.
                    if (i <= Map.currentLevelUnlocked && i != Map.IndexMap)
                    {
                        edgesIndex = 45; centerIndex = 44; shadowIndex = 43; lightIndex = 46;
                    }
                    else
                    if (i == Map.IndexMap)
                    {
                        edgesIndex = 8; centerIndex = 9; shadowIndex = 10; lightIndex = 7;
                    }
                    else
                    {
                        edgesIndex = 2; centerIndex = 1; shadowIndex = 0; lightIndex = 3;
                        leveis[i].A = 200;
                    }

                    leveis[i].edgesCor = PalleteManager.palete[edgesIndex];
                    leveis[i].centerCor = PalleteManager.palete[centerIndex];
                    leveis[i].shadowCor = PalleteManager.palete[shadowIndex];
                    leveis[i].lightCor = PalleteManager.palete[lightIndex];

                    DrawBtn(batch, leveis[i]);

                    dim = font.MeasureString(i.ToString()) * leveis[i].menuRadius * leveis[i].scale / 40f / 2;

                    // DrawBtn adds the offset itself but DrawString does not, so the position is
                    // shifted for the label and then restored.
                    leveis[i].pos.Y += DynamicMenuYoffset;

                    batch.DrawString(font, i.ToString(), leveis[i].pos - dim,
                                        new Color(Color.White, leveis[i].A),
                                        0, Vector2.One, leveis[i].menuRadius * leveis[i].scale / 40f, 0, 1);

                    leveis[i].pos.Y -= DynamicMenuYoffset;
                }
                DynamicMenuYoffset = 0;
            }
        }

        /// <summary>
        /// Draws one button as five 27-pixel sprite cells stacked in a square of side
        /// 2*menuRadius*scale, centred on the scrolled pos. b is a copy, so setting its colour
        /// alpha here changes no stored button.
        /// </summary>
        public static void DrawBtn(SpriteBatch batch, button b)
        {
            int rad = (int)(b.menuRadius * b.scale);
            Rectangle dest = new Rectangle((int)(b.pos.X - rad), (int)(b.pos.Y + DynamicMenuYoffset - rad), rad * 2, rad * 2);
            Rectangle f = new Rectangle(0, 0, 27, 27);

            b.edgesCor.A = b.EdgesA;
            b.shadowCor.A = b.lightCor.A = b.centerCor.A = b.A;

            // iconIndex picks the icon cell: values 1 to 4 map to fixed cells, and any other value
            // maps to the cell at column 4, row 1.
            switch (b.iconIndex)
            {
                case 1:
                    f.X = 27 * 6; f.Y = 0 * 27;
                    break;
                case 2:
                    f.X = 27 * 7; f.Y = 0 * 27;
                    break;
                case 3:
                    f.X = 27 * 8; f.Y = 0 * 27;
                    break;
                case 4:
                    f.X = 27 * 7; f.Y = 1 * 27;
                    break;
                default:
                    f.X = 27 * 4; f.Y = 1 * 27;
                    break;
            }


            batch.Draw(DrawEffects.tex, dest, new Rectangle(0, 1 * 27, 27, 27),
               new Color(Color.White, b.A));

            batch.Draw(DrawEffects.tex, dest, new Rectangle(1 * 27, 1 * 27, 27, 27),
                b.edgesCor);

            batch.Draw(DrawEffects.tex, dest, new Rectangle(6 * 27, 1 * 27, 27, 27),
                b.centerCor);

            batch.Draw(DrawEffects.tex, dest, new Rectangle(3 * 27, 1 * 27, 27, 27),
                b.shadowCor);

            batch.Draw(DrawEffects.tex, dest, f,
                new Color(Color.White, b.EdgesA));
        }
    }
}
