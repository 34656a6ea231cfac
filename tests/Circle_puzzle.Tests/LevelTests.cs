using System;
using Circle_puzzle;
using Circle_puzzle.Objetos;
using Xunit;

public class LevelTests
{
    [Fact]
    public void TappingTheOneUnlocksAndOpensTheNextLevel()
    {
        using Play play = Play.Open();
        play.Drag(3, 2, 3, 4);
        play.Tap(3, 4);

        Assert.Equal(1, Map.currentLevelUnlocked);
        Assert.True(play.WaitFor(() => Map.IndexMap == 1));
        Assert.Equal(Map.mapList[1], Map.map);

        // Clearing a level below the highest one reached unlocks nothing more.
        Map.IndexMap = 0;
        Map.reload = true;
        play.Wait(500);
        play.Drag(3, 2, 3, 4);
        play.Tap(3, 4);
        Assert.True(play.WaitFor(() => Map.IndexMap == 1));
        Assert.Equal(1, Map.currentLevelUnlocked);
    }

    [Fact]
    public void OnTheLastLevelTheFifthTapSetsTheFinale()
    {
        using Play play = Play.Open();
        play.Board(79, (3, 3, 1));

        // Each tap shakes the camera harder than the one before. The shake decays with every
        // update, so its peak is taken after each one.
        float shake = 0;
        play.EachUpdate(() => shake = Math.Max(shake, CameraManager.trauma));
        for (int tap = 1; tap < 5; tap++)
        {
            float before = shake;
            shake = 0;
            play.Tap(3, 3);
            Assert.True(shake > before);
            Assert.False(Circle.finalize);
            Assert.Equal(1, Map.map[3, 3]);
        }
        play.Tap(3, 3);
        Assert.True(Circle.finalize);
        Assert.Equal(0, Map.map[3, 3]);

        play.Wait(1500);
        Assert.Equal(79, Map.IndexMap);
        // While a level changes, the level list scrolls to its row.
        Assert.Equal(-(int)((79 - 5) / 5 * 42 * DrawEffects.zoomF), MenuManager.MenuYoffset);

        play.Click(MenuManager.menu);
        play.Wait(1200);
        play.Click(MenuManager.restart);
        Assert.False(Circle.finalize);
        Assert.True(play.WaitFor(() => Map.map[3, 3] == 1));
    }
}
