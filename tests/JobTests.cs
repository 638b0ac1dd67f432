// One test a job of ../shared/JOBS.md, each through the example's scenes and commands.
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Each test drives one job through Round's helpers: Deal fixes the pieces, Run sends a command and
/// returns the drawn screen, and the asserts read rows by number, with row 20 at the top and row 1
/// the floor.
/// </summary>
public class JobTests : Round
{
    [Fact]
    public void PlayStartsARoundThatGravityMovesEvery48Frames()
    {
        // Saves a best of 42 first, so the round must read it back, shown padded to three digits.
        PlayerPrefs.SetInt("high_score", 42);
        EBAdsManager.Instance.enableFullAdsAtOpen = true;
        // Makes the first piece a T and the next one an I, which the preview then names.
        Deal("TI");
        string screen = Run("play");
        // Turned off again at once, since the flag sits on the static Instance that later tests
        // also see.
        EBAdsManager.Instance.enableFullAdsAtOpen = false;
        // The T spawns flat side up over columns 4 to 6 of row 20, with its stem below in row 19.
        Assert.Equal("...TTT....", Row(screen, 20));
        Assert.Equal("....T.....", Row(screen, 19));
        Assert.Contains("next I", screen);
        Assert.Contains("score 000  best 042", screen);
        Assert.Contains("music stopped: bgMusic", printed.ToString());
        Assert.Contains("ad: interstitial", printed.ToString());
        // The fall timer starts with the piece, so 48 frames after play it drops one row.
        Assert.Equal(48, FramesUntilMoved());
        Assert.Equal("...TTT....", Row(Scenes.Screen(), 19));
    }

    [Fact]
    public void LeftAndRightMoveUntilTheWallAndRepeatWhileHeld()
    {
        Deal("T");
        Run("play");
        // Eleven taps are more than the three columns to the wall, so the extra taps show the wall
        // holding it at column 1.
        Assert.Equal("TTT.......", Top(Tap("bt_left", 11)));
        Assert.Equal(".....TTT..", Top(Run("hold bt_right 1")));
        // This hold stops after two columns, when the three-wide piece meets the right wall of the
        // ten-wide board.
        Assert.Equal(".......TTT", Top(Run("hold bt_right 1")));
    }

    [Fact]
    public void CycleTurnsThePieceWithTheRotateSound()
    {
        Deal("T");
        Run("play");
        string screen = Run("tap bt_cycle");
        // Turned, the T is a vertical bar in column 5 over rows 18 to 20, with one block at column
        // 4 of row 19.
        Assert.Equal("....T.....", Row(screen, 20));
        Assert.Equal("...TT.....", Row(screen, 19));
        Assert.Equal("....T.....", Row(screen, 18));
        Assert.Contains("sound: rotate", printed.ToString());
    }

    [Fact]
    public void DownMovesAndLocksAtTheFloorThenTheNextPieceComes()
    {
        Deal("TIO");
        Run("play");
        Assert.Equal("...TTT....", Row(Run("tap bt_down"), 19));
        // Printed returns the output so far and empties the buffer, so the lock sound checked
        // below comes from the hold only.
        Assert.Contains("sound: move", Printed());
        string screen = Run("hold bt_down 1");
        Assert.Equal("...TTT....", Row(screen, 2));
        Assert.Equal("....T.....", Row(screen, 1));
        Assert.Contains("sound: lock", printed.ToString());
        Assert.Equal("...IIII...", Top(screen));
        Assert.Contains("next O", screen);
    }

    [Fact]
    public void AFullRowVanishesScoresAndShowsAMarker()
    {
        PlayerPrefs.SetInt("high_score", 42);
        Deal("IIO");
        Run("play");
        Tap("bt_left", 3);
        Run("hold bt_down 0.5");
        Run("tap bt_right");
        Run("hold bt_down 0.5");
        Tap("bt_right", 4);
        string screen = Run("hold bt_down 0.5");
        // Right after landing, the full row is emptied while the O's upper half still hangs in row
        // 2.
        Assert.Equal("..........", Row(screen, 1));
        Assert.Equal("........OO", Row(screen, 2));
        // After 0.3 s the rows above fall into the gap, the score rises by one and a +1 marker
        // shows until the later 0.6 s wait.
        screen = Run("wait 0.3");
        Assert.Equal("........OO", Row(screen, 1));
        Assert.Equal("..........", Row(screen, 2));
        Assert.Contains("score 001  best 042", screen);
        Assert.Contains("+1", screen);
        Assert.Contains("sound: clear1", printed.ToString());
        Assert.DoesNotContain("+1", Run("wait 0.6"));
    }

