using Circle_puzzle;
using Xunit;

public class LockTests
{
    bool pulsed;

    bool Pulses(Play play)
    {
        pulsed = false;
        return play.WaitFor(() => pulsed, 2500);
    }

    [Fact]
    public void LockedBoardUnderLevelTwentyMakesRestartPulse()
    {
        using Play play = Play.Open();
        // Folded away, the restart button sits at scale 0 until a pulse pops it to 1.5.
        play.EachUpdate(() => pulsed |= MenuManager.restart.scale > 0.5f);
        // The far 2 stands behind the 4, so no circle has a move.
        play.Board(5, (3, 1, 2), (3, 3, 4), (3, 5, 2));
        Assert.True(Pulses(play));

        play.Board(25, (3, 1, 2), (3, 3, 4), (3, 5, 2));
        Assert.False(Pulses(play));

        play.Board(5, (3, 1, 2), (3, 3, 4), (5, 1, 2));
        Assert.False(Pulses(play));
    }
}
