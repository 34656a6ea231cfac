using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.IsolatedStorage;
using System.Reflection;
using System.Runtime.InteropServices;
using Circle_puzzle;
using Circle_puzzle.Objetos;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Drives Game1 as Program joins it, one frame at a time: the pointer is warped through
/// MonoGame and the button pressed on the X display through xdotool. RunOneFrame does not pump
/// SDL's events, which SDL needs to see the pointer and its button, so every frame pumps them.
/// </summary>
sealed class Play : IDisposable
{
    [DllImport("libSDL2-2.0.so.0")]
    static extern void SDL_PumpEvents();

    public readonly Game1 Game;

    Play(Game1 game)
    {
        Game = game;
    }

    /// <summary>
    /// Starts the game with the statics as a fresh process has them, then waits out the splash;
    /// with start, it also clicks Start and waits for the title to fade.
    /// </summary>
    public static Play Open(bool keepSave = false, bool start = true)
    {
        if (!keepSave)
            IsolatedStorageFile.GetUserStoreForApplication().DeleteFile(GameDataManager.SAVEFILENAME);
        Map.IndexMap = -1;
        Map.currentLevelUnlocked = 0;
        Map.NextLevel = Map.reload = Map.ChangingLevel = false;
        Circle.finalize = Circle.locked = Circle.inputOn = false;
        Circle.nextLevelCount = 0;
        SongsManager.MusicIsActive = SongsManager.SfxIsActive = true;
        SongsManager.Volume = 1;
        inputManager.Selected = false;

        Play play = new Play(Program.CreateGame());
        play.Frames(1);
        if (start)
        {
            play.Wait(4300);
            play.Click(400, 320);
            play.Wait(1800);
        }
        return play;
    }

    public void Frames(int count)
    {
        for (int i = 0; i < count; i++)
        {
            SDL_PumpEvents();
            Game.RunOneFrame();
        }
    }

    /// <summary>Runs frames for that many milliseconds; the fixed-step game clock keeps pace.</summary>
    public void Wait(int milliseconds)
    {
        Stopwatch time = Stopwatch.StartNew();
        while (time.ElapsedMilliseconds < milliseconds)
            Frames(1);
    }

    public bool WaitFor(Func<bool> condition, int milliseconds = 3000)
    {
        Stopwatch time = Stopwatch.StartNew();
        while (!condition())
        {
            if (time.ElapsedMilliseconds > milliseconds)
                return false;
            Frames(1);
        }
        return true;
    }

    /// <summary>
    /// Runs check after each of the game's updates from now on. A slow frame runs several
    /// fixed-step updates to keep pace, so a passing state can come and go within it.
    /// </summary>
    public void EachUpdate(Action check) => Game.Components.Add(new Watch(Game, check));

    sealed class Watch : GameComponent
    {
        readonly Action check;

        public Watch(Game game, Action check) : base(game)
        {
            this.check = check;
        }

        public override void Update(GameTime gameTime) => check();
    }

    static void X(string arguments)
    {
        Process.Start("xdotool", arguments).WaitForExit();
    }

    /// <summary>
    /// Moves the pointer to a point of the window's client area. SDL caches the pointer and
    /// refreshes it from X's raw events, which stop while a button holds the pointer grabbed;
    /// a warp refreshes it at once.
    /// </summary>
    public void Point(int x, int y)
    {
        Mouse.SetPosition(x, y);
        Frames(2);
    }

    /// <summary>
    /// Resizes the game's window on the display, as a user dragging its border does, and runs
    /// frames with MonoGame's own event loop, which RunOneFrame skips, until it takes the size.
    /// </summary>
    public bool Resize(int width, int height)
    {
        X($"search --all --pid {Environment.ProcessId} --name . windowsize %@ {width} {height}");
        object platform = typeof(Game).GetField("Platform", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Game);
        MethodInfo events = platform.GetType().GetMethod("SdlRunLoop", BindingFlags.NonPublic | BindingFlags.Instance);
        return WaitFor(() =>
        {
            events.Invoke(platform, null);
            return Game.GraphicsDevice.PresentationParameters.BackBufferHeight == height;
        });
    }

    public void Down()
    {
        X("mousedown 1");
        Frames(2);
    }

    public void Up()
    {
        X("mouseup 1");
        Frames(2);
    }

    public void Click(int x, int y)
    {
        Point(x, y);
        Down();
        Up();
    }

    /// <summary>Clicks a menu button where it stands now.</summary>
    public void Click(MenuManager.button button)
    {
        Click((int)button.pos.X, (int)button.pos.Y);
        Wait(300);
    }

    public static int CellX(int column) => Circle.Xoffset + column * Circle.circleDiam;

    public static int CellY(int row) => Circle.Yoffset + row * Circle.circleDiam;

    public void Tap(int row, int column) => Click(CellX(column), CellY(row));

    /// <summary>Drags a circle from one cell to a point and lets the move play out.</summary>
    public void DragTo(int row, int column, int x, int y)
    {
        Point(CellX(column), CellY(row));
        Down();
        Point(x, y);
        Up();
        Wait(700);
    }

    public void Drag(int row, int column, int row2, int column2) => DragTo(row, column, CellX(column2), CellY(row2));

    /// <summary>
    /// Puts a board in place of level index (cells as row, column, value) and loads it as the
    /// menu's restart does; the level's own data comes back on Dispose.
    /// </summary>
    public void Board(int index, params (int row, int column, byte value)[] cells)
    {
        if (!saved.ContainsKey(index))
            saved[index] = Map.mapList[index];
        byte[,] board = new byte[7, 7];
        foreach ((int row, int column, byte value) in cells)
            board[row, column] = value;
        Map.mapList[index] = board;
        Map.IndexMap = index;
        Map.reload = true;
        Wait(500);
    }

    readonly Dictionary<int, byte[,]> saved = new Dictionary<int, byte[,]>();

    public void Dispose()
    {
        foreach (KeyValuePair<int, byte[,]> level in saved)
            Map.mapList[level.Key] = level.Value;
        X("mouseup 1");
        Game.Dispose();

        // MonoGame shuts OpenAL down with the game but keeps its sound system marked as running,
        // so the next game in this process would load its sounds without a context.
        typeof(SoundEffect).GetField("_systemState", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, 0);
    }
}
