/*
 * Tests moves on the board: each drag from one cell to another is followed by 700 ms of frames,
 * and then Map.map, indexed by row and column, is checked. Merging, snapping, gates, blocking
 * circles, splitters, wildcards and refused drops are each tried on level 0 or on a board put in
 * its place.
 */
using Circle_puzzle;
using Xunit;

public class MoveTests
{
    [Fact]
    public void DraggingOntoAnEqualCircleInLineMergesIntoHalfTheValue()
    {
        using Play play = Play.Open();
        // Level 0 holds two 2s in row 3, at columns 2 and 4, so they merge into a 1 and one circle
        // remains.
        play.Drag(3, 2, 3, 4);

        Assert.Equal(0, Map.map[3, 2]);
        Assert.Equal(1, Map.map[3, 4]);
        Assert.Equal(1, Circle_puzzle.Objetos.Circle.circleIndex);
    }

    [Fact]
    public void ReleaseNextToTheLastCirclePassedSnapsOntoIt()
    {
        using Play play = Play.Open();
        play.Point(Play.CellX(2), Play.CellY(3));
        play.Down();
        play.Point(Play.CellX(4), Play.CellY(3));
        // The pointer passes over the 2 at column 4 and lets go on the empty cell at column 5.
        play.Point(Play.CellX(5), Play.CellY(3));
        play.Up();
        play.Wait(700);

        Assert.Equal(1, Map.map[3, 4]);
        Assert.Equal(0, Map.map[3, 5]);
    }

    [Fact]
    public void GateLetsOnlyItsOwnValueThrough()
    {
        using Play play = Play.Open();
        // Both rows have a 102 between two equal circles: 2s in row 1, 4s in row 4.
        play.Board(0, (1, 1, 2), (1, 3, 102), (1, 5, 2), (4, 1, 4), (4, 3, 102), (4, 5, 4));

        // The 4 cannot pass the 102, so neither 4 moves.
        play.Drag(4, 1, 4, 5);
        Assert.Equal(4, Map.map[4, 1]);
        Assert.Equal(4, Map.map[4, 5]);

        // The 2 passes the 102 and merges with the far 2 into a 1, while the 102 stays.
        play.Drag(1, 1, 1, 5);
        Assert.Equal(0, Map.map[1, 1]);
        Assert.Equal(102, Map.map[1, 3]);
        Assert.Equal(1, Map.map[1, 5]);
    }

    [Fact]
    public void CircleInBetweenBlocksTheMove()
    {
        using Play play = Play.Open();
        // Each line has equal circles at both ends with a different circle between them: 2s around
        // a 4 in row 2, 8s around a 16 in column 5.
        play.Board(0, (2, 0, 2), (2, 3, 4), (2, 6, 2), (0, 5, 8), (3, 5, 16), (6, 5, 8));

        play.Drag(2, 0, 2, 6);
        Assert.Equal(2, Map.map[2, 0]);
        Assert.Equal(4, Map.map[2, 3]);
        Assert.Equal(2, Map.map[2, 6]);

        play.Drag(0, 5, 6, 5);
        Assert.Equal(8, Map.map[0, 5]);
        Assert.Equal(16, Map.map[3, 5]);
        Assert.Equal(8, Map.map[6, 5]);
    }

    [Fact]
    public void SplitterTurnsTheCircleIntoTwoOfDoubleValueAcrossTheMove()
    {
        using Play play = Play.Open();
        // Each circle faces a 100 along its line: the 2 in row 1, the 4 in column 2, the 16 in
        // column 5 and the 8 in row 6, on the board's bottom edge.
        play.Board(0, (1, 0, 2), (1, 3, 100), (6, 2, 4), (3, 2, 100), (5, 0, 16), (5, 4, 100), (2, 6, 8), (4, 6, 100));

        // Along a row the halves go above and below the splitter.
        play.Drag(1, 0, 1, 3);
        Assert.Equal(new byte[] { 0, 4, 0, 4 }, new[] { Map.map[1, 0], Map.map[0, 3], Map.map[1, 3], Map.map[2, 3] });

        // The halves are circles in their own right.
        play.Drag(0, 3, 2, 3);
        // The 4 at row 0 and the 4 at row 2 merge into a 2, as any two equal circles do.
        Assert.Equal(2, Map.map[2, 3]);

        // Along a column they go left and right.
        play.Drag(6, 2, 3, 2);
        Assert.Equal(new byte[] { 0, 8, 0, 8 }, new[] { Map.map[6, 2], Map.map[3, 1], Map.map[3, 2], Map.map[3, 3] });

        // A 16 would split past the largest circle, so it is refused.
        play.Drag(5, 0, 5, 4);
        Assert.Equal(16, Map.map[5, 0]);
        Assert.Equal(100, Map.map[5, 4]);

        // On the board's edge, along that edge, one half would fall off it, so it is refused too.
        play.Drag(2, 6, 4, 6);
        Assert.Equal(8, Map.map[2, 6]);
        Assert.Equal(100, Map.map[4, 6]);
        Assert.Equal(7, Circle_puzzle.Objetos.Circle.circleIndex);
    }

    [Fact]
    public void WildcardGivesUpItsPlace()
    {
        using Play play = Play.Open();
        // The 20 is the wildcard.
        play.Board(0, (2, 1, 4), (2, 5, 20));

        play.Drag(2, 1, 2, 5);
        Assert.Equal(0, Map.map[2, 1]);
        Assert.Equal(4, Map.map[2, 5]);
        Assert.Equal(1, Circle_puzzle.Objetos.Circle.circleIndex);
    }

    [Fact]
    public void DiagonalEmptyOrOffBoardDropSendsTheCircleHome()
    {
        using Play play = Play.Open();
        play.Board(0, (1, 1, 2), (2, 2, 2));

        // These three drops go diagonally onto an equal circle, onto an empty cell, and three
        // diameters past the last column; each of them leaves the board as it was.
        play.Drag(1, 1, 2, 2);
        play.Drag(1, 1, 1, 4);
        play.DragTo(1, 1, Play.CellX(6) + 3 * Circle_puzzle.Objetos.Circle.circleDiam, Play.CellY(1));

        Assert.Equal(2, Map.map[1, 1]);
        Assert.Equal(2, Map.map[2, 2]);
        Assert.Equal(0, Map.map[1, 4]);
        Assert.Equal(2, Circle_puzzle.Objetos.Circle.circleIndex);
    }
}
