using System;
using Microsoft.Xna.Framework;

namespace Circle_puzzle
{
    static class Program
    {
        /// <summary>
        /// The desktop start: the mouse path is switched on before Game1 reads it. Game1 keeps
        /// asking for multisampling, and the sample count is chosen here, where MonoGame lets the
        /// device settings be changed, since the 32 samples it asks for by default fail on many
        /// displays.
        /// </summary>
        internal static Game1 CreateGame()
        {
            inputManager.isMouse = true;

            Game1 game = new Game1();
            GraphicsDeviceManager graphics = (GraphicsDeviceManager)game.Services.GetService(typeof(IGraphicsDeviceManager));
            graphics.PreparingDeviceSettings += (sender, e) => e.GraphicsDeviceInformation.PresentationParameters.MultiSampleCount = 4;

            return game;
        }

        [STAThread]
        static void Main()
        {
            using (Game1 game = CreateGame())
                game.Run();
        }
    }
}
