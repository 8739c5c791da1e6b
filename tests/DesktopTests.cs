/*
 * Drives the desktop program as its own process by writing text commands to its input and checking
 * the screens and messages it prints, then checks what the notes server actually holds. Each test
 * first seeds notes over HTTP through Server, writes a preferences file into a fresh temporary
 * directory and starts the App. It then alternates Send with Screen or WaitFor, which poll the
 * printed output until a match appears. Dispose kills the program before the server so the program
 * never outlives its server.
 */
using System.Net;
using System.Net.Sockets;

namespace SimpleNotes.Tests;

/// <summary>The desktop program's jobs, from its start on the stand-in platform against the server stand-in.</summary>
public class DesktopTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every test gets its own server on its own port
    /// with no notes left over.
    /// </summary>
    readonly Server server = new();
    /// <summary>
    /// Handed to App as XDG_CONFIG_HOME, so the program reads and writes simplenotesconfig.json
    /// here and not in the user's real config.
    /// </summary>
    readonly string config = Directory.CreateTempSubdirectory().FullName;
    /// <summary>
    /// Kept in a field so Dispose can kill whichever program was started, including the one the
    /// preferences test constructs by hand.
    /// </summary>
    App? app;

    App Start(string? url = null, string password = "secret")
    {
        // The $$ raw string keeps single braces as literal JSON and only interpolates inside
        // double braces; the default password matches the server's account.
        File.WriteAllText(Path.Combine(config, "simplenotesconfig.json"),
            $$"""{"url":"{{url ?? server.Url}}","username":"alice","password":"{{password}}"}""");
        return app = new App("desktop", "SimpleNotes.dll", config: config);
    }

    public void Dispose()
    {
        // Null when a test fails before starting the program.
        app?.Dispose();
        server.Dispose();
    }

    [Fact]
    public void ListsTheServersNotesAtStart()
    {
        server.Add("First", "one");
        server.Add("Second", "two");
        Start().Screen(["LinkButton: First", "LinkButton: Second", "Button: Delete"]);
    }

    [Fact]
    public void RefreshFromTheToolbarAndTheF5MenuItemListsTheNotesAgain()
    {
        server.Add("Early", "");
        var app = Start();
        app.Screen(["LinkButton: Early", "MenuItem: Refresh (F5)"]);
        server.Add("Late", "");
        app.Send("click Refresh");
        app.Screen(["LinkButton: Late"]);
        server.Add("Later", "");
        // The trailing number selects the second control labelled Refresh, so both refresh entry
        // points are exercised.
        app.Send("click Refresh 2");
        app.Screen(["LinkButton: Later"]);
        // Two loads that overlap still show each note once.
        app.Send("click Refresh");
        app.Send("click Refresh");
        // Gives both overlapping loads time to finish before the list is counted.
        Thread.Sleep(1000);
        // This Assert.Single overload passes only if the screen holds exactly one line equal to
        // the given one, so a duplicated entry fails.
        Assert.Single(app.Screen(["LinkButton: Later"]), "LinkButton: Later");
    }

    [Fact]
    public void CreateNoteStoresANewNoteAndTheListShowsIt()
    {
        var app = Start();
        app.Send("click Create Note");
        app.Screen(["[window] Create Note", "ToolItem: Save"]);
        // The number picks the input field in screen order: 1 is the title, 2 the body.
        app.Send("type 1 Shopping");
        app.Send("type 2 milk");
        app.Screen(["[window] Shopping"]);
        app.Send("click Save");
        app.WaitFor("[message] Saved note");
        app.Send("press OK");
        // Closing the note window returns to the main window, whose list must already include the
        // new note.
        app.Send("close");
        app.Screen(["[window] SimpleNotes", "LinkButton: Shopping"]);
        var note = Assert.Single(server.Notes());
        Assert.Equal(("Shopping", "milk"), (note.Title, note.Body));
    }

    [Fact]
    public void ANotesLinkOpensItWithItsBodyAndSaveUpdatesTheSameNote()
    {
        var note = server.Add("Plan", "draft");
        var app = Start();
        app.Screen(["LinkButton: Plan"]);
        app.Send("click Plan");
        app.Screen(["[window] Plan", "TextBox: Plan", "TextArea: draft"]);
        app.Send("type 2 final");
        app.Send("click Save");
        app.WaitFor("[message] Saved note");
        var saved = Assert.Single(server.Notes());
        // The unchanged Id proves Save updated the existing note and did not create a second one.
        Assert.Equal((note.Id, "Plan", "final"), (saved.Id, saved.Title, saved.Body));
    }

    [Fact]
    public void DeleteAsksFirstAndOnlyYesDeletes()
    {
        server.Add("Keep", "");
        server.Add("Drop", "");
        var app = Start();
        app.Screen(["LinkButton: Drop"]);
        // Delete 2 is the button beside Drop, the second note added; answering No must leave both
        // notes in place.
        app.Send("click Delete 2");
        app.WaitFor("[message] Delete Note Drop?");
        app.Send("press No");
        app.Send("click Delete 1");
        app.WaitFor("[message] Delete Note Keep?");
        app.Send("press Yes");
        app.Screen(["LinkButton: Drop"], "LinkButton: Keep");
        Assert.Equal("Drop", Assert.Single(server.Notes()).Title);
    }

    [Fact]
    public void PreferencesAreSavedAndTheListReloadsFromAUrlWithATrailingSlash()
    {
        server.Add("Remote", "");
        // An empty preferences file counts as blank preferences.
        File.WriteAllText(Path.Combine(config, "simplenotesconfig.json"), "");
        // Constructed directly because Start would overwrite the empty file; assigning this.app
        // lets Dispose kill it.
        var app = this.app = new App("desktop", "SimpleNotes.dll", config: config);
        app.Send("click Preferences...");
        app.Screen(["[window] Preferences", "TextBox: ", "PasswordBox: "]);
        app.Send($"type 1 {server.Url}/");
        app.Send("type 2 alice");
        app.Send("type 3 secret");
        app.Send("click Save");
        app.Screen(["[window] SimpleNotes", "LinkButton: Remote"]);
        Assert.Contains($"\"url\":\"{server.Url}/\"", File.ReadAllText(Path.Combine(config, "simplenotesconfig.json")));
        app.Send("click Preferences...");
        app.Screen(["[window] Preferences", $"TextBox: {server.Url}/", "TextBox: alice", "PasswordBox: secret"]);
    }

    [Fact]
    public void ABlankPreferenceSendsNoRequest()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        // The listener holds a loopback port that nothing serves, and the password is a single
        // space, which the program must treat as blank.
        var app = Start($"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}", " ");
        app.Send("click Refresh");
        app.Send("click Create Note");
        app.Send("type 1 Lost");
        app.Send("click Save");
        // The note window stays open because no save went through.
        app.Screen(["[window] Lost"]);
        Thread.Sleep(1000);
        // Pending stays false unless a client tried to connect, so any request attempt would fail
        // the test.
        Assert.False(listener.Pending());
        listener.Stop();
    }

    [Fact]
    public void AboutShowsTheNameVersionDescriptionAndWebsite()
    {
        var app = Start();
        app.Send("click About...");
        app.WaitFor("[about] SimpleNotes 1.0.0.0: A server backed note taking app");
        app.WaitFor("https://simplenotes.example/");
    }

    [Fact]
    public void QuitEndsTheProgram()
    {
        var app = Start();
        app.Send("click Quit");
        Assert.True(app.Exited());
    }

    [Fact]
    public void DraggingALinkHandsOnItsBodyAndABlankBodyStartsNoDrag()
    {
        server.Add("Blank", " ");
        server.Add("Full", "the body");
        var app = Start();
        app.Screen(["LinkButton: Full"]);
        // Later searches start from here, so output printed before the drags cannot match.
        var mark = app.Count;
        app.Send("drag Blank");
        app.Send("drag Full");
        // The first drag line printed after the mark must be the one carrying Full's body, so
        // dragging Blank printed no drag line.
        Assert.Equal(app.WaitFor("[drag]", mark), app.WaitFor("[drag] text/plain: the body", mark));
    }
}
