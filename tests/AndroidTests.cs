using System.Net;
using System.Net.Sockets;

namespace SimpleNotes.Tests;

/// <summary>The Android app's jobs, from MainActivity started by the stand-in host against the server stand-in.</summary>
public class AndroidTests : IDisposable
{
    readonly Server server = new();
    readonly App app = new("android", "SimpleNotes.Android.dll");

    /// <summary>
    /// Opens settings from the list's menu, fills the endpoint, username and password fields by
    /// view id, and clicks save. Checking for the Settings screen first keeps the type commands
    /// from landing on the list screen. The password parameter lets ABlankSettingSendsNoRequest
    /// save an empty one.
    /// </summary>
    void Settings(string endpoint, string password = "secret")
    {
        app.Send("menu action_settings");
        app.Screen(["[screen] Settings"]);
        app.Send($"type settings_endpoint {endpoint}");
        app.Send("type settings_username alice");
        app.Send($"type settings_password {password}");
        app.Send("click settings_button");
    }

    public void Dispose()
    {
        app.Dispose();
        server.Dispose();
    }

    [Fact]
    public void TheListShowsEachNoteOnceTheSettingsAreSavedWithATrailingSlash()
    {
        server.Add("First", "one");
        server.Add("Second", "two");
        // Before settings are saved, the recycler shows no rows. Rows carry a two-space indent
        // because Host.Print indents the children of a RecyclerView.
        app.Screen(["[screen] SimpleNotes", "note_recycler_view"]);
        // Even with a trailing slash on the endpoint, each note must appear exactly once.
        Settings(server.Url + "/");
        app.Screen(["[screen] SimpleNotes", "  listview_note_TextView: First", "  listview_note_TextView: Second"]);
    }

    [Fact]
    public void PullingTheListFetchesItAgainAndStopsTheSpinner()
    {
        server.Add("Early", "");
        Settings(server.Url);
        app.Screen(["  listview_note_TextView: Early"]);
        server.Add("Late", "");
        // Pull sets Refreshing to true. The bare swipeRefreshLayout line, without the (refreshing)
        // suffix that Print adds, shows the app switched it off again after fetching Late.
        app.Send("pull swipeRefreshLayout");
        app.Screen(["  listview_note_TextView: Late", "swipeRefreshLayout"]);
    }

    [Fact]
    public void TheFloatingButtonCreatesANoteAndTheListHoldsItOnReturn()
    {
        Settings(server.Url);
        app.Screen(["[screen] SimpleNotes"]);
        app.Send("click fab");
        app.Screen(["[screen] Note", "note_title: ", "note_body: ", "menu save_note: Save"]);
        app.Send("type note_title Groceries");
        app.Send("type note_body eggs");
        app.Send("menu save_note");
        // Waiting for the toast before reading the server's notes gives the save time to arrive.
        app.WaitFor("[toast] Saved Note");
        var note = Assert.Single(server.Notes());
        Assert.Equal(("Groceries", "eggs"), (note.Title, note.Body));
        // Back finishes the note screen, and the host then gives the list OnActivityResult with
        // Canceled. The new row must appear after that.
        app.Send("back");
        app.Screen(["[screen] SimpleNotes", "  listview_note_TextView: Groceries"]);
    }

    [Fact]
    public void TappingARowOpensItsNoteAndSaveUpdatesTheSameNote()
    {
        var note = server.Add("Plan", "draft");
        Settings(server.Url);
        app.Screen(["  listview_note_TextView: Plan"]);
        app.Send("click listview_note_TextView");
        app.Screen(["[screen] Plan", "note_title: Plan", "note_body: draft"]);
        app.Send("type note_title Final plan");
        // The screen title follows the note title; it changes as soon as the title field is typed.
        app.Screen(["[screen] Final plan"]);
        app.Send("menu save_note");
        app.WaitFor("[toast] Saved Note");
        var saved = Assert.Single(server.Notes());
        // The unchanged Id shows that the save updated the existing note rather than adding a
        // second one.
        Assert.Equal((note.Id, "Final plan", "draft"), (saved.Id, saved.Title, saved.Body));
        // Once the note is deleted elsewhere the server rejects each save: no toast, and no new note.
        server.Delete(note.Id);
        // Only lines printed from mark onward are checked for a toast. The one-second sleep gives
        // both saves time to fail.
        var mark = app.Count;
        app.Send("menu save_note");
        app.Send("menu save_note");
        Thread.Sleep(1000);
        Assert.False(app.Printed("[toast]", mark));
        Assert.Empty(server.Notes());
    }

    [Fact]
    public void AnUnreachableServerStopsTheSpinnerAndLeavesANoteBlankAndTheAppRunning()
    {
        server.Add("Plan", "draft");
        Settings(server.Url);
        app.Screen(["  listview_note_TextView: Plan"]);
        // Once the server is gone, every request fails. The pull must still end with the spinner
        // off and the list unchanged, a delete confirmed with Yes must leave the app running, and
        // opening the row must give a blank note.
        server.Dispose();
        app.Send("pull swipeRefreshLayout");
        app.Screen(["swipeRefreshLayout", "  listview_note_TextView: Plan"]);
        app.Send("click delete_note");
        app.WaitFor("[dialog] Delete Note?: Yes No");
        app.Send("press Yes");
        app.Send("click listview_note_TextView");
        app.Screen(["[screen] Note", "note_title: ", "note_body: "]);
    }

    [Fact]
    public void ARowsDeleteButtonAsksFirstAndOnlyYesDeletes()
    {
        server.Add("Keep", "");
        server.Add("Drop", "");
        Settings(server.Url);
        app.Screen(["  listview_note_TextView: Drop"]);
        // The trailing number picks the second delete_note view in layout order, which is Drop's
        // row; that delete is declined with No. Afterwards, the first one, Keep's, is confirmed
        // with Yes.
        app.Send("click delete_note 2");
        app.WaitFor("[dialog] Delete Note?: Yes No");
        app.Send("press No");
        var mark = app.Count;
        app.Send("click delete_note 1");
        // Passing mark keeps the first dialog's line from satisfying this wait.
        app.WaitFor("[dialog] Delete Note?: Yes No", mark);
        app.Send("press Yes");
        app.Screen(["  listview_note_TextView: Drop"], "  listview_note_TextView: Keep");
        Assert.Equal("Drop", Assert.Single(server.Notes()).Title);
    }

    [Fact]
    public void SettingsShowTheSavedValuesAndSaveClosesTheScreen()
    {
        Settings(server.Url);
        app.Screen(["[screen] SimpleNotes"]);
        // Reopening settings must show the values just saved, including the password.
        app.Send("menu action_settings");
        app.Screen(["[screen] Settings", $"settings_endpoint: {server.Url}", "settings_username: alice", "settings_password: secret"]);
    }

    [Fact]
    public void ABlankSettingSendsNoRequest()
    {
        // Port 0 lets the operating system pick a free port. The listener never accepts, so
        // Pending turns true only if the app opens a connection.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        // With an empty password, neither the pull nor the save may reach the listener. The save
        // must still retitle the screen to Lost.
        Settings($"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}", "");
        app.Screen(["[screen] SimpleNotes"]);
        app.Send("pull swipeRefreshLayout");
        app.Send("click fab");
        app.Screen(["[screen] Note"]);
        app.Send("type note_title Lost");
        app.Send("menu save_note");
        app.Screen(["[screen] Lost"]);
        Thread.Sleep(1000);
        Assert.False(listener.Pending());
        listener.Stop();
    }
}
