/*
 * Checks the menu and the level list by clicking their buttons through Play, each test on a fresh
 * game at level 0. OpenMenu clicks the menu button and then runs 1200 ms of frames, and
 * OpenLevelSelection goes on from there into the list, so a later button click lands where that
 * button then stands.
 */
using Circle_puzzle;
using Microsoft.Xna.Framework;
using Xunit;

public class MenuTests
{
    static void OpenMenu(Play play)
    {
        play.Click(MenuManager.menu);
        Assert.True(MenuManager.menu.visible);
        play.Wait(1200);
    }

    static void OpenLevelSelection(Play play)
    {
        OpenMenu(play);
        play.Click(MenuManager.selectLvl);
        Assert.True(MenuManager.inLevelSelection);
        play.Wait(1500);
    }

    [Fact]
    public void MenuOpensAndAClickBesideItClosesIt()
    {
        using Play play = Play.Open();
        OpenMenu(play);

        // The point (100, 400) lies outside the opened menu, so this click reaches the board side
        // and shuts the menu.
        play.Click(100, 400);
        Assert.False(MenuManager.menu.visible);
    }

    [Fact]
    public void MusicAndSoundButtonsSwitchTheirSettings()
    {
        using Play play = Play.Open();
        // Effect 12 is audible at the start; within 500 ms of switching music off its volume
        // reaches 0.
        Assert.True(SongsManager.getIeffectVolume(12) > 0);
        OpenMenu(play);

        play.Click(MenuManager.music);
        Assert.False(SongsManager.MusicIsActive);
        play.Wait(500);
        Assert.Equal(0, SongsManager.getIeffectVolume(12));

        play.Click(MenuManager.sound);
        Assert.False(SongsManager.SfxIsActive);

        // With sound off a circle's pick-up sound plays silent.
        play.Click(100, 400);
        // The earlier click closed the menu, so this press reaches level 0's circle at row 3,
        // column 2 and picks it up.
        play.Point(Play.CellX(2), Play.CellY(3));
        play.Down();
        Assert.True(inputManager.Selected);
        Assert.Equal(0, SongsManager.getIeffectVolume(1));
        play.Up();

        OpenMenu(play);
        // Each button flips its setting, so one more click on each turns both back on.
        play.Click(MenuManager.music);
        play.Click(MenuManager.sound);
        Assert.True(SongsManager.MusicIsActive);
        Assert.True(SongsManager.SfxIsActive);
    }

    [Fact]
    public void RestartReloadsTheLevel()
    {
        using Play play = Play.Open();
        // Merging level 0's two 2s leaves a 1 at row 3, column 4; restart must bring the 2 back.
        play.Drag(3, 2, 3, 4);
        Assert.Equal(1, Map.map[3, 4]);

        OpenMenu(play);
        play.Click(MenuManager.restart);
        // The reload runs over frames, so the test waits for the 2 before comparing the whole
        // board with the level's data.
        Assert.True(play.WaitFor(() => Map.map[3, 4] == 2));
        Assert.Equal(Map.mapList[0], Map.map);
        Assert.False(MenuManager.menu.visible);
    }

    [Fact]
    public void LevelSelectionOpensAnUnlockedLevelAndIgnoresALockedOne()
    {
        using Play play = Play.Open();
        // With levels up to 2 unlocked, level 3 stays locked and its button is ignored.
        Map.currentLevelUnlocked = 2;
        OpenLevelSelection(play);

        play.Click(MenuManager.leveis[3]);
        Assert.True(MenuManager.inLevelSelection);
        Assert.Equal(0, Map.IndexMap);

        play.Click(MenuManager.leveis[2]);
        Assert.False(MenuManager.inLevelSelection);
        // Waiting for the reload flag to clear makes sure the board has finished loading before it
        // is compared.
        Assert.True(play.WaitFor(() => Map.IndexMap == 2 && !Map.reload));
        Assert.Equal(Map.mapList[2], Map.map);
    }

    [Fact]
    public void SlidingScrollsTheLevelListWithinItsEndsAndPicksNoLevel()
    {
        using Play play = Play.Open();
        // Level 12 is unlocked, so only the slide keeps the release over its button from opening
        // it.
        Map.currentLevelUnlocked = 12;
        OpenLevelSelection(play);

        Vector2 level = MenuManager.leveis[12].pos;
        play.Point((int)level.X, (int)level.Y);
        play.Down();
        // A slide of 20 pixels scrolls the list by less, so it ends over the level it began on.
        play.Point((int)level.X, (int)level.Y - 20);
        play.Wait(500);
        play.Up();
        Assert.True(MenuManager.MenuYoffset < 0);
        Assert.True(MenuManager.inLevelSelection);
        Assert.Equal(0, Map.IndexMap);

        // An offset set past either end is pulled back within one frame: the far end is -630
        // scaled by DrawEffects.zoomF, the near end 0.
        MenuManager.MenuYoffset = -5000;
        play.Frames(1);
        Assert.Equal(-(int)(630 * DrawEffects.zoomF), MenuManager.MenuYoffset);
        MenuManager.MenuYoffset = 500;
        play.Frames(1);
        Assert.True(MenuManager.MenuYoffset <= 0);
    }
}
