// The host example: it does the engine's part for the game's scripts. It builds each scene
// (Scenes), runs the player loop on the engine stand-in from LogInScene, about 60 frames a second,
// and takes a player's actions as typed commands, one a line, answering each on standard output.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Facebook.Unity;
using UnityEngine;
using UnityEngine.UI;

public static class Program
{
    /// <summary>
    /// Only the main thread touches the engine. A background thread queues each input line, and
    /// each pass below takes at most one command and then steps one frame, so a command never runs
    /// in the middle of a frame.
    /// </summary>
    public static void Main()
    {
        Setup();
        BlockingCollection<string> lines = new BlockingCollection<string>();
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                lines.Add(line);
            }
            // End of input is queued as quit, so a script piped into the host stops the loop when
            // the script runs out.
            lines.Add("quit");
        }) { IsBackground = true }.Start();

        while (true)
        {
            string line;
            // TryTake never waits, so frames keep running while no command is queued.
            if (lines.TryTake(out line))
            {
                if (line.Trim() == "quit")
                {
                    break;
                }
                Console.WriteLine("> " + line + Environment.NewLine + Player.Execute(line));
            }
            Player.Frame();
        }
        Environment.Exit(0);
    }

    /// <summary>
    /// Reads the host settings (PLAYER_PREFS, FB_ACCOUNT; GAME_SERVER_HOST is read by the game),
    /// registers the scenes and starts at LogInScene.
    /// </summary>
    public static void Setup()
    {
        Engine.PrefsFile = Environment.GetEnvironmentVariable("PLAYER_PREFS") ?? "player.prefs";
        string account = Environment.GetEnvironmentVariable("FB_ACCOUNT");
        if (!string.IsNullOrEmpty(account))
        {
            // FB_ACCOUNT holds four comma-separated values: id, first name, last name and email.
            // Fewer parts throw IndexOutOfRangeException out of Setup. Without the variable,
            // FB.Account stays null, so every login comes back cancelled.
            string[] parts = account.Split(',');
            FB.Account = new Dictionary<string, object>
            {
                { "id", parts[0] }, { "first_name", parts[1] }, { "last_name", parts[2] }, { "email", parts[3] }
            };
        }
        // Scenes are registered before Start so that the login scene's builder is there when Start
        // needs it.
        Scenes.Register();
        Engine.Start(Constants.LOGIN_SCENE);
    }
}

/// <summary>
/// A player's commands: show, call, tap, move, key, touch, focus, net, push, wait.
/// </summary>
public static class Player
{
    /// <summary>
    /// One engine frame plus a 16 ms sleep gives roughly 60 frames a second; every command that
    /// advances the game goes through here.
    /// </summary>
    public static void Frame()
    {
        Engine.Frame();
        Thread.Sleep(16);
    }

