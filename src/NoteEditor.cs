/*
 * Dialog for writing one note: a title box above a body area, with a Save toolbar command. After
 * the dialog is shown, it fetches the body of the note with the given id. Save posts the title,
 * body and id as JSON to /api/note and keeps any id from the reply, so later saves send that id.
 * Network calls run on worker threads and return to the UI thread only to fill the body or show
 * the saved message.
 */
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace SimpleNotes
{
    class NoteEditor : Eto.Forms.Dialog
    {

        /// <summary>
        /// An empty name with id 0 is how the main window opens a new note. The Shown and Save
        /// handlers capture id, and Save may replace it.
        /// </summary>
        public NoteEditor(string noteName="",long id = 0)
        {
            Resizable = true;
            Title = string.IsNullOrWhiteSpace(noteName) ? "Create Note" : noteName;
            Size = new Eto.Drawing.Size(640, 480);
            var layout = new Eto.Forms.DynamicLayout();
            layout.BeginVertical();
            layout.BeginHorizontal();
            var noteTitle = new Eto.Forms.TextBox { Text=noteName, PlaceholderText = "Note Title" };
            noteTitle.TextChanged += (sender, e) =>
            {
                this.Title = string.IsNullOrWhiteSpace(noteTitle.Text) ? "Create Note" : noteTitle.Text;
            };
            var noteBody = new Eto.Forms.TextArea { Text = "" };

            layout.Add(noteTitle, true);
            layout.EndBeginHorizontal();
            layout.Add(noteBody, true, true);
            layout.EndHorizontal();
            layout.EndVertical();
            Content = layout;
            // The body isn't passed in, so it's loaded here after the dialog appears; the request
            // goes out even for id 0. Only a 200 reply holding a note sets the body, and such a
            // reply replaces anything typed before it arrived.
            this.Shown += (sender, e) => Task.Run(async () =>
            {
                PreferenceFile pref = PreferenceFile.GetPreferences();
                if (!pref.HasValue) return;
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, string.Format("{0}/api/note?id={1}", pref.ServerUrl.TrimEnd('/'), id));
                request.Headers.Add("Authorization", "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(pref.Username + ":" + pref.Password)));
                var response = await MainForm.Client.SendAsync(request);
                Note note = response.StatusCode==System.Net.HttpStatusCode.OK ? Newtonsoft.Json.JsonConvert.DeserializeObject<_NoteResponse>(await response.Content.ReadAsStringAsync())?.Note : null;
                await Eto.Forms.Application.Instance.InvokeAsync(() =>
                {
                    if (note != null)
                        noteBody.Text = note.Body;

                });
            }).ConfigureAwait(false);
            this.ToolBar = new Eto.Forms.ToolBar { Items = { new Eto.Forms.Command((sender, e) =>
            {
                // Title and body are read here on the UI thread, before the worker starts, because
                // the worker must not touch controls.
                Note note = new Note();
                note.Id = id;
                note.Title = noteTitle.Text;
                note.Body = noteBody.Text;
                PreferenceFile pref = PreferenceFile.GetPreferences();
                if (pref.HasValue)
                {
                    Task.Run(async () =>
                    {
                        HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, pref.ServerUrl.TrimEnd('/') + "/api/note");
                        request.Headers.Add("Authorization", "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(pref.Username + ":" + pref.Password)));
                        request.Content = new StringContent(JsonConvert.SerializeObject(note),Encoding.UTF8,"application/json");
                        var result = await MainForm.Client.SendAsync(request);
                        // Only a 200 reply counts as saved; any other status shows nothing.
                        if (result.StatusCode == System.Net.HttpStatusCode.OK)
                        {
                            var saved = JsonConvert.DeserializeObject<_NoteResponse>(await result.Content.ReadAsStringAsync());
                            // Keeps the id the server returns, if any. A new note saved with id 0
                            // and answered with id 17 is sent with 17 on the next Save.
                            id = saved?.Note?.Id ?? id;
                            await Eto.Forms.Application.Instance.InvokeAsync(() =>
                            {
                                Eto.Forms.MessageBox.Show("Saved note", Eto.Forms.MessageBoxType.Information);
                            });
                        }
                    }).ConfigureAwait(false);
                }
            }) { ToolBarText = "Save" } } };
        }
    }
}
