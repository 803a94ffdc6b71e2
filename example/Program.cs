using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

/// <summary>
/// The host's part: loads MainMenu, turns typed commands into input and frames, and after each
/// command prints the log lines that came and then the screen.
/// </summary>
public static class Program
{
    const string Commands = @"Commands:
  start | exit          the main menu's buttons
  restart | menu        the end panels' buttons
  move X Y SECONDS      hold the move stick at (X, Y) for SECONDS
  look DX DY            move the mouse by (DX, DY) for one frame
  jump [SECONDS]        press Space, hold it SECONDS (default: one frame), release
  dash [X Y]            tap Left Shift (holding the move stick at (X, Y))
  eat SECONDS           hold E for SECONDS
  wait SECONDS          let SECONDS pass with no input";

    static readonly List<string> log = new List<string>();

    public static int Main()
    {
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        Console.OutputEncoding = Encoding.UTF8;
        Application.logMessageReceived += (message, stackTrace, type) =>
            log.Add((type == LogType.Log ? "" : type + ": ") + Regex.Replace(message ?? "", "<[^>]+>", ""));
        Scenes.Register();
        EngineHost.LoadFirstScene();
        Print();
        string line;
        while (!EngineHost.QuitRequested && (line = Console.ReadLine()) != null)
        {
            Console.WriteLine("> " + line);
            if (!Execute(line)) Console.WriteLine(Commands);
            Print();
        }
        return 0;
    }

    static bool Number(string[] words, int index, out float value) =>
        float.TryParse(words.ElementAtOrDefault(index), NumberStyles.Float, CultureInfo.InvariantCulture, out value);

    /// <summary>Holds a key for the given seconds (at least one frame), then lets it go.</summary>
    static void Hold(string path, float seconds)
    {
        InputDevices.Press(path);
        EngineHost.Frame();
        EngineHost.Run(seconds - EngineHost.FrameTime);
        InputDevices.Release(path);
        EngineHost.Frame();
    }

    /// <summary>Carries out one command line; false if it is not a command.</summary>
    public static bool Execute(string line)
    {
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        float x, y, seconds;
        switch (words.FirstOrDefault())
        {
            case "start" when words.Length == 1:
            case "exit" when words.Length == 1:
                LoadSceneManager menu = UnityEngine.Object.FindFirstObjectByType<LoadSceneManager>();
                if (menu == null) Console.WriteLine("(no main menu on the screen)");
                else if (words[0] == "start") menu.StartGame();
                else menu.ExitGame();
                EngineHost.Frame();
                return true;
            case "restart" when words.Length == 1:
            case "menu" when words.Length == 1:
                if (GameManager.Instance == null || !(Scenes.GameOverPanel.activeInHierarchy || Scenes.LevelCompletePanel.activeInHierarchy))
                    Console.WriteLine("(no end panel on the screen)");
                else if (words[0] == "restart") GameManager.Instance.RestartLevel();
                else GameManager.Instance.ExitToMainMenu();
                EngineHost.Frame();
                return true;
            case "move" when words.Length == 4 && Number(words, 1, out x) && Number(words, 2, out y) && Number(words, 3, out seconds):
                InputDevices.Set("<Gamepad>/leftStick", new Vector2(x, y));
                EngineHost.Run(seconds);
                InputDevices.Release("<Gamepad>/leftStick");
                return true;
            case "look" when words.Length == 3 && Number(words, 1, out x) && Number(words, 2, out y):
                InputDevices.SetForOneFrame("<Mouse>/delta", new Vector2(x, y));
                EngineHost.Frame();
                return true;
            case "jump" when words.Length == 1:
                Hold("<Keyboard>/space", 0);
                return true;
            case "jump" when words.Length == 2 && Number(words, 1, out seconds):
                Hold("<Keyboard>/space", seconds);
                return true;
            case "dash" when words.Length == 1:
                Hold("<Keyboard>/leftShift", 0);
                return true;
            case "dash" when words.Length == 3 && Number(words, 1, out x) && Number(words, 2, out y):
                InputDevices.Set("<Gamepad>/leftStick", new Vector2(x, y));
                Hold("<Keyboard>/leftShift", 0);
                InputDevices.Release("<Gamepad>/leftStick");
                return true;
            case "eat" when words.Length == 2 && Number(words, 1, out seconds):
                Hold("<Keyboard>/e", seconds);
                return true;
            case "wait" when words.Length == 2 && Number(words, 1, out seconds):
                EngineHost.Run(seconds);
                return true;
            default:
                return false;
        }
    }

