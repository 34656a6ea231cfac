using Circle_puzzle;
using Microsoft.Xna.Framework;
using Xunit;

public class PauseTests
{
    [Fact]
    public void WhilePausedUpdateAndDrawChangeNothing()
    {
        using Play play = Play.Open();
        // The level list is drawn in level selection, and Draw colours each button as it goes.
        MenuManager.inLevelSelection = true;
        play.Game.Pause();
        MenuManager.leveis[5].edgesCor = Color.Transparent;
        float volume = SongsManager.getIeffectVolume(12);

        play.Wait(500);
        Assert.Equal(Color.Transparent, MenuManager.leveis[5].edgesCor);
        Assert.Equal(volume, SongsManager.getIeffectVolume(12));

        play.Game.Unpause();
        play.Wait(500);
        Assert.Equal(PalleteManager.palete[2], MenuManager.leveis[5].edgesCor);
        Assert.True(SongsManager.getIeffectVolume(12) > volume);
    }
}
