// Stand-in for the notes server: the HTTP API that both front ends call, with Basic authentication
// against --user and --password, keeping the notes in memory for the run.
using System.Text;

string Option(string name) => args[Array.IndexOf(args, name) + 1];
var expected = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(Option("--user") + ":" + Option("--password")));
var notes = new SortedDictionary<long, Note>();
long nextId = 1;

var app = WebApplication.CreateBuilder(args).Build();
app.Use(async (context, next) =>
{
    if (context.Request.Headers.Authorization == expected) await next();
    else context.Response.StatusCode = StatusCodes.Status401Unauthorized;
});
var failure = new { success = false };
app.MapGet("/api/note", (long? id) =>
{
    lock (notes)
    {
        if (id is null) return Results.Ok(new { success = true, notes = notes.Values.ToList() });
        return notes.TryGetValue(id.Value, out var note) ? Results.Ok(new { success = true, note }) : Results.NotFound(failure);
    }
});
app.MapPost("/api/note", (Note note) =>
{
    lock (notes)
    {
        if (note.Id == 0) note.Id = nextId++;
        else if (!notes.ContainsKey(note.Id)) return Results.NotFound(failure);
        notes[note.Id] = note;
        return Results.Ok(new { success = true, note });
    }
});
app.MapDelete("/api/note", (long id) =>
{
    lock (notes) return notes.Remove(id) ? Results.Ok(new { success = true }) : Results.NotFound(failure);
});
app.Run();

class Note
{
    public long Id { get; set; }
    public string? Title { get; set; }
    public string? Body { get; set; }
}
