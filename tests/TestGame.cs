using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using Facebook.Unity;
using GameServerStandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Runs the game as the host does (its scene builders and commands on the engine stand-in),
/// against a server stand-in started in this process on its own loopback address.
/// </summary>
public static class TestGame
{
    public const string Address = "127.0.0.57";
    public static GameServer Server;

    /// <summary>
    /// A new device signed in to Facebook as the given player, at LogInScene once the app settings
    /// are saved; its PlayerPrefs are kept in memory, or in prefsFile when one is named.
    /// </summary>
    public static void Start(string facebookId, string firstName, string prefsFile = null)
    {
        if (Server == null)
        {
            Environment.SetEnvironmentVariable("GAME_SERVER_HOST", Address);
            Server = GameServer.Start(Address);
            Server.Log = null;
            Scenes.Register();
        }
        Engine.PrefsFile = prefsFile;
        FB.Account = new Dictionary<string, object>
        {
            { "id", facebookId }, { "first_name", firstName }, { "last_name", "Tester" }, { "email", firstName + "@example.com" }
        };
        Restart();
        Assert.True(Until(() => Util.GetPreference(Constants.INVITE_MESSAGE).Length > 0));
    }

    /// <summary>
    /// The app started again on the same device.
    /// </summary>
    public static void Restart()
    {
        SocketFactory.CloseSocket();
        Engine.Reset();
        Engine.NetworkOn = true;
        Engine.Start(Constants.LOGIN_SCENE);
    }

    /// <summary>
    /// A new player signed in and on the menu (on the device of prefsFile when one is named);
    /// answers the player's usid.
    /// </summary>
    public static string SignIn(string firstName, string prefsFile = null)
    {
        Start(Guid.NewGuid().ToString("N"), firstName, prefsFile);
        Run("call LogInScene.LogIn");
        Assert.True(Until(() => Scene == Constants.WELCOME_SCENE));
        Run("call WelcomeScene.GoToMenu");
        Assert.True(Until(() => Scene == Constants.MENU_SCENE));
        return Util.GetPreference(Constants.USER_ID);
    }

    /// <summary>
    /// A player's record as the server keeps it, read with the game's own call.
    /// </summary>
    public static UserDetailResponse UserOnServer(string usid)
    {
        UserDetailResponse details = null;
        ServerCommunication server = new ServerCommunication();
        server.SetUserDetailsCallBack(response => details = response);
        Await(server.GetUserDetails(usid));
        return details;
    }

    public static string Scene => SceneManager.GetActiveScene().name;

    public static string Run(string command) => Player.Execute(command);

    public static GameObject Find(string path) => Player.Find(path);

    public static string TextOf(string path) => Find(path).GetComponent<UnityEngine.UI.Text>().text;

    public static bool Active(string path)
    {
        try
        {
            return Find(path).activeInHierarchy;
        }
        catch (ArgumentException)
        {
            return false;
        }
    }

    /// <summary>
    /// Runs frames until the condition holds or the time is up; answers the condition.
    /// </summary>
    public static bool Until(Func<bool> condition, double seconds = 10)
    {
        DateTime end = DateTime.Now.AddSeconds(seconds);
        while (!condition() && DateTime.Now < end)
        {
            Player.Frame();
        }
        return condition();
    }

    /// <summary>
    /// Runs one of the game's coroutines (a ServerCommunication call) to its end.
    /// </summary>
    public static void Await(IEnumerator coroutine)
    {
        bool done = false;
        UnityEngine.Object.FindObjectOfType<MonoBehaviour>().StartCoroutine(Wrap(coroutine, () => done = true));
        Assert.True(Until(() => done));
    }

    static IEnumerator Wrap(IEnumerator coroutine, Action done)
    {
        yield return coroutine;
        done();
    }

    public static T Get<T>(object target, string field)
    {
        return (T)target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(target);
    }

    public static void Set(object target, string field, object value)
    {
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
    }

    public static object Invoke(object target, string method, params object[] arguments)
    {
        return target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(target, arguments);
    }

    /// <summary>
    /// What the game prints while the action runs.
    /// </summary>
    public static string Output(Action action)
    {
        TextWriter console = Console.Out;
        StringWriter output = new StringWriter();
        Console.SetOut(output);
        try
        {
            action();
        }
        finally
        {
            Console.SetOut(console);
        }
        return output.ToString();
    }
}

/// <summary>
/// A second player: the host example in its own process, on the same server, driven by commands.
/// </summary>
public sealed class Opponent : IDisposable
{
    readonly Process process;
    readonly StringBuilder output = new StringBuilder();

    public Opponent(string firstName)
    {
        ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + typeof(Scenes).Assembly.Location + "\"")
        {
            UseShellExecute = false,
            RedirectStandardInput = true,
            RedirectStandardOutput = true
        };
        start.EnvironmentVariables["GAME_SERVER_HOST"] = TestGame.Address;
        start.EnvironmentVariables["PLAYER_PREFS"] = Path.GetTempFileName();
        start.EnvironmentVariables["FB_ACCOUNT"] = Guid.NewGuid().ToString("N") + "," + firstName + ",Tester," + firstName + "@example.com";
        process = Process.Start(start);
        process.OutputDataReceived += (sender, line) =>
        {
            lock (output)
            {
                output.AppendLine(line.Data);
            }
        };
        process.BeginOutputReadLine();
    }

    public string Output
    {
        get
        {
            lock (output)
            {
                return output.ToString();
            }
        }
    }

    public void Send(string command) => process.StandardInput.WriteLine(command);

    /// <summary>
    /// Signs in as a new player, goes to the menu and starts a search.
    /// </summary>
    public void SignInAndSearch()
    {
        Send("call LogInScene.LogIn");
        Assert.True(Poll("scene WelcomeScene"));
        Send("call WelcomeScene.GoToMenu");
        Assert.True(Poll("scene MenuScene"));
        Send("call MainPanel.PlayGame");
    }

    /// <summary>
    /// Asks for show until its answer holds the text.
    /// </summary>
    public bool Poll(string text, double seconds = 20)
    {
        DateTime end = DateTime.Now.AddSeconds(seconds);
        while (DateTime.Now < end)
        {
            int seen = Output.Length;
            Send("show");
            if (TestGame.Until(() => Output.Substring(seen).Contains(text), 2))
            {
                return true;
            }
        }
        return false;
    }

    public void Dispose()
    {
        try
        {
            process.StandardInput.Close();
            if (!process.WaitForExit(3000))
            {
                process.Kill();
            }
        }
        catch (InvalidOperationException)
        {
        }
    }
}
