// Does the engine's part for the game's scripts: builds the two scenes from code, as the editor's
// scene files would hold them, runs the commands the player types and reads the screen as text.
// The tests build their scenes through this class too.
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Scenes
{
    private const string PIECES = "IJLOSTZ";

    /// <summary>Starts the program anew: registers the two scenes, loads "StartGame" and returns its screen.</summary>
    public static string Start()
    {
        Engine.AddScene("StartGame", BuildStartGame);
        Engine.AddScene("GamePlay", BuildGamePlay);
        Engine.Restart();
        SceneManager.LoadScene("StartGame");
        Engine.Frame();
        return Screen();
    }

    private static void BuildStartGame()
    {
        Make("DataManager", 0, 0).AddComponent<DataManager>();
        GameObject sound = Make("SoundManager", 0, 0);
        AudioSource music = sound.AddComponent<AudioSource>();
        music.clip = new AudioClip { name = "bgMusic" };
        music.Play();
        sound.AddComponent<SoundManager>();
    }

    // Prefabs are assets in the editor; here they are objects outside boxBorder, which the screen
    // does not read.
    private static void BuildGamePlay()
    {
        BlockManager blocks = Make("BlockManager", 0, 0).AddComponent<BlockManager>();
        GameObject[] atoms = PIECES.Select(c => Make(c.ToString(), 20, 0)).ToArray();
        blocks.iAtom = atoms[0];
        blocks.jAtom = atoms[1];
        blocks.lAtom = atoms[2];
        blocks.oAtom = atoms[3];
        blocks.sAtom = atoms[4];
        blocks.tAtom = atoms[5];
        blocks.zAtom = atoms[6];
        blocks.boxBorder = Make("boxBorder", 0, 0);
        blocks.gameOver = Button("gameOver", 0, 0);
        blocks.gameOver.GetComponent<BoxCollider>().size = new Vector3(3.4f, 1, 1);
        blocks.gameOver.AddComponent<BoxClick>();
        blocks.nextBlockPrefabs = PIECES.Select(c => Make("next " + c, 3, 2)).ToArray();
        blocks.scoreTextures = Enumerable.Range(0, 10).Select(d => Digit("digit " + d, d.ToString())).ToArray();
        blocks.scoreBestObjs = Enumerable.Range(0, 3).Select(i => Digit("best " + i, "0")).ToArray();
        blocks.scoreCurObjs = Enumerable.Range(0, 3).Select(i => Digit("score " + i, "0")).ToArray();
        blocks.scoreAnObjs = Enumerable.Range(1, 4).Select(n => Make("+" + n, 20, 2)).ToArray();
        blocks.partical = Make("particle", 20, 4);
        blocks.startGameClip = Clip("startGame");
        blocks.gameOverClip = Clip("gameOver");
        blocks.rotageClip = Clip("rotate");
        blocks.moveClip = Clip("move");
        blocks.levelUpClip = Clip("levelUp");
        blocks.pauseClip = Clip("pause");
        blocks.unPauseClip = Clip("unPause");
        blocks.clear1 = Clip("clear1");
        blocks.clear2 = Clip("clear2");
        blocks.clear3 = Clip("clear3");
        blocks.clear4 = Clip("clear4");
        blocks.lockClip = Clip("lock");
        blocks.pause = new Sprite { name = "pause" };
        blocks.unPause = new Sprite { name = "unpause" };
        Button("bt_left", -3, -5);
        Button("bt_right", -1.5f, -5);
        Button("bt_down", 0, -5);
        Button("bt_cycle", 1.5f, -5);
        Button("bt_pause", 3, -5).GetComponent<SpriteRenderer>().sprite = blocks.pause;
        Button("bt_exit", 3, 5).AddComponent<ExitClick>();
    }

    private static GameObject Make(string name, float x, float y)
    {
        GameObject gameObject = new GameObject { name = name };
        gameObject.transform.position = new Vector3(x, y);
        return gameObject;
    }

    public static GameObject Button(string name, float x, float y)
    {
        GameObject button = Make(name, x, y);
        button.AddComponent<SpriteRenderer>();
        button.AddComponent<BoxCollider>();
        return button;
    }

    private static GameObject Digit(string name, string sprite)
    {
        GameObject digit = Make(name, 5, 0);
        digit.AddComponent<SpriteRenderer>().sprite = new Sprite { name = sprite };
        return digit;
    }

    private static AudioClip Clip(string name)
    {
        return new AudioClip { name = name };
    }

    /// <summary>
    /// Runs one command: play, tap NAME, hold NAME SECONDS, wait SECONDS, pause or sound; frames run
    /// at 60 a second. Returns the screen.
    /// </summary>
    public static string Run(string command)
    {
        string[] words = command.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        switch (words.FirstOrDefault())
        {
            case "play":
                // The load takes effect at the end of the first frame; the scripts start on the second.
                SceneManager.LoadScene("GamePlay");
                Wait(2 * Engine.FRAME_TIME);
                break;
            case "tap":
            case "hold":
                GameObject target = GameObject.Find(words[1]);
                if (target == null)
                {
                    return "no object " + words[1];
                }
                Engine.Press(new Vector2(target.transform.position.x, target.transform.position.y));
                Wait(words[0] == "tap" ? Engine.FRAME_TIME : Seconds(words[2]));
                Engine.Release();
                Engine.Frame();
                break;
            case "wait":
                Wait(Seconds(words[1]));
                break;
            case "pause":
                BlockManager.Instance.Pause();
                break;
            case "sound":
                DataManager.Instance.ChangeSound();
                break;
            default:
                return "commands: play, tap NAME, hold NAME SECONDS, wait SECONDS, pause, sound";
        }
        return Screen();
    }

    private static float Seconds(string text)
    {
        return float.Parse(text, CultureInfo.InvariantCulture);
    }

    private static void Wait(float seconds)
    {
        for (int frame = Math.Max(1, (int)Math.Round(seconds / Engine.FRAME_TIME)); frame > 0; frame--)
        {
            Engine.Frame();
        }
    }

    /// <summary>
    /// The scene's name; in GamePlay the field, rows 20 down to 1, read from the active blocks under
    /// boxBorder where they are drawn, then the next piece, the score and the best score, and
    /// PAUSED, GAME OVER and a "+n" marker while they show.
    /// </summary>
    public static string Screen()
    {
        StringBuilder screen = new StringBuilder(Engine.Scene + "\n");
        BlockManager blocks = BlockManager.Instance;
        if (Engine.Scene != "GamePlay" || blocks == null)
        {
            return screen.Append(DataManager.Instance.GetSound() == 1 ? "sound on" : "sound off").ToString();
        }
        char[,] field = new char[21, 11];
        string marker = "";
        foreach (Transform child in blocks.boxBorder.transform)
        {
            if (!child.gameObject.activeSelf)
            {
                continue;
            }
            if (child.gameObject.name.StartsWith("+"))
            {
                marker = child.gameObject.name.Replace("(Clone)", "") + "\n";
                continue;
            }
            int i = (int)Math.Round((child.localPosition.y - 0.165f) * 100 / BlockManager.UNIT_H) + 11;
            int j = (int)Math.Round((child.localPosition.x - 0.16f) * 100 / BlockManager.UNIT_W) + 6;
            if (i >= 1 && i <= 20 && j >= 1 && j <= 10)
            {
                field[i, j] = child.gameObject.name[0];
            }
        }
        for (int i = 20; i >= 1; i--)
        {
            screen.Append(i.ToString().PadLeft(2)).Append(" |");
            for (int j = 1; j <= 10; j++)
            {
                screen.Append(field[i, j] == 0 ? '.' : field[i, j]);
            }
            screen.Append("|\n");
        }
        GameObject next = blocks.nextBlockPrefabs.FirstOrDefault(p => p.activeSelf);
        screen.Append("next ").Append(next == null ? "-" : next.name.Substring(5)).Append('\n');
        screen.Append("score ").Append(Digits(blocks.scoreCurObjs)).Append("  best ").Append(Digits(blocks.scoreBestObjs)).Append('\n');
        screen.Append(marker);
        if (GameObject.Find("bt_pause").GetComponent<SpriteRenderer>().sprite == blocks.unPause)
        {
            screen.Append("PAUSED\n");
        }
        if (blocks.gameOver.activeSelf)
        {
            screen.Append("GAME OVER\n");
        }
        return screen.ToString().TrimEnd();
    }

    private static string Digits(GameObject[] digits)
    {
        return string.Concat(digits.Select(d => d.GetComponent<SpriteRenderer>().sprite.name));
    }
}
