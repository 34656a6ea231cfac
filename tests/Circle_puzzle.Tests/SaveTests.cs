/*
 * Checks that level progress and both sound settings are kept across games sharing one save file.
 * The first game clears level 0, turns music off and saves; later games open with keepSave and
 * without pressing Start, so what they read comes from the save alone.
 */
using Circle_puzzle;
using Xunit;

public class SaveTests
{
    [Fact]
    public void ProgressAndSoundSettingsSurviveARestart()
    {
        using (Play play = Play.Open())
        {
            play.Drag(3, 2, 3, 4);
            play.Tap(3, 4);
            Assert.True(play.WaitFor(() => Map.IndexMap == 1));

            SongsManager.MusicIsActive = false;
            // As the game does on exit.
            play.Game.Save();
        }

        // A fresh start has both settings on, so each is turned off once.
        using (Play play = Play.Open(keepSave: true, start: false))
        {
            // Clearing level 0 moved play to level 1 and unlocked it.
            Assert.Equal(1, Map.IndexMap);
            Assert.Equal(1, Map.currentLevelUnlocked);
            Assert.False(SongsManager.MusicIsActive);
            Assert.True(SongsManager.SfxIsActive);

            SongsManager.MusicIsActive = true;
            SongsManager.SfxIsActive = false;
            play.Game.Save();
        }

        using (Play play = Play.Open(keepSave: true, start: false))
        {
            Assert.True(SongsManager.MusicIsActive);
            Assert.False(SongsManager.SfxIsActive);
        }
    }
}
