// Each test starts the program as the example does, with no saved settings, and keeps what the
// stand-ins print. The engine's state is static, so the tests run one at a time.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class Round
{
    protected readonly StringWriter printed = new StringWriter();

    protected Round()
    {
        File.Delete("playerprefs.txt");
        Console.SetOut(printed);
        Console.SetError(TextWriter.Null);
        Scenes.Start();
    }

    protected static string Run(string command)
    {
        return Scenes.Run(command);
    }

    /// <summary>Taps the button that many times and returns the last screen.</summary>
    protected static string Tap(string button, int times)
    {
        string screen = Scenes.Screen();
        for (int i = 0; i < times; i++)
        {
            screen = Run("tap " + button);
        }
        return screen;
    }

    /// <summary>Fixes the next pieces drawn, by their letters, through the engine's seed.</summary>
    protected static void Deal(string pieces)
    {
        for (int seed = 0; ; seed++)
        {
            UnityEngine.Random.InitState(seed);
            if (pieces.All(p => "IJLOSTZ"[UnityEngine.Random.Range(0, 7)] == p))
            {
                UnityEngine.Random.InitState(seed);
                return;
            }
        }
    }

    protected static string Row(string screen, int row)
    {
        return screen.Split('\n').First(l => l.StartsWith(row.ToString().PadLeft(2) + " |")).Substring(4, 10);
    }

    protected static int TopRow(string screen)
    {
        return Enumerable.Range(1, 20).Reverse().FirstOrDefault(i => Row(screen, i) != "..........");
    }

    protected static string Top(string screen)
    {
        return Row(screen, TopRow(screen));
    }

    protected static int FramesUntilMoved()
    {
        int before = TopRow(Scenes.Screen());
        for (int frames = 1; frames <= 100; frames++)
        {
            Engine.Frame();
            if (TopRow(Scenes.Screen()) != before)
            {
                return frames;
            }
        }
        return 0;
    }

    protected string Printed()
    {
        string text = printed.ToString();
        printed.GetStringBuilder().Clear();
        return text;
    }

    /// <summary>Moves an O piece by shift columns and drops it, with the next piece an O too.</summary>
    protected static string DropO(int shift)
    {
        Tap(shift < 0 ? "bt_left" : "bt_right", Math.Abs(shift));
        Deal("O");
        Run("hold bt_down 0.5");
        return Run("wait 0.4");
    }
}
