/*
 * Checks the start of the game: the splash, the title's Start button and the first input that
 * reaches the board.
 */
using Circle_puzzle;
using Circle_puzzle.Objetos;
using Xunit;

public class StartTests
{
    [Fact]
    public void FreshStartLoadsContentAndOpensLevelZero()
    {
        using Play play = Play.Open(start: false);
        play.Wait(4500);

        Assert.Equal(0, Map.IndexMap);
        // Level 0 starts with its two circles.
        Assert.Equal(2, Circle.circleIndex);
        Assert.Equal(Map.mapList[0], Map.map);
    }

    [Fact]
    public void StartLeavesTheTitleAndInputReachesTheBoard()
    {
        using Play play = Play.Open(start: false);
        play.Wait(4300);
        // Before Start is pressed, a tap on level 0's circle picks nothing up.
        play.Tap(3, 2);
        Assert.False(inputManager.Selected);

        play.Click(400, 320);
        Assert.True(play.Game.TitleTimer);
        play.Wait(2500);

        play.Point(Play.CellX(2), Play.CellY(3));
        play.Down();
        Assert.True(inputManager.Selected);
        play.Up();
    }

    [Fact]
    public void StartAnswersWhereItIsDrawnAfterAResize()
    {
        using Play play = Play.Open(start: false);
        Assert.True(play.Resize(900, 700));
        play.Wait(4300);

        // Start is clicked at half the new width and two thirds of the new height.
        play.Click(450, 700 / 3 * 2);
        Assert.True(play.Game.TitleTimer);
    }
}
