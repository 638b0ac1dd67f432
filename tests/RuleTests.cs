// The rules the jobs rest on: what stops a move, rotation off a wall, the score of rows cleared
// together and the level's speed.
using Xunit;

/// <summary>
/// Each test builds a board with the same commands as the jobs and checks one rule.
/// </summary>
public class RuleTests : Round
{
    [Fact]
    public void TheWallAndPlacedBlocksStopAMove()
    {
        Deal("OO");
        Run("play");
        // Five taps for four columns, so the wall stops the O at columns 1 and 2.
        Tap("bt_left", 5);
        Run("hold bt_down 0.5");
        Assert.Equal("OO........", Row(Scenes.Screen(), 1));
        // A 0.28 s hold lands the second O without locking it, so four left taps slide it only
        // until it meets the placed O.
        Run("hold bt_down 0.28");
        Assert.Equal("OO..OO....", Row(Scenes.Screen(), 1));
        Assert.Equal("OOOO......", Row(Tap("bt_left", 4), 1));
    }

    [Fact]
    public void ATurnThatDoesNotFitStepsAwayFromTheNearerWall()
    {
        Deal("I");
        Run("play");
        Run("tap bt_cycle");
        Assert.Equal("I.........", Top(Tap("bt_left", 7)));
        Assert.Equal("IIII......", Top(Run("tap bt_cycle")));
        Run("tap bt_cycle");
        Assert.Equal(".........I", Top(Run("hold bt_right 2")));
        Assert.Equal("......IIII", Top(Run("tap bt_cycle")));
    }

    [Fact]
    public void RowsClearedTogetherScoreTheirSquareAndTenRowsRaiseTheLevel()
    {
        // Two rows cleared together score four, and five such rounds clear ten rows for 20.
        Deal("OO");
        Run("play");
        int[] shifts = { -4, -2, 0, 2, 4 };
        foreach (int shift in shifts)
        {
            DropO(shift);
        }
        Assert.Contains("score 004", Scenes.Screen());
        Assert.Contains("sound: clear2", printed.ToString());
        for (int round = 0; round < 4; round++)
        {
            foreach (int shift in shifts)
            {
                DropO(shift);
            }
        }
        Assert.Contains("score 020", Scenes.Screen());
        // The first call only lines up with the fall timer, so the second measures a whole step,
        // now 43 frames after the level rose.
        FramesUntilMoved();
        Assert.Equal(43, FramesUntilMoved());
    }
}
