/*
 * Runs programs of the repository as child processes through dotnet, gathers every line they print
 * into a shared list under a lock, and lets tests poll that list. WaitFor, Screen and the nested
 * calls inside Screen all go through Until, which retries every 20 milliseconds for up to 20
 * seconds. Server starts the notes server on a free loopback port with one account and talks to it
 * with an HttpClient that sends Basic credentials, so tests can seed and read notes directly.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Net.Sockets;
using System.Text;

namespace SimpleNotes.Tests;

/// <summary>A program of this repository run as its own process, as the README starts it.</summary>
class App : IDisposable
{
    /// <summary>
    /// The trailing slash is trimmed so Parent and Name give real folder names.
    /// </summary>
    static readonly DirectoryInfo Bin = new(AppContext.BaseDirectory.TrimEnd('/'));
    /// <summary>
    /// Four levels up from the output folder, for example root/tests/bin/Debug/target back to root.
    /// </summary>
    static readonly string Root = Bin.Parent!.Parent!.Parent!.Parent!.FullName;
    readonly Process process;
    readonly List<string> lines = new();

    public App(string project, string assembly, string arguments = "", string? config = null)
    {
        // Reuses the test build's configuration and target folder names, so the program is run
        // from the matching build of the given project.
        var start = new ProcessStartInfo("dotnet", $"{Path.Combine(Root, project, "bin", Bin.Parent!.Name, Bin.Name, assembly)} {arguments}")
        { RedirectStandardInput = true, RedirectStandardOutput = true };
        if (config != null) start.Environment["XDG_CONFIG_HOME"] = config;
        process = Process.Start(start)!;
        // The handler runs on another thread, hence the lock; a null Data marks the end of the
        // stream and is skipped. It is attached before BeginOutputReadLine so no line is missed.
        process.OutputDataReceived += (_, e) => { lock (lines) if (e.Data != null) lines.Add(e.Data); };
        process.BeginOutputReadLine();
    }

    public int Count { get { lock (lines) return lines.Count; } }

    public void Send(string command) => process.StandardInput.WriteLine(command);

    /// <summary>Waits for a printed line that contains text, from line number from on, and returns its number.</summary>
    public int WaitFor(string text, int from = 0) => Until(() =>
    {
        // FindIndex gives -1 while no line matches, which Until treats as not yet found.
        lock (lines) return lines.FindIndex(from, l => l.Contains(text));
    }, $"no line with {text}");

    /// <summary>Sends show until the screen it prints holds every line of expected and none of absent.</summary>
    public List<string> Screen(string[] expected, params string[] absent) => Until(() =>
    {
        // Lines printed before this show request are ignored.
        var mark = Count;
        Send("show");
        // A screen starts at the first [window] or [screen] header line after the request and ends
        // at the next empty line.
        var end = Until(() => { lock (lines) return lines.FindIndex(mark, l => l.StartsWith("[window]") || l.StartsWith("[screen]")); }, "no screen");
        Until(() => { lock (lines) return lines.FindIndex(end, l => l == ""); }, "no end of screen");
        List<string> screen;
        lock (lines) screen = lines.Skip(end).TakeWhile(l => l != "").ToList();
        if (expected.All(screen.Contains) && !absent.Any(screen.Contains)) return screen;
        Thread.Sleep(100);
        // Null makes the outer Until send show again after this extra 100 ms pause, until the
        // screen matches or 20 seconds pass.
        return null;
    }, $"no screen with {string.Join(", ", expected)} and without {string.Join(", ", absent)}")!;

    /// <summary>Whether a printed line from line number from on contains text.</summary>
    public bool Printed(string text, int from) { lock (lines) return lines.Skip(from).Any(l => l.Contains(text)); }

    /// <summary>
    /// False when the process is still running after 15 seconds.
    /// </summary>
    public bool Exited() => process.WaitForExit(15000);

    static T Until<T>(Func<T> attempt, string failure)
    {
        var deadline = DateTime.UtcNow.AddSeconds(20);
        for (var result = attempt(); DateTime.UtcNow < deadline; result = attempt())
        {
            // A non-null reference or any int other than -1 counts as success.
            if (result is not (null or -1)) return result;
            Thread.Sleep(20);
        }
        throw new Xunit.Sdk.XunitException(failure);
    }

    public void Dispose()
    {
        // Kills the whole process tree, not just the dotnet host.
        process.Kill(true);
        process.WaitForExit();
    }

    public static int FreePort()
    {
        // Port 0 lets the operating system choose a free port; it is released at once so the
        // server can bind it.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }
}

/// <summary>The notes server stand-in on a free port of 127.0.0.1, with the user alice and the password secret.</summary>
class Server : IDisposable
{
    public readonly string Url = $"http://127.0.0.1:{App.FreePort()}";
    readonly App program;
    readonly HttpClient client = new();

    public Server()
    {
        program = new App("stubs/server", "NotesServer.dll", $"--urls {Url} --user alice --password secret");
        // Blocks until the server reports it is listening, so seeding requests do not race its
        // startup.
        program.WaitFor("Now listening on");
        client.BaseAddress = new Uri(Url);
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes("alice:secret")));
    }

    /// <summary>
    /// Blocks on the HTTP calls and returns the note as the server stored it, including the Id it
    /// assigned.
    /// </summary>
    public Note Add(string title, string body) =>
        client.PostAsJsonAsync("/api/note", new Note { Title = title, Body = body }).Result.Content.ReadFromJsonAsync<_NoteResponse>().Result!.Note;

    public void Delete(long id) => client.DeleteAsync($"/api/note?id={id}").Wait();

    public List<Note> Notes() => client.GetFromJsonAsync<_NotesResponse>("/api/note").Result!.Notes;

    public void Dispose() => program.Dispose();
}