    /// <summary>The log lines since the last command (a run of lines alike but for their numbers collapsed, as the console does), then the screen.</summary>
    static void Print()
    {
        for (int i = 0; i < log.Count;)
        {
            string shape = Regex.Replace(log[i], "[-0-9.]+", "#");
            int run = 1;
            while (i + run < log.Count && Regex.Replace(log[i + run], "[-0-9.]+", "#") == shape) run++;
            Console.WriteLine("  log: " + log[i + run - 1] + (run > 1 ? $"  (x{run})" : ""));
            i += run;
        }
        log.Clear();
        if (EngineHost.QuitRequested) return;

        string scene = SceneManager.GetActiveScene().name;
        Console.WriteLine($"== {scene} (time {Time.time:F2} s) ==");
        if (scene != "Level1")
        {
            Console.WriteLine("  buttons: start, exit");
            return;
        }
        string Shown(GameObject go) => go.activeInHierarchy ? "" : " (hidden)";
        Console.WriteLine($"  HUD{Shown(Scenes.HUD)}");
        Console.WriteLine($"    timer: {Scenes.TimerText.text} {Scenes.TimerText.color} scale {Scenes.TimerText.transform.localScale.x:F3}");
        Console.WriteLine($"    score: {Scenes.TotalText.text}  belly: \"{Scenes.BellyText.text}\"{Shown(Scenes.BellyText.gameObject)} {Scenes.BellyText.color}");
        Console.WriteLine("    hearts: " + string.Join(" ", Scenes.Hearts.Select(h => h.gameObject.activeSelf ? h.sprite?.name ?? "?" : "hidden")));
        CanvasGroup group = Scenes.Stamina.GetComponent<CanvasGroup>();
        Console.WriteLine($"    stamina: {Scenes.Stamina.value:F2} {Scenes.Stamina.fillRect.GetComponent<UnityEngine.UI.Image>().color} alpha {(group != null ? group.alpha : 1):F2}");
        Console.WriteLine($"    eat indicator: " + (Scenes.EatIndicator.activeSelf ? $"fill {Scenes.EatIndicator.GetComponent<UnityEngine.UI.Image>().fillAmount:F2}" : "hidden"));
        Console.WriteLine("    waypoint: " + (Scenes.Arrow.activeSelf ? $"arrow at {(Vector2)Scenes.Arrow.transform.position} angle {Scenes.Arrow.transform.localEulerAngles.z:F0}"
            : Scenes.Icon.activeSelf ? $"chest icon at {(Vector2)Scenes.Icon.transform.position}" : "none"));
        Console.WriteLine("  panel: " + (Scenes.GameOverPanel.activeSelf ? $"game over \"{Scenes.GameOverScore.text}\""
            : Scenes.LevelCompletePanel.activeSelf ? $"level complete \"{Scenes.LevelCompleteScore.text}\"" : "none"));
        PlayerController player = Scenes.Player;
        Console.WriteLine($"  rabbit: at {player.transform.position} facing {player.transform.eulerAngles.y:F0} scale {player.transform.localScale.x:F2} model {Scenes.Model.localScale}" +
            $" health {player.GetCurrentHealth()}/{player.maxHealth} saturation {player.GetSaturation():F2}{(player.IsAlive() ? "" : " DEAD")}");
        AudioSource sound = player.GetComponent<AudioSource>();
        Console.WriteLine("  rabbit's sound: " + (sound.isPlaying ? $"{sound.clip.name} for {sound.time:F2} s" : "none"));
        Transform camera = Camera.main.transform;
        Console.WriteLine($"  camera: at {camera.position} angles {camera.eulerAngles} cursor {Cursor.lockState}");
        Console.WriteLine($"  farmer: aim marker at {Scenes.AimMarker.position}");
        EdibleObject[] food = UnityEngine.Object.FindObjectsByType<EdibleObject>(FindObjectsSortMode.None);
        EdibleObject nearest = food.OrderBy(f => Vector3.Distance(f.transform.position, player.transform.position)).FirstOrDefault();
        Console.WriteLine($"  food: {food.Length}" + (nearest != null ? $", nearest at {nearest.transform.position} layer {nearest.gameObject.layer}" : ""));
    }
}
