/*
 * Reads pointer input from either the mouse or the first touch point, chosen by isMouse.
 * UpdateInputs caches the position in MX and MY, and getInputs only copies that cache out, so
 * UpdateInputs must run first to get a current position. The pressed and released queries read the
 * device directly on each call and do not use the cache.
 */
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;

namespace Circle_puzzle { 
    struct inputManager
    {
        public static bool isMouse;

        public static bool Selected { get; internal set; }

        public static int inPosX, inPosY, outPosX, outPosY;

        public static int MX;
        public static int MY;

        public static void getInputs(out int mX, out int mY)
        {
            mX = MX;
            mY = MY;
        }

        public static void UpdateInputs()
        {
            if (isMouse)
            {
                MX = Mouse.GetState().X;
                MY = Mouse.GetState().Y;
            }
            else
            {
                // Only the first touch is read, and the loop stops after it; with no touch, MX and
                // MY keep their previous values.
                foreach (TouchLocation touch in TouchPanel.GetState())
                {
                    MX = (int)touch.Position.X;
                    MY = (int)touch.Position.Y;
                    break;
                }

            }
        }

        public static bool getInputStateIsPressed()
        {
            if (isMouse)
            {
                // For the mouse, this is true on every frame the left button is held down.
                if (Mouse.GetState().LeftButton == ButtonState.Pressed)
                    return true; 
            }

            else
            {
                // Only the first touch is checked. In XNA, Pressed marks only the first frame of a
                // touch, and later frames report Moved, so a held finger returns false.
                foreach (TouchLocation touch in TouchPanel.GetState())
                {
                    if (touch.State != TouchLocationState.Pressed)
                        break;
                    else
                        return true;

                }
            } 
           

            return false; 
        } 

        internal static bool getInputStateIsReleased()
        {
            if (isMouse)
            {
                // For the mouse, this is true whenever the button is up, not only on the frame it
                // is let go.
                if (Mouse.GetState().LeftButton == ButtonState.Released)
                    return true;
            }
            else
            {
                // Returns true only if every touch is Released, and also when there are no touches
                // at all.
                foreach (TouchLocation touch in TouchPanel.GetState())
                {
                    if (touch.State != TouchLocationState.Released)
                        return false;
                }

                return true;
            }

            return false;
        } 
    }
}
