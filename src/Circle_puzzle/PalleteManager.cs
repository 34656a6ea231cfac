/*
 * Copies as many pixels of the palette texture as it is wide into a shared colour array, which
 * draw code indexes by slot.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Circle_puzzle
{
    struct PalleteManager 
    {
        public static Color[] palete;

        public static void setPallete(Texture2D pal)
        {
            palete = new Color[pal.Width];
            pal.GetData(palete);
        }

    }
}