    [Fact]
    public void ABestScoreIsKeptWhenTheProgramStartsAgain()
    {
        Deal("OO");
        Run("play");
        // These shifts lay five O pieces side by side over columns 1 to 10, filling rows 1 and 2
        // at once.
        foreach (int shift in new[] { -4, -2, 0, 2, 4 })
        {
            DropO(shift);
        }
        // The four points beat the best of 0 left after Round deleted the settings file.
        Assert.Contains("best 004", Scenes.Screen());
        Scenes.Start();
        Assert.Contains("score 000  best 004", Run("play"));
        // A best of 1000 is shown as 999.
        PlayerPrefs.SetInt("high_score", 1000);
        Assert.Contains("best 999", Run("play"));
    }

    [Fact]
    public void AFullStackEndsTheGameAndTheBoxStartsANewRound()
    {
        Deal("OO");
        Run("play");
        // Each O stacks two rows at the same columns, so about ten drops fill the board; the loop
        // gives up after 12.
        for (int i = 0; i < 12 && !Scenes.Screen().Contains("GAME OVER"); i++)
        {
            DropO(0);
        }
        Assert.Contains("GAME OVER", Scenes.Screen());
        Assert.Contains("sound: gameOver", printed.ToString());
        Assert.Contains("ad: interstitial", printed.ToString());
        Deal("T");
        string screen = Run("tap gameOver");
        Assert.DoesNotContain("GAME OVER", screen);
        Assert.Equal("...TTT....", Row(screen, 20));
        Assert.Equal("....T.....", Row(screen, 19));
        Assert.True(Enumerable.Range(1, 18).All(i => Row(screen, i) == ".........."));
        Assert.Contains("score 000", screen);
    }

    [Fact]
    public void PauseStopsTimeUntilPausedAgain()
    {
        Deal("T");
        Run("play");
        string screen = Run("pause");
        Assert.Contains("PAUSED", screen);
        Assert.Contains("sound: pause", printed.ToString());
        Assert.Contains("ad: interstitial", printed.ToString());
        // While paused, three seconds pass with the piece still at row 20, and moves and turns are
        // ignored.
        Assert.Equal(20, TopRow(Run("wait 3")));
        Assert.Equal("...TTT....", Row(Run("tap bt_left"), 20));
        Assert.Equal("...TTT....", Row(Run("tap bt_cycle"), 20));
        Assert.DoesNotContain("PAUSED", Run("pause"));
        Assert.Contains("sound: unPause", printed.ToString());
        Assert.Equal(19, TopRow(Run("wait 1")));
    }

    [Fact]
    public void SoundOffSilencesClipsAndIsKeptWhenTheProgramStartsAgain()
    {
        Assert.Contains("sound off", Run("sound"));
        Run("play");
        Run("tap bt_down");
        Assert.DoesNotContain("sound: ", printed.ToString());
        // After a restart the screen still reads sound off, so the choice was kept in the settings
        // file.
        Assert.Contains("sound off", Scenes.Start());
        Assert.Contains("sound on", Run("sound"));
        Run("play");
        Run("tap bt_down");
        Assert.Contains("sound: move", printed.ToString());
    }

    [Fact]
    public void ExitGoesBackToTheStartScreenWithAnAd()
    {
        Run("play");
        Assert.StartsWith("StartGame", Run("tap bt_exit"));
        Assert.Contains("ad: interstitial", printed.ToString());
        Assert.Same(GameObject.Find("DataManager"), DataManager.Instance.gameObject);
    }

    [Fact]
    public void DownClickDropsARowEachFrameWhileHeld()
    {
        Deal("T");
        Run("play");
        Scenes.Button("bt_drop", -3, 5).AddComponent<DownClick>();
        // Held for 0.1 s, the piece falls from row 20 to row 14, and it stays there through the
        // next 0.3 s once released.
        Assert.Equal(14, TopRow(Run("hold bt_drop 0.1")));
        Assert.Equal(14, TopRow(Run("wait 0.3")));
    }

    [Fact]
    public void ControlFiresOnFirstPressRepeatsOnItsTimerAndHonoursIsNew()
    {
        Deal("T");
        Run("play");
        GameObject.Find("bt_left").AddComponent<Control>();
        Run("wait 0.25");
        // With a Control also on the left button, one tap moves the piece two columns.
        Assert.Equal(".TTT......", Top(Run("tap bt_left")));
        // With the static isNew set, the first down tap moves one row and the second moves two.
        Control.isNew = true;
        Assert.Equal(19, TopRow(Run("tap bt_down")));
        Assert.Equal(17, TopRow(Run("tap bt_down")));
        Printed();
        Run("hold bt_cycle 0.35");
        // Splitting on the clip text and subtracting one counts its occurrences, which must be
        // four for a 0.35 s hold.
        Assert.Equal(4, Printed().Split("sound: rotate").Length - 1);
    }
}
