/*
 * Models each piece on a 7x7 puzzle grid whose cell values live in Map.map: the power-of-two
 * values 1 to 16 are circles, 100 and 20 are special pieces, and 102, 104, 108 and 116 are cells
 * that a circle of the matching value (value plus 100) can pass through. LoadMap copies a level
 * into the grid, and LoadCircles builds one Circle per piece cell, keeping the live count in
 * circleIndex. Each frame, Update handles press, drag-hover and release for one circle. When a
 * move is accepted it changes Map.map at once and then eases the circle toward its new pixel
 * target. MovingUpdate then finds the piece the moving circle hits and changes the Circle array to
 * match the grid. Static fields share input, hover and layout state across all circles.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Circle_puzzle.Objetos
{
    /// <summary>
    /// Circle is a value type, so the static methods take the array by ref and change elements
    /// through circles[i]; a copied Circle would not keep any changes made to it.
    /// </summary>
    struct Circle
    {
       /// <summary>
       /// Gates press and release handling in Update; while it is false, circles still animate but
       /// ignore the pointer.
       /// </summary>
       public static bool inputOn = false;
        /// <summary>
        /// Shared flag that Update never sets to true; Update clears it once some circle finds that
        /// the first occupied cell in its row or column is a piece it could move onto.
        /// </summary>
        public static bool locked = false;
        /// <summary>
        /// True from the press that picks this circle until its release is processed.
        /// </summary>
        public bool selected;
        /// <summary>
        /// Set when a release moves this circle; MovingUpdate tests for hits only while it is true
        /// and clears it when the circle lands on a piece that stops it.
        /// </summary>
        public bool moving;
        /// <summary>
        /// Palette indices chosen from instanceID on each Update; the colour fields below fade
        /// toward PalleteManager.palete at these indices.
        /// </summary>
        public int curredgesColor;
        public int currcenterColor;
        public int currshadowColor;
        public int currlightColor;

        /// <summary>
        /// Milliseconds until the next trail particle; reset to 10 after each emission.
        /// </summary>
        public int particleMovEmission;
        /// <summary>
        /// Cycles through 0, 1 and 2, so trail particles alternate between offsets of -1, 0 and +1
        /// steps along the diagonal.
        /// </summary>
        public int particledir;
        /// <summary>
        /// Draw opacity: 255 after loading, eased toward 0 while a level change runs.
        /// </summary>
        int alpha;

        /// <summary>
        /// Copy of the map value the circle was loaded from; it selects colours, sprite rows and
        /// hit behaviour, and MovingUpdate rewrites it after merges and splits.
        /// </summary>
        public int instanceID;

        /// <summary>
        /// size is the scale Draw uses, and currentSize is the target it eases toward: 1 at rest,
        /// 1.2 while selected, 60 when a value-1 circle is pressed.
        /// </summary>
        public float size, currentSize;
        public Color edgesColor;
        public Color centerColor;
        public Color shadowColor;
        public Color lightColor;

        /// <summary>
        /// Pixel position of the circle's centre relative to the grid; Draw adds Xoffset and
        /// Yoffset to it.
        /// </summary>
        public Vector2 pos;
        /// <summary>
        /// Pixel target that pos springs toward; a release sets it to the destination cell times
        /// circleDiam.
        /// </summary>
        public Vector2 currPos;
        public Vector2 speed;

        /// <summary>
        /// Source and destination cells of the last release, stored so that MovingUpdate can place
        /// split halves.
        /// </summary>
        int circleOutX;
        int circleOutY;
        int circleInX;
        int circleInY;

        /// <summary>
        /// Last cell, shared by all circles, where the pointer was over a circle during a drag; a
        /// release snaps its target to this cell when the pointer ends within one cell of it.
        /// </summary>
        public static int gridX;
        public static int gridY;

        /// <summary>
        /// Counts presses on this value-1 circle on map index 79; presses 1 to 4 give growing
        /// bursts and the fifth ends the level.
        /// </summary>
        int granFinale;
        public static bool finalize;
        public static int nextLevelCount;

        /// <summary>
        /// True for the five circle values and for 100 and 20; false for empty cells and for 102 to
        /// 116.
        /// </summary>
        public bool VerifySlot(int value)
        {
            return value == 1 || value == 2 || value == 4 || value == 8 || value == 16 || value == 100 || value == 20;
        }

        //!                     Atualizar Circulo
        public void Update(GameTime _gt)
        {
            // Set when the release lands on the cell the press started from; the circle's position
            // and target are then left unchanged.
            bool ret = false;

            int inPosX, inPosY, outPosX, outPosY;
            // Starts from the source cell stored at the press; a release in a later frame relies
            // on these shared values, because the locals are recomputed on every call.
            inPosX = inputManager.inPosX;
            inPosY = inputManager.inPosY;

            int touchX, touchY;

            int posX, posY;

            // Grid cell under the centre, rounded to the nearest cell: with circleDiam 50, a pos.X
            // of 74 gives (74 + 25) / 50 = 1.
            posX = (int)((pos.X + circleDiam / 2) / circleDiam);
            posY = (int)((pos.Y + circleDiam / 2) / circleDiam);
            // Clamped to 0..6 so that a spring overshoot cannot index outside the 7x7 map.
            if(posX > 6)
                posX = 6;
            if(posY > 6)
                posY = 6;
            if (posX < 0)
                posX = 0;
            if (posY < 0)
                posY = 0;

            bool slotFind = false;
            // Only circles run this scan. Each direction walks outward to the first cell
            // VerifySlot accepts, and locked is cleared if that cell holds the same value, a 100
            // or a 20. Once one direction clears it, the remaining scans do not run.
            if (Map.map[posY, posX] == 1 ||
                 Map.map[posY, posX] == 2 ||
                 Map.map[posY, posX] == 4 ||
                 Map.map[posY, posX] == 8 ||
                 Map.map[posY, posX] == 16)
            {

                for (int x = posX - 1; x >= 0 && locked && !slotFind; x--)
                {

                    slotFind = VerifySlot(Map.map[posY, x]);
                    locked &= Map.map[posY, posX] != Map.map[posY, x] &&
                        Map.map[posY, x] != 100 &&
                        Map.map[posY, x] != 20;

                }
                // slotFind is reset so that each direction starts its own search.
                slotFind = false;
                for (int x = posX + 1; x < 7 && locked && !slotFind; x++)
                {

                    slotFind = VerifySlot(Map.map[posY, x]);
                    locked &= Map.map[posY, posX] != Map.map[posY, x] &&
                        Map.map[posY, x] != 100 &&
                        Map.map[posY, x] != 20;

                }
                slotFind = false;
                for (int y = posY - 1; y >= 0 && locked && !slotFind; y--)
                {
                    slotFind = VerifySlot(Map.map[y, posX]);
                    locked &= Map.map[posY, posX] != Map.map[y, posX] &&
                       Map.map[y, posX] != 100 &&
                       Map.map[y, posX] != 20;

                }
                slotFind = false;
                for (int y = posY + 1; y < 7 && locked && !slotFind; y++)
                {
                    slotFind = VerifySlot(Map.map[y, posX]);
                    locked &= Map.map[posY, posX] != Map.map[y, posX] &&
                       Map.map[y, posX] != 100 &&
                       Map.map[y, posX] != 20;

                }

               
            }



            // Screen position divided by DrawEffects.zoomF, which is the space the particle calls
            // use.
            Vector2 drawPos = new Vector2()
            {
                X = (Xoffset + (int)pos.X) / DrawEffects.zoomF,
                Y = (Yoffset + (int)pos.Y) / DrawEffects.zoomF
            };


            // At most one circle takes a press: the circle that first finds the touch inside its
            // radius sets inputManager.Selected, and this condition turns away every circle
            // updated after it.
            if (inputManager.getInputStateIsPressed() && !inputManager.Selected && inputOn)
            {

                inputManager.getInputs(out touchX, out touchY);


                float dx, dy, dist;
                // Distance in screen pixels from the touch to the centre; anything under half of
                // circleDiam counts as a hit.
                dy = pos.Y + Yoffset - touchY;
                dx = pos.X + Xoffset - touchX;

                dist = (float)Math.Sqrt(dy * dy + dx * dx);

                if (dist < circleDiam / 2)//raio
                {
                    inputManager.Selected = true;


                    // The source cell is taken from the touch rather than from pos and stored in
                    // inputManager, so the release frame can read it.
                    inPosX = inputManager.inPosX = (touchX - Xoffset + circleDiam / 2) / circleDiam;
                    inPosY = inputManager.inPosY = (touchY - Yoffset + circleDiam / 2) / circleDiam;

                    // Press effects and selection apply only when that cell holds a circle value.
                    if (Map.map[inPosY, inPosX] == 1 ||
                        Map.map[inPosY, inPosX] == 2 ||
                        Map.map[inPosY, inPosX] == 4 ||
                        Map.map[inPosY, inPosX] == 8 ||
                        Map.map[inPosY, inPosX] == 16)
                    {

                        // Pressing a value-1 circle finishes the level instead of starting a move.
                        if (Map.map[inPosY, inPosX] == 1)
                        {
                            // A target of 60 makes the circle swell; with ChangingLevel set, size
                            // closes 2 percent of the gap to it each frame.
                            currentSize = nextLevelCount = 60;


                            // Map index 79 needs five presses before the level ends.
                            if (Map.IndexMap == 79)
                            {

                                Color cs = PalleteManager.palete[0];

                                Vector2 dpos, circ;
                                dpos = new Vector2();
                                circ = new Vector2();

                                granFinale++;

                                if (granFinale < 5)
                                {
                                    // Three of the burst arguments grow with granFinale: 12, 22
                                    // and 1500 on the first press, and 42, 82 and 3000 on the
                                    // fourth.
                                    DrawEffects.AddcParticles(drawPos, Vector2.Zero, 2 + granFinale * 10, 2 + granFinale * 20, 5, 600, 1000 + granFinale * 500, cs, cs);
                                    // Extra scattered particles: 25 on the first press, rising to
                                    // 40 on the fourth.
                                    for (int i = 0; i < 20 + 5 * granFinale; i++)
                                    {

                                        // A random unit direction, scaled to a length of up to 2,
                                        // plus a jitter of up to 1 on each axis.
                                        circ.X = rand.Next(-1000, 1000);
                                        circ.Y = rand.Next(-1000, 1000);
                                        circ.Normalize();
                                        circ *= (rand.Next(0, 1000) / 1000f) * 2;
                                        dpos.X = rand.Next(-1000, 1000) / 1000f;
                                        dpos.Y = rand.Next(-1000, 1000) / 1000f;

                                        DrawEffects.AddcParticles((currPos + new Vector2(Xoffset + rand.Next(-circleDiam / 2, circleDiam / 2), Yoffset + rand.Next(-circleDiam / 2, circleDiam / 2))) / DrawEffects.zoomF,
                                            circ + dpos, 0, 0, rand.Next(3, 5 * (granFinale + 1)), 1, 5000, cs, cs);
                                    }

                                    // Screen shake grows with each press: 0.4 on the first, 0.7 on
                                    // the fourth and 0.8 on the fifth.
                                    CameraManager.trauma = (granFinale + 3) / 10f;
                                    SongsManager.PlayInstancedEffect(SongsManager.currentNextLevel, false);
                                    SongsManager.chooseNextLevel(new int[] { 18, 19, 20, 21 });
                                }
                                else if (granFinale == 5)
                                {
                                    DrawEffects.AddcParticles(drawPos, Vector2.Zero, 0, 0, 5, 2000, 8000, cs, new Color(cs, 0));
                                    CameraManager.trauma = (granFinale + 3) / 10f;
                                    SongsManager.PlayInstancedEffect(SongsManager.currentNextLevel, false);
                                    SongsManager.chooseNextLevel(new int[] { 18, 19, 20, 21 });


                                    // Clearing the piece from the map and setting ChangingLevel
                                    // starts the fade-out; finalize is raised only here.
                                    Map.ChangingLevel = true;
                                    Map.map[inPosY, inPosX] = 0;

                                    finalize = true;
                                }
                            }
                            else
                            {
                                // On every other map index, a single press clears the piece and
                                // starts the level change.
                                Map.ChangingLevel = true;
                                Map.map[inPosY, inPosX] = 0;

                                DrawEffects.AddcParticles(drawPos, Vector2.Zero, 2, 2, 5, 600, 1000, edgesColor, new Color(edgesColor, 0));
                                DrawEffects.AddcParticles(drawPos, Vector2.Zero, 1, 1, 1, 400, 1000, edgesColor, new Color(edgesColor, 0));

                                SongsManager.PlayInstancedEffect(SongsManager.currentNextLevel, false);
                                SongsManager.chooseNextLevel(new int[] { 18, 19, 20, 21 });

                                // Unlocks the next level only when this is the furthest level
                                // unlocked so far and it is not the last one in mapList.
                                if (Map.IndexMap == Map.currentLevelUnlocked && Map.currentLevelUnlocked < Map.mapList.Length - 1)
                                {
                                    Map.currentLevelUnlocked++;
                                }
                            }


                        }
                        else
                        {
                            // Counts trailing zero bits to pick a sound for each value: 2 gives 1,
                            // 4 gives 2, 8 gives 3 and 16 gives 4.
                            int c = 0;
                            for (int i = Map.map[inPosY, inPosX]; i % 2 == 0; i >>= 1)
                            {
                                c++;
                            }
                            SongsManager.PlayInstancedEffect(c, false);
                            DrawEffects.AddcParticles(drawPos, Vector2.Zero, 2, 2, 5, 80, 500, edgesColor, new Color(edgesColor, 0));
                            DrawEffects.AddcParticles(drawPos, Vector2.Zero, 1, 1, 1, 50, 500, edgesColor, new Color(edgesColor, 0));

                        }

                        // Pops the circle to 1.5 so that the ease toward 1.2 shows as a
                        // shrink-back.
                        selected = true;
                        size = 1.5f;
                    }
                }
            }
            // While a press is held, the circle sitting in the cell under the pointer reacts; each
            // Update call compares its own cell with the pointer's cell.
            if (inputManager.Selected)
            {
                inputManager.getInputs(out touchX, out touchY);

                int cgridX = (touchX - Xoffset + circleDiam / 2) / circleDiam;
                int cgridY = (touchY - Yoffset + circleDiam / 2) / circleDiam;

                if ((int)(pos.X + circleDiam / 2) / circleDiam == cgridX
                    &&
                    (int)(pos.Y + circleDiam / 2) / circleDiam == cgridY)
                {

                    // Fires once per newly hovered cell, because gridX and gridY are shared; the
                    // source cell and cells VerifySlot rejects are recorded but get no pulse.
                    if (cgridX != gridX || cgridY != gridY)
                    {
                        gridX = cgridX;
                        gridY = cgridY;

                        if (VerifySlot(Map.map[gridY, gridX]))
                        {
                            if (gridX != inputManager.inPosX || gridY != inputManager.inPosY)
                            {
                                size = 1.5f;
                                Vector2 gridpos = new Vector2(gridX * circleDiam + Xoffset, gridY * circleDiam + Yoffset) / DrawEffects.zoomF;

                                DrawEffects.AddcParticles(gridpos, Vector2.Zero, 2, 2, 5, 80, 500, edgesColor, new Color(edgesColor, 0));
                                DrawEffects.AddcParticles(gridpos, Vector2.Zero, 1, 1, 1, 50, 500, edgesColor, new Color(edgesColor, 0));
                            }
                        }
                    }

                }
            }
            // Target scale is 1.2 while selected and 1 otherwise; during a level change, the
            // target set at the press is kept.
            if (selected && !Map.ChangingLevel)
            {
                currentSize = 1.2f;
            }
            else if (!selected && !Map.ChangingLevel)
            {
                currentSize = 1f;
            }
            // Each frame closes 5 percent of the gap to the target, or 2 percent during a level
            // change: going from 1.5 toward 1.2, the first step gives 1.485.
            if (!Map.ChangingLevel)
            {
                size += (currentSize - size) * 0.05f;//EASE
            }
            else
            {
                size += (currentSize - size) * 0.02f;//EASE
                // Opacity loses a fifth of its value each frame, truncated to an int: 255, then
                // 204, then 163.
                alpha = (int)MathHelper.Lerp(alpha, 0, 0.2f);
            }
            // Spring step: the velocity moves 20 percent of the way toward half the remaining
            // distance. From rest with 100 px to go, speed becomes 10 and pos advances 10 px.
            speed.X = MathHelper.Lerp(speed.X, (currPos.X - pos.X) * 0.5f, 0.2f);
            speed.Y = MathHelper.Lerp(speed.Y, (currPos.Y - pos.Y) * 0.5f, 0.2f);

            pos += speed;

            // Each axis snaps once both its speed and its distance are below 0.3 px, so pos ends
            // exactly on currPos; MovingUpdate's rest test needs pos within 1 px of currPos.
            if (Math.Abs(speed.X) < 0.3f)
            {
                if (Math.Abs(currPos.X - pos.X) < 0.3f)
                {
                    speed.X = 0;
                    pos.X = currPos.X;
                }
            }
            if (Math.Abs(speed.Y) < 0.3f)
            {
                if (Math.Abs(currPos.Y - pos.Y) < 0.3f)
                {
                    speed.Y = 0;
                    pos.Y = currPos.Y;
                }
            }

            // Trail particles appear only while the circle moves faster than 10 px per frame on
            // some axis, and at most one every 10 ms of game time.
            particleMovEmission -= _gt.ElapsedGameTime.Milliseconds;
            if (Math.Abs(speed.X) > 10f || Math.Abs(speed.Y) > 10f)
            {




                if (particleMovEmission <= 0)
                {
                    Vector2 dirpos;
                    // Both axes use the same particledir value, because the post-increment returns
                    // the old one; with circleDiam 50 the step is 5 px before zoom, so particles
                    // sit at -5, 0 or +5 on the diagonal.
                    dirpos.X = drawPos.X + (particledir - 1) * (circleDiam / 10 / DrawEffects.zoomF);
                    dirpos.Y = drawPos.Y + (particledir++ - 1) * (circleDiam / 10 / DrawEffects.zoomF);

                    particledir %= 3;

                    particleMovEmission = 10;
                    DrawEffects.AddcParticles(dirpos, Vector2.Zero, 0, 0, 5, 1, 1000, edgesColor, edgesColor);
                }
            }

            // Palette indices for each piece: 1xx pieces share the colours of their base value,
            // while 100 and 20 set only the edge index and leave the others at their earlier
            // values.
            switch (instanceID)
            {
                case 1:
                    curredgesColor = 48;
                    currcenterColor = 49;
                    currshadowColor = 50;
                    currlightColor = 47;
                    break;
                case 2:
                case 102:
                    curredgesColor = 45;
                    currcenterColor = 44;
                    currshadowColor = 43;
                    currlightColor = 46;
                    break;
                case 4:
                case 104:
                    curredgesColor = 36;
                    currcenterColor = 37;
                    currshadowColor = 38;
                    currlightColor = 35;
                    break;
                case 8:
                case 108:
                    curredgesColor = 59;
                    currcenterColor = 60;
                    currshadowColor = 61;
                    currlightColor = 58;
                    break;
                case 16:
                case 116:
                    curredgesColor = 10;
                    currcenterColor = 11;
                    currshadowColor = 12;
                    currlightColor = 9;
                    break;
                case 100:
                    curredgesColor = 56;
                    break;
                case 20:
                    curredgesColor = 34;
                    break;
            }

            // Colours move 10 percent toward the palette target each frame, so a bounce's red
            // flash and the palete[0] colours set at load both fade into the piece's own colours.
            edgesColor = Color.Lerp(edgesColor, PalleteManager.palete[curredgesColor], 0.1f);
            centerColor = Color.Lerp(centerColor, PalleteManager.palete[currcenterColor], 0.1f);
            shadowColor = Color.Lerp(shadowColor, PalleteManager.palete[currshadowColor], 0.1f);
            lightColor = Color.Lerp(lightColor, PalleteManager.palete[currlightColor], 0.1f);

            // Every circle's Update clears the shared selection on release, so a new press can
            // pick a circle in the next frame.
            if (inputManager.getInputStateIsReleased())
            {
                inputManager.Selected = false;
            }

            if (inputManager.getInputStateIsReleased() && selected && inputOn)
            {
                bool bounce = false;

                inputManager.getInputs(out touchX, out touchY);

                int posX2, posY2;

                // Release cell taken from the touch. On each axis where it lies within one cell of
                // the last hovered cell, the target snaps to the hovered cell: with gridX 3, a
                // release in column 4 targets 3, and one in column 5 targets 5.
                posX2 = (touchX - Xoffset + circleDiam / 2) / circleDiam;
                posY2 = (touchY - Yoffset + circleDiam / 2) / circleDiam;

                int difX, difY;
                difX = Math.Abs(gridX - posX2);
                difY = Math.Abs(gridY - posY2);

                outPosX = inputManager.outPosX = difX < 2 ? gridX : posX2;
                outPosY = inputManager.outPosY = difY < 2 ? gridY : posY2;



                // Off-grid releases fall back to the source cell.
                if (outPosX >= 7 || outPosY >= 7 || outPosX < 0 || outPosY < 0)
                {
                    outPosX = inPosX;
                    outPosY = inPosY;
                }
                else if (outPosX == inPosX && outPosY == inPosY)
                {
                    ret = true;
                }//Começo do else if
                else if (Map.map[outPosY, outPosX] == Map.map[inPosY, inPosX] || ((Map.map[outPosY, outPosX] == 100 && Map.map[inPosY, inPosX] != 16) || Map.map[outPosY, outPosX] == 20))
                {
                    bool collision = false;
                    // Diagonal moves are refused. Straight moves scan the cells strictly between
                    // source and target, and each must be empty or hold this circle's value plus
                    // 100: a 4 moving from column 1 to column 4 needs columns 2 and 3 to be 0 or
                    // 104.
                    if (inPosX != outPosX && inPosY != outPosY)
                        collision = true;

                    else if (inPosX != outPosX)
                    {
                        int x = inPosX, x2 = outPosX;
                        int dirx = Math.Sign(outPosX - inPosX);
                        for (int i = 1; i < Math.Abs(x - x2); i++)
                        {
                            if (Map.map[inPosY, x + i * dirx] != 0 && Map.map[inPosY, x + i * dirx] != Map.map[inPosY, x] + 100)
                            {
                                collision = true;
                                break;
                            }
                        }
                    }
                    else
                    {
                        int y = inPosY, y2 = outPosY;
                        int diry = Math.Sign(outPosY - inPosY);
                        for (int i = 1; i < Math.Abs(y - y2); i++)
                        {
                            if (Map.map[y + i * diry, inPosX] != 0 && Map.map[y + i * diry, inPosX] != Map.map[y, inPosX] + 100)
                            {
                                collision = true;
                                break;
                            }
                        }
                    }
                    // A splitter on the grid's edge, with the move along that edge, has no cell
                    // beyond it for one of the halves.
                    if (Map.map[outPosY, outPosX] == 100 && (inPosX == outPosX ? outPosX : outPosY) % 6 == 0)
                        collision = true;
                    // A refused move keeps the circle in its source cell and marks it as a bounce.
                    if (collision)
                    {
                        outPosX = inPosX;
                        outPosY = inPosY;
                        bounce = true;
                    }


                }
                else
                {
                    // Any other target is not a move. Dropping onto another piece, including a 100
                    // under a 16, bounces; dropping onto an empty or pass-through cell returns
                    // without a bounce.
                    bounce = Map.map[outPosY, outPosX] == 100
                        || Map.map[outPosY, outPosX] == 20
               || Map.map[outPosY, outPosX] == 1
               || Map.map[outPosY, outPosX] == 2
               || Map.map[outPosY, outPosX] == 4
               || Map.map[outPosY, outPosX] == 8
               || Map.map[outPosY, outPosX] == 16;
                    outPosX = inPosX;
                    outPosY = inPosY;
                }//fim da merda do else if



                // The grid is updated here, before the circle animates; MovingUpdate later makes
                // the Circle array match it.
                if (outPosX != inPosX || outPosY != inPosY)
                {
                    moving = true;
                    inPosX = inputManager.inPosX;
                    inPosY = inputManager.inPosY;
                    outPosX = inputManager.outPosX;
                    outPosY = inputManager.outPosY;

                    // Two equal circles merge into one of half the value: moving an 8 onto an 8
                    // leaves a 4 in the target cell.
                    switch (Map.map[outPosY, outPosX])
                    {
                        case 2:

                        case 4:

                        case 8:

                        case 16:
                            Map.map[outPosY, outPosX] >>= 1;
                            break;
                        case 100:
                            Map.map[outPosY, outPosX] = 0;

                            // The two doubled halves go to the cells on either side of the
                            // splitter, across the move direction; a move that would put one
                            // outside the map was refused above.
                            int direx = outPosX == inPosX ? 1 : 0;
                            int direy = outPosY == inPosY ? 1 : 0;

                            // A 4 moving right onto a splitter in row 2, column 3 writes 8 into
                            // rows 1 and 3 of column 3.
                            Map.map[outPosY + direy, outPosX + direx] = (byte)(Map.map[inPosY, inPosX] << 1);
                            Map.map[outPosY - direy, outPosX - direx] = (byte)(Map.map[inPosY, inPosX] << 1);

                            break;
                        case 20:
                            // The 20 cell takes the circle's value, so the circle carries on as
                            // the same piece in that cell.
                            Map.map[outPosY, outPosX] = Map.map[inPosY, inPosX];
                            break;
                    }

                    Map.map[inPosY, inPosX] = 0;
                }

                // A bounce flashes the circle red and shrinks it to 0.7; colour and size ease back
                // over the next frames.
                if (bounce)
                {
                    centerColor = edgesColor = shadowColor = lightColor = Color.Red;
                    size = 0.7f;
                }
                // Except for a drop on the source cell, pos first snaps to the old target so the
                // spring starts settled, and currPos is then set to the destination, which is the
                // source again when the move was refused.
                if (!ret)
                {
                    pos.X = currPos.X;
                    pos.Y = currPos.Y;
                    speed.X = speed.Y = 0;
                    currPos.X = outPosX * circleDiam;
                    currPos.Y = outPosY * circleDiam;
                    circleInX = inPosX;
                    circleInY = inPosY;
                    circleOutX = outPosX;
                    circleOutY = outPosY;
                }


                selected = false;

            }
        }

        //!Verificar colisões
        public static void MovingUpdate(ref Circle[] circles, int i)
        {

            // For circle i, each frame it is moving: other circles count only when at rest, within
            // 1 px of their target, and a centre distance below circleDiam is a hit whose handling
            // depends on the struck piece j.
            if (circles[i].moving)
            {

                int inPosX = circles[i].circleInX;
                int inPosY = circles[i].circleInY;
                int outPosX = circles[i].circleOutX;
                int outPosY = circles[i].circleOutY;

                // Scans only the first circleIndex entries, which hold the live circles; removals
                // lower this bound while the loop runs.
                for (int j = 0; j < circleIndex; j++)
                {

                    if (i != j && Math.Abs(circles[j].pos.X - circles[j].currPos.X) <= 1 && Math.Abs(circles[j].pos.Y - circles[j].currPos.Y) <= 1)
                    {

                        float dy, dx, dist;
                        dy = circles[i].pos.Y - circles[j].pos.Y;

                        dx = circles[i].pos.X - circles[j].pos.X;

                        dist = (float)Math.Sqrt(dy * dy + dx * dx);


                        if (dist < circleDiam)
                        {
                            // The particle push points from i toward j and has length dist / 20,
                            // which is about 2.5 at first contact, when dist is just under 50.
                            Vector2 speedDir = new Vector2((int)-dx, (int)-dy);
                            Vector2 vector = new Vector2();
                            speedDir.Normalize();

                            speedDir *= dist / 20;



                            DrawEffects.AddcParticles((circles[i].currPos + new Vector2(Xoffset, Yoffset)) / DrawEffects.zoomF, Vector2.Zero, 1, 1, 1, 500, 1000, circles[j].edgesColor, circles[j].edgesColor);

                            for (int d = 0; d < 30; d++)
                            {
                                vector.X = rand.Next(-1000, 1000) / 1000f;
                                vector.Y = rand.Next(-1000, 1000) / 1000f;

                                // Each particle has a 1 in 100 chance of flipping the shared
                                // direction, and a flip carries over to all later particles.
                                speedDir *= rand.Next(0, 100) > 98 ? -1 : 1;

                                DrawEffects.AddcParticles((circles[i].currPos + new Vector2(Xoffset + rand.Next(-circleDiam / 2, circleDiam / 2), Yoffset + rand.Next(-circleDiam / 2, circleDiam / 2))) / DrawEffects.zoomF,
                                    speedDir + vector, 0, 0, rand.Next(3, 8), 1, 5000, circles[j].edgesColor, circles[j].edgesColor);

                            }


                            switch (circles[j].instanceID)
                            {
                                // Merge: i stops and takes half of j's value, and j is removed by
                                // moving the last live circle into its slot and lowering
                                // circleIndex.
                                case 2:
                                case 4:
                                case 8:
                                case 16:
                                    circles[i].moving = false;
                                    circles[i].instanceID = circles[j].instanceID >> 1;

                                    circles[j] = circles[--circleIndex];

                                    // Shake and sound use the new value: merging into a 1 gives
                                    // shake 0.5 and sound 5, and merging into a 4 gives 0.3 and
                                    // sound 7.
                                    CameraManager.trauma = (float)(0.4f / Math.Sqrt(circles[i].instanceID)) + 0.1f;

                                    int c = 0;

                                    for (int itr = circles[i].instanceID; itr % 2 == 0; itr >>= 1)
                                    {
                                        c++;
                                    }
                                    SongsManager.PlayInstancedEffect(c + 5, false);
                                    break;
                                // Split: the splitter's entry becomes the second half. Both take
                                // double i's value and are sent to the two cells beside the
                                // splitter, across the move, matching the map cells Update wrote.
                                case 100:
                                    circles[i].moving = false;

                                    circles[j].instanceID = circles[i].instanceID = circles[i].instanceID << 1;

                                    int direx = outPosX == inPosX ? 1 : 0;
                                    int direy = outPosY == inPosY ? 1 : 0;

                                    circles[i].currPos = new Vector2((outPosX + direx) * circleDiam, (outPosY + direy) * circleDiam);
                                    circles[j].currPos = new Vector2((outPosX - direx) * circleDiam, (outPosY - direy) * circleDiam);

                                    CameraManager.trauma = 0.6f;

                                    SongsManager.PlayInstancedEffect(10, false);
                                    break;
                                // Pass-through pieces only pop and shake, and i keeps moving.
                                case 102:
                                case 104:
                                case 108:
                                case 116:
                                    circles[j].size = 1.5f;
                                    CameraManager.trauma = 0.4f;
                                    break;
                                // A 20 is absorbed: i stops with its value unchanged, and the 20's
                                // entry is removed the same way as in a merge.
                                case 20:
                                    circles[i].moving = false;
                                    circles[j] = circles[--circleIndex];

                                    CameraManager.trauma = (float)(0.4f / Math.Sqrt(circles[i].instanceID)) + 0.1f;

                                    int d2 = 0;

                                    for (int itr = circles[i].instanceID; itr % 2 == 0; itr >>= 1)
                                    {
                                        d2++;
                                    }

                                    SongsManager.PlayInstancedEffect(d2 + 5, false);
                                    break;

                            }
                        }
                    }
                }

            }
        }



        /// <summary>
        /// Moves to the next map unless this is the last one or Map.reload asks to replay the
        /// current one, then copies that template into Map.map. Array.Copy treats both 2D arrays as
        /// flat row-major sequences. Circles start at size 0 so they grow in.
        /// </summary>
        internal static void LoadMap(ref Circle[] circles)
        {
            if (Map.IndexMap < Map.mapList.Length - 1 && !Map.reload)
                Map.IndexMap++;

            Array.Copy(Map.mapList[Map.IndexMap], 0, Map.map, 0, Map.map.Length);

            Map.reload = false;
            Map.NextLevel = false;
            Map.ChangingLevel = false;

            LoadCircles(ref circles, 0);

        }
        /// <summary>
        /// Rebuilds the Circle array from Map.map. Every entry is reset to default, then each piece
        /// cell, visited column by column, fills the next slot, so the array must be at least as
        /// long as the number of piece cells (at most 49).
        /// </summary>
        public static void LoadCircles(ref Circle[] circles, float size)
        {
            circleIndex = 0;

            for (int i = 0; i < circles.Length; i++)
            {
                circles[i] = new Circle();
            }

            for (int x = 0; x < 7; x++)
            {

                for (int y = 0; y < 7; y++)
                {
                    switch (Map.map[y, x])
                    {
                        case 1:
                        case 2:
                        case 4:
                        case 8:
                        case 16:
                        case 20:
                        case 100:
                        case 102:
                        case 104:
                        case 108:
                        case 116:

                            circles[circleIndex].instanceID = Map.map[y, x];


                            //Teste de particulas
                            circles[circleIndex].particledir = 0;
                            circles[circleIndex].particleMovEmission = 0;

                            // The piece's centre sits at x * circleDiam, y * circleDiam, and it
                            // starts at rest with pos equal to its target.
                            circles[circleIndex].pos = circles[circleIndex].currPos = new Vector2(x * circleDiam, y * circleDiam);
                            circles[circleIndex].speed = new Vector2(0);
                            circles[circleIndex].currentSize = 1;
                            // Target scale is 1 and the starting scale comes from the argument;
                            // LoadMap passes 0 so the pieces grow in.
                            circles[circleIndex].size = size;
                            circles[circleIndex].alpha = 255;

                            // The curr* indices are still 0 after the reset, so all four colours
                            // start as palete[0]; the first Update sets the real indices and fades
                            // toward them.
                            circles[circleIndex].edgesColor = PalleteManager.palete[circles[circleIndex].curredgesColor];
                            circles[circleIndex].centerColor = PalleteManager.palete[circles[circleIndex].currcenterColor];
                            circles[circleIndex].shadowColor = PalleteManager.palete[circles[circleIndex].currshadowColor];
                            circles[circleIndex].lightColor = PalleteManager.palete[circles[circleIndex].currlightColor];

                            circleIndex++;
                            break;

                    }
                }
            }
        }

        /// <summary>
        /// Draws into a SpriteBatch that has already been begun. size is changed only temporarily
        /// and restored at the end, so Update's easing is unaffected.
        /// </summary>
        public void Draw(SpriteBatch batch)
        {
            float startsize = size;

            // Values just under 1 snap to 1, and negative values clamp to 0.
            size = (size > 0.999f && size < 1) ? 1 : size;
            size = (size < 0) ? 0 : size;

            size *= 1 - circleMargin / circleDiam;
            // Side of the square in pixels; the square is centred on pos plus the grid offset.
            int difsize = (int)(circleDiam * size);

            Vector2 drawpos = new Vector2
            {
                X = Xoffset + (int)(pos.X - difsize / 2),
                Y = Yoffset + (int)(pos.Y - difsize / 2),
            };

            // The shadow copy is shifted down and right by an eighth of the side.
            Rectangle rct = new Rectangle((int)drawpos.X, (int)drawpos.Y, difsize, difsize), rct2 = rct;
            rct2.X += difsize / 8;
            rct2.Y += difsize / 8;

            // The sprite sheet uses 27-pixel tiles: row 0 for circles and row 1 for pass-through
            // pieces. A half-opacity black shadow goes down first, then each layer is drawn in its
            // own colour.
            switch (instanceID)
            {
                case 1:
                case 2:
                case 4:
                case 8:
                case 16:
                    batch.Draw(DrawEffects.tex, rct2, new Rectangle(0, 0, 27, 27), new Color(Color.Black, alpha / 2));
                    batch.Draw(DrawEffects.tex, rct, new Rectangle(0, 0, 27, 27), new Color(Color.White, alpha));
                    batch.Draw(DrawEffects.tex, rct, new Rectangle(27, 0, 27, 27), new Color(edgesColor, alpha));
                    batch.Draw(DrawEffects.tex, rct, new Rectangle(54, 0, 27, 27), new Color(centerColor, alpha));
                    batch.Draw(DrawEffects.tex, rct, new Rectangle(81, 0, 27, 27), new Color(shadowColor, alpha));
                    batch.Draw(DrawEffects.tex, rct, new Rectangle(108, 0, 27, 27), new Color(lightColor, alpha));
                    break;
                case 102:
                case 104:
                case 108:
                case 116:
                    batch.Draw(DrawEffects.tex, rct2, new Rectangle(0, 27, 27, 27), new Color(Color.Black, alpha / 2));
                    batch.Draw(DrawEffects.tex, rct, new Rectangle(0, 27, 27, 27), new Color(Color.White, alpha));
                    batch.Draw(DrawEffects.tex, rct, new Rectangle(27, 27, 27, 27), new Color(edgesColor, alpha));
                    batch.Draw(DrawEffects.tex, rct, new Rectangle(54, 27, 27, 27), new Color(centerColor, alpha));
                    batch.Draw(DrawEffects.tex, rct, new Rectangle(81, 27, 27, 27), new Color(shadowColor, alpha));
                    batch.Draw(DrawEffects.tex, rct, new Rectangle(108, 0, 27, 27), new Color(lightColor, alpha));
                    break;
                // A 100 draws a single white tile, and a 20 draws only the edge tile tinted by
                // edgesColor.
                case 100:
                    batch.Draw(DrawEffects.tex, rct2, new Rectangle(135, 27, 27, 27), new Color(Color.Black, alpha / 2));
                    batch.Draw(DrawEffects.tex, rct, new Rectangle(135, 27, 27, 27), new Color(Color.White, alpha));
                    break;
                case 20:
                    batch.Draw(DrawEffects.tex, rct2, new Rectangle(27, 0, 27, 27), new Color(Color.Black, alpha / 2));
                    batch.Draw(DrawEffects.tex, rct, new Rectangle(27, 0, 27, 27), new Color(edgesColor, alpha));
                    break;

            }
            size = startsize;
        }


        /// <summary>
        /// Shared random source for particle scatter.
        /// </summary>
        public static Random rand = new Random();
        /// <summary>
        /// Screen pixel offset added to every pos; touch coordinates subtract it to find cells.
        /// </summary>
        public static int Xoffset = 0;
        public static int Yoffset = 0;
        /// <summary>
        /// Cell size in pixels; every conversion between pixels and cells multiplies or divides by
        /// it.
        /// </summary>
        public static int circleDiam = 50;
        /// <summary>
        /// Number of live circles at the front of the array.
        /// </summary>
        public static int circleIndex = 0;
        public static int circleMargin = 20;
        public static byte circleOpacity = 255;
    }
}
