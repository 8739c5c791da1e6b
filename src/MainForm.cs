/*
 * Shows the main window: a vertical list of notes fetched from the server set in the preferences,
 * with menu and toolbar commands to create notes, refresh the list and change preferences. Several
 * actions end by calling GetNotes on a worker thread: closing an editor, saving preferences,
 * deleting a note, Refresh or F5, and building the window. GetNotes clears the list and rebuilds
 * it from a fresh GET. It hands every control change back to the UI thread through InvokeAsync,
 * and a one-permit semaphore makes overlapping loads take turns. The static HttpClient is shared
 * with NoteEditor for its requests.
 */
using Eto.Drawing;
using Eto.Forms;
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace SimpleNotes
{
    public class MainForm : Form
    {
        /// <summary>
        /// One client for the whole process. Each request carries its own Authorization header,
        /// built from the preferences read at that moment, so changed credentials apply on the next
        /// request.
        /// </summary>
        public static HttpClient Client = new HttpClient();
        /// <summary>
        /// Holds one row per note; GetNotes is the only method that empties and fills it after the
        /// constructor sets it up.
        /// </summary>
        private Eto.Forms.StackLayout layout;
        public MainForm()
        {
            Icon = Eto.Drawing.Icon.FromResource("SimpleNotes.icon.ico", GetType().Assembly);
            Title = "SimpleNotes";
            MinimumSize = new Eto.Drawing.Size(320, 240);
            Size = new Eto.Drawing.Size(640, 480);
            layout = new Eto.Forms.StackLayout();
            layout.Orientation = Orientation.Vertical;
            this.Content = layout;
            Eto.Forms.Command createNoteCommand = new Eto.Forms.Command((sender, e) =>
            {
                // The editor saves through its own toolbar. The list reloads once the modal dialog
                // closes, whether or not anything was saved, so a newly saved note shows up.
                using (NoteEditor editor = new NoteEditor())
                {
                    editor.ShowModal(this);
                }
                // The load runs off the UI thread and isn't awaited, so the handler returns at
                // once and GetNotes posts its own control changes back.
                Task.Run(() => GetNotes()).ConfigureAwait(false);
            })
            {
                MenuText = "Create Note",
                ToolBarText = "Create Note"
            };

            Eto.Forms.Command refreshCommand = new Eto.Forms.Command((sender, e) =>
            {
                Task.Run(() => GetNotes()).ConfigureAwait(false);
            })
            {
                MenuText = "Refresh",
                ToolBarText = "Refresh",
                Shortcut = Keys.F5
            };
            Eto.Forms.Command quitCommand = new Eto.Forms.Command
            {
                MenuText = "Quit",
                Shortcut = Eto.Forms.Application.Instance.CommonModifier | Eto.Forms.Keys.Q
            };
            quitCommand.Executed += (sender, e) => Eto.Forms.Application.Instance.Quit();

            var aboutCommand = new Eto.Forms.Command { MenuText = "About..." };
            aboutCommand.Executed += (sender, e) => new Eto.Forms.AboutDialog(GetType().Assembly)
            {
                Logo = this.Icon,
                ProgramDescription = "A server backed note taking app\nServer Code: https://git.example/notesdev/simplenotesserver",
                Website = new Uri("https://simplenotes.example/")
            }.ShowDialog(this);

            var preferencesItem = new Eto.Forms.ButtonMenuItem { Text = "&Preferences..." };
            preferencesItem.Click += (sender, e) =>
            {
                using (PreferenceDialog dialog = new PreferenceDialog())
                {
                    // ShowModal returns the dialog's Result, which stays false unless Save was
                    // pressed, so closing the dialog any other way leaves the list as it is.
                    if (dialog.ShowModal(this))
                    {
                        Task.Run(() => GetNotes()).ConfigureAwait(false);
                    }
                }
            };

            // create menu
            Menu = new Eto.Forms.MenuBar
            {
                Items = {
                    // File submenu
                    new Eto.Forms.SubMenuItem { Text = "&File", Items = { createNoteCommand, refreshCommand } },
                },
                ApplicationItems =
                {
                    // application (OS X) or file menu (others)

                    preferencesItem,
                },
                QuitItem = quitCommand,
                AboutItem = aboutCommand
            };
            ToolBar = new ToolBar { Items = { createNoteCommand, refreshCommand } };
            // First load while the window is built; with incomplete preferences it only clears the
            // still empty list.
            Task.Run(() => GetNotes()).ConfigureAwait(false);
        }

        // One permit, so overlapping loads run one at a time and each clear is followed by its
        // own notes, not by another load's as well.
        private readonly System.Threading.SemaphoreSlim loading = new System.Threading.SemaphoreSlim(1, 1);
        /// <summary>
        /// Clears the list. Then, if the server URL, user name and password are all set, it GETs
        /// /api/note with Basic authentication and adds one row per returned note. Missing
        /// preferences, a non-success status, or a reply that is null or has Success false all
        /// leave the list empty. Nothing is caught here; the finally only gives back the permit.
        /// </summary>
        private async Task GetNotes()
        {
            await loading.WaitAsync();
            try
            {
                // Controls may only be changed on the UI thread, so the clear is sent there and
                // awaited, which keeps it ahead of the rows added below.
                await Eto.Forms.Application.Instance.InvokeAsync(() =>
                {
                    layout.Items.Clear();
                });
                PreferenceFile pref = PreferenceFile.GetPreferences();
                if (!pref.HasValue) return;
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, pref.ServerUrl.TrimEnd('/') + "/api/note");
                // Basic scheme: user name and password joined by a colon, UTF-8 encoded, then
                // Base64. Every request in these files builds the same header.
                request.Headers.Add("Authorization", "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(pref.Username + ":" + pref.Password)));
                var response = await Client.SendAsync(request);
                if (response.IsSuccessStatusCode)
                {
                    var cont = await response.Content.ReadAsStringAsync();
                    var notes = Newtonsoft.Json.JsonConvert.DeserializeObject<_NotesResponse>(cont);
                    if (notes != null && notes.Success)
                    {
                        // All rows for this load are built in one UI-thread call, after the whole
                        // reply has been parsed.
                        await Eto.Forms.Application.Instance.InvokeAsync(() =>
                        {
                            foreach (var note in notes.Notes)
                            {
                                var dyn = new Eto.Forms.DynamicLayout();
                                dyn.BeginVertical();
                                dyn.BeginHorizontal();
                                var btn = new Eto.Forms.LinkButton();
                                // Per-row flag for a pressed button. A mouse move while it is set
                                // starts a drag that copies the note body as plain text. The flag
                                // is cleared first, so one press starts at most one drag.
                                bool down = false;
                                btn.MouseDown += (sender, e) =>
                                {
                                    down = true;
                                };
                                btn.MouseUp += (sender, e) =>
                                {
                                    down = false;
                                };
                                btn.MouseMove += (sender, e) =>
                                {
                                    if (down)
                                    {
                                        down = false;
                                        var dataObject = new Eto.Forms.DataObject();
                                        var body = note.Body;
                                        // A blank or whitespace body gives nothing to drag, so no
                                        // drag starts.
                                        if (string.IsNullOrWhiteSpace(body)) return;
                                        dataObject.SetData(System.Text.Encoding.UTF8.GetBytes(body), "text/plain");
                                        this.DoDragDrop(dataObject, Eto.Forms.DragEffects.Copy);
                                    }
                                };
                                // Opens the editor with this note's title and id; the editor
                                // fetches the body itself. The list reloads after the editor
                                // closes.
                                btn.Click += (sender, e) =>
                                {
                                    using (NoteEditor editor = new NoteEditor(note.Title, note.Id))
                                    {
                                        editor.ShowModal(this);
                                    }
                                    Task.Run(() => GetNotes()).ConfigureAwait(false);
                                };
                                btn.Text = note.Title;
                                dyn.Add(btn, true, false);
                                // Asks first, with No as the default. On Yes it sends DELETE
                                // /api/note?id=… on a worker thread and then reloads. The reply's
                                // status isn't read, so the reload follows any reply.
                                dyn.Add(new Button((sender, e) =>
                                {
                                    if (MessageBox.Show("Delete Note " + note.Title + "?", MessageBoxButtons.YesNo, MessageBoxType.Question, MessageBoxDefaultButton.No) == DialogResult.Yes)
                                    {
                                        Task.Run(async () =>
                                        {
                                            // pref is the object read when this list was built, so
                                            // a delete goes to the server and credentials of that
                                            // load, even if the preferences were saved again
                                            // since.
                                            HttpRequestMessage request2 = new HttpRequestMessage(HttpMethod.Delete, string.Format("{0}/api/note?id={1}", pref.ServerUrl.TrimEnd('/'), note.Id));
                                            request2.Headers.Add("Authorization", "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(pref.Username + ":" + pref.Password)));
                                            var response2 = await Client.SendAsync(request2);
                                            response2.Dispose();
                                            // Awaited inside the delete task, so it waits its turn
                                            // on the semaphore like any other load.
                                            await GetNotes();
                                        }).ConfigureAwait(false);
                                    }
                                })
                                { Text = "Delete" });
                                dyn.EndHorizontal();
                                dyn.EndVertical();
                                // Stretch makes each row span the window width; the link was added
                                // with horizontal scaling, so it takes the spare space and Delete
                                // sits at the right.
                                var item = new StackLayoutItem { HorizontalAlignment = HorizontalAlignment.Stretch, Control = dyn };
                                this.layout.Items.Add(item);
                            }
                        });
                    }
                }
            }
            finally
            {
                // Released in finally, so an early return or a thrown error doesn't leave later
                // loads waiting forever.
                loading.Release();
            }
        }
    }
}