    public static string Execute(string line)
    {
        string[] words = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
        {
            return string.Empty;
        }
        // rest rejoins the arguments with single spaces, which is the form tap passes to Find as a
        // path.
        string rest = string.Join(" ", words.Skip(1));
        // Any failure, such as a missing argument word or an unparsable number, becomes an error
        // line, and the loop goes on.
        try
        {
            switch (words[0])
            {
                case "show":
                    return Show();
                case "call":
                    return Call(words.Skip(1).ToArray());
                case "tap":
                    Find(rest).GetComponent<Button>().onClick.Invoke();
                    return "tapped " + rest;
                case "move":
                    return Move(words.Skip(1).Select(int.Parse).ToArray());
                case "key":
                    // The name must match a KeyCode member exactly, such as Escape; the frame that
                    // follows lets Update code read the press.
                    Engine.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), words[1]));
                    Frame();
                    return "key " + words[1];
                case "touch":
                    Vector2 position = new Vector2(float.Parse(words[2]), float.Parse(words[3]));
                    Engine.SetMouse(position, false, false, false);
                    Engine.SetTouches(new Touch { phase = (TouchPhase)Enum.Parse(typeof(TouchPhase), words[1]), position = position });
                    Frame();
                    return "touch " + rest;
                case "focus":
                    Engine.Focus(bool.Parse(words[1]));
                    return "focus " + words[1];
                case "net":
                    Engine.NetworkOn = words[1] == "on";
                    return "network " + words[1];
                case "push":
                    Firebase.Messaging.FirebaseMessaging.Deliver(words[1], string.Join(" ", words.Skip(2)));
                    return "pushed";
                case "wait":
                    // The wait is timed by the clock, not counted in frames. Each Frame sleeps 16
                    // ms on top of its own work, so wait 1 runs at most about 62 frames.
                    DateTime until = DateTime.Now.AddSeconds(double.Parse(words[1]));
                    while (DateTime.Now < until)
                    {
                        Frame();
                    }
                    return "waited " + words[1];
                default:
                    return "unknown command: " + words[0];
            }
        }
        catch (Exception e)
        {
            // Methods run through Call throw their exceptions wrapped in
            // TargetInvocationException, so the inner exception is the one shown.
            return "error: " + (e is TargetInvocationException ? e.InnerException : e);
        }
    }

    /// <summary>
    /// call [object path] Component.Method [text]: what a button or event of the scene calls.
    /// </summary>
    static string Call(string[] words)
    {
        // The first word that contains a dot, and whose part before the dot names a known type,
        // splits the command. For example, call Canvas/Panel MenuPanel.CloseRules gives path
        // Canvas/Panel and type MenuPanel. With no such word, at is -1 and the next line throws.
        int at = Array.FindIndex(words, w => w.Contains('.') && TypeOf(w.Split('.')[0]) != null);
        Type type = TypeOf(words[at].Split('.')[0]);
        string path = string.Join(" ", words.Take(at));
        Component component = path.Length > 0 ? Find(path).GetComponent(type) : (Component)UnityEngine.Object.FindObjectOfType(type);
        MethodInfo method = type.GetMethod(words[at].Split('.')[1], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        // A method with parameters gets exactly one argument, the remaining words joined by
        // spaces, so only methods that take no parameter or one string can be called.
        object[] arguments = method.GetParameters().Length == 0 ? new object[0] : new object[] { string.Join(" ", words.Skip(at + 1)) };
        method.Invoke(component, arguments);
        return "called " + words[at];
    }

    static Type TypeOf(string name)
    {
        // Names are tried first as full type names in the game's assembly, then as simple names in
        // the assembly holding Button.
        return typeof(CheckersBoard).Assembly.GetType(name) ?? typeof(Button).Assembly.GetTypes().FirstOrDefault(t => t.Name == name);
    }

    /// <summary>
    /// A drag on the board from one square to another, through the mouse as CheckersBoard reads it.
    /// </summary>
    static string Move(int[] squares)
    {
        bool flip = UnityEngine.Object.FindObjectOfType<CheckersBoard>().Flip;
        // Each mouse state gets its own frame, so the board sees the press on the start square,
        // the button held over the target and the release there as separate steps.
        Engine.SetMouse(Square(squares[0], squares[1], flip), true, true, false);
        Frame();
        Engine.SetMouse(Square(squares[2], squares[3], flip), false, true, false);
        Frame();
        Engine.SetMouse(Square(squares[2], squares[3], flip), false, false, true);
        Frame();
        return "moved " + string.Join(" ", squares);
    }

    /// <summary>
    /// Squares are 135 pixels apart around the screen centre. On a 1080 by 1920 screen, square (0,
    /// 0) lands at x 540 - 3.5 * 135 = 67.5 and y 960 - 472.5 - 10 = 477.5. Flip mirrors both axes,
    /// so (0, 0) becomes (7, 7). These numbers match pieceOffset and boardOffset in
    /// Scenes.BuildGame.
    /// </summary>
    static Vector3 Square(int x, int y, bool flip)
    {
        if (flip)
        {
            x = 7 - x;
            y = 7 - y;
        }
        return new Vector3(Screen.width / 2f + (x - 3.5f) * 135f, Screen.height / 2f + (y - 3.5f) * 135f - 10f, 0);
    }

    /// <summary>
    /// Finds an object by its path from a root of the scene; "name[2]" is the second child of that
    /// name.
    /// </summary>
    public static GameObject Find(string path)
    {
        IEnumerable<Transform> level = Engine.Roots().Select(o => o.transform);
        Transform found = null;
        foreach (string part in path.Split('/'))
        {
            string name = part;
            int index = 1;
            // Row[3] gives name Row and index 3, meaning the third object called Row at that
            // level; a part without brackets takes the first.
            if (part.EndsWith("]") && part.Contains('['))
            {
                name = part.Substring(0, part.LastIndexOf('['));
                index = int.Parse(part.Substring(name.Length + 1).TrimEnd(']'));
            }
            found = level.Where(t => t.gameObject.name == name).Skip(index - 1).FirstOrDefault();
            if (found == null)
            {
                throw new ArgumentException("no object " + path);
            }
            level = found.Cast<Transform>();
        }
        return found.gameObject;
    }

    /// <summary>
    /// The scene's name, each active object with what a player sees of it, and in GameScene the
    /// board.
    /// </summary>
    public static string Show()
    {
        StringBuilder text = new StringBuilder("scene " + UnityEngine.SceneManagement.SceneManager.GetActiveScene().name + Environment.NewLine);
        foreach (GameObject root in Engine.Roots())
        {
            Describe(root.transform, root.name, text);
        }
        CheckersBoard board = UnityEngine.Object.FindObjectOfType<CheckersBoard>();
        // Rows run from y 7 down to 0, so row 0 prints at the bottom, with . for an empty square
        // and B or W by pieceColor. With no CheckersBoard, nothing is added.
        for (int y = 7; board != null && y >= 0; y--)
        {
            text.AppendLine(y + " " + string.Concat(Enumerable.Range(0, 8).Select(x =>
                board.Pieces[x, y] == null ? ". " : board.Pieces[x, y].pieceColor == Piece.PieceColors.Black ? "B " : "W ")));
        }
        if (board != null)
        {
            text.AppendLine("  0 1 2 3 4 5 6 7");
        }
        return text.ToString();
    }

    static void Describe(Transform item, string path, StringBuilder text)
    {
        // Returning here drops an inactive object's whole subtree; pieces are left out because the
        // grid below shows them.
        if (!item.gameObject.activeSelf || item.GetComponent<Piece>() != null)
        {
            return;
        }
        Text label = item.GetComponent<Text>();
        Image image = item.GetComponent<Image>();
        Button button = item.GetComponent<Button>();
        text.Append(path);
        if (label != null)
        {
            text.Append(" \"" + label.text + "\"" + (label.color.Equals(Color.white) ? string.Empty : " " + label.color));
        }
        if (image != null && image.sprite != null)
        {
            text.Append(" [" + image.sprite.name + "]");
        }
        if (button != null)
        {
            text.Append(button.interactable ? " (button)" : " (button, disabled)");
        }
        text.AppendLine();
        Dictionary<string, int> seen = new Dictionary<string, int>();
        foreach (Transform child in item)
        {
            // seen counts earlier siblings of the same name, so the second child named Row prints
            // as Row[2], the form Find accepts. A printed path can therefore be used in tap or
            // call as it stands.
            seen[child.name] = seen.ContainsKey(child.name) ? seen[child.name] + 1 : 1;
            Describe(child, path + "/" + child.name + (seen[child.name] > 1 ? "[" + seen[child.name] + "]" : string.Empty), text);
        }
    }
}
