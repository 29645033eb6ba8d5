using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;

// Runs the server stand-in and the example host in processes of their own, as a player would: the game
// keeps static state, as a Unity game does.
public sealed class Proc : IDisposable
{
    private readonly Process process;
    private readonly StringBuilder output = new StringBuilder();

    // locale: the device's locale (LC_ALL), e.g. de_DE.UTF-8; the machine's unless given.
    public Proc(string dll, string args, string locale = null)
    {
        var info = new ProcessStartInfo("dotnet", "\"" + dll + "\" " + args)
        {
            RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true,
            StandardOutputEncoding = Encoding.UTF8, StandardErrorEncoding = Encoding.UTF8
        };
        if (locale != null)
        {
            info.Environment["LC_ALL"] = locale;
        }
        process = new Process { StartInfo = info };
        process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (output) output.AppendLine(e.Data); };
        process.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (output) output.AppendLine(e.Data); };
        process.Start();
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
    }

    public string Output
    {
        get { lock (output) return output.ToString(); }
    }

    // Waits until the output holds text (after from, an offset into the output); fails with the output if it never does.
    public int WaitFor(string text, int from = 0, int seconds = 30)
    {
        var end = DateTime.Now.AddSeconds(seconds);
        while (DateTime.Now < end)
        {
            var at = Output.IndexOf(text, from, StringComparison.Ordinal);
            if (at >= 0)
            {
                return at + text.Length;
            }
            Thread.Sleep(50);
        }
        throw new TimeoutException("no \"" + text + "\" in:\n" + Output);
    }

    public void Send(params string[] lines)
    {
        foreach (var line in lines)
        {
            process.StandardInput.WriteLine(line);
        }
        process.StandardInput.Flush();
    }

    // Closes the input (the host quits once it has run every command) and waits for the exit.
    public string Finish(int seconds = 120)
    {
        process.StandardInput.Close();
        if (!process.WaitForExit(seconds * 1000))
        {
            process.Kill(true);
        }
        process.WaitForExit();
        return Output;
    }

    public void Dispose()
    {
        if (!process.HasExited)
        {
            process.Kill(true);
            process.WaitForExit();
        }
        process.Dispose();
    }
}

public sealed class Server : IDisposable
{
    public readonly string Url;
    private readonly string args;
    public Proc Proc;

    public Server(string args = "")
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        Url = "http://127.0.0.1:" + ((IPEndPoint) listener.LocalEndpoint).Port;
        listener.Stop();
        this.args = args;
        Start();
    }

    public string Output => Proc.Output;

    public void Start()
    {
        Proc = new Proc(GameRun.Bin("stubs/Server", "Server.dll"), "--urls " + Url + " " + args);
        Proc.WaitFor("listening");
    }

    public void Dispose() => Proc.Dispose();
}

public static class GameRun
{
    private static readonly string Root = FindRoot();

    public static readonly List<Question> Questions =
        JsonConvert.DeserializeObject<List<Question>>(File.ReadAllText(Path.Combine(Root, "src/Resources/MusicTables.json")));

    // From a new player's first start to the answer page: the cold splash ad, the novice red packet and the
    // sign-in closed.
    public const string ToAnswerPage = "wait 3\nclick NoviceRedPage.CloseBtnOnclick\nwait 1.5\nclick SignPage.CloseOnclick\nwait 1.5";

    public static string Bin(string project, string dll)
    {
        var config = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar)).Parent.Name;
        return Path.Combine(Root, project, "bin", config, "net10.0", dll);
    }

    public static string NewDataFolder() => Directory.CreateTempSubdirectory("game-data").FullName;

    // Starts the example host against server, on a data folder (a new one unless given).
    public static Proc Start(Server server, string data = null, string locale = null)
    {
        return new Proc(Bin("host", "Host.dll"), "--server " + server.Url + " --data \"" + (data ?? NewDataFolder()) + "\"", locale);
    }

    // Runs the host through the commands (one a line, as typed) and returns all that it printed.
    public static string Play(Server server, string data, params string[] commands)
    {
        using (var game = Start(server, data))
        {
            game.Send(commands);
            return game.Finish();
        }
    }

    // The host's command that clicks the right (or the wrong) answer of the question of that level.
    public static string Answer(int level, bool right = true)
    {
        var position = Questions[level].answerId;
        return "click AnswerItem" + (right ? position : 3 - position) + ".AnswerOnclick";
    }

    private static string FindRoot()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(dir.FullName, "Game.slnx")))
        {
            dir = dir.Parent;
        }
        return dir.FullName;
    }

    public class Question
    {
        public int question_id;
        public string answer;
        public string error_answer;
        public int answerId;
    }
}
