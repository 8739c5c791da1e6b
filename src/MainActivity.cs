/*
 * Shows the list of notes fetched from the server and sends the user to the note editing and
 * settings screens. OnCreate wires a RecyclerView to a NoteAdapter, then defines a local fetch
 * routine that reads the saved endpoint and credentials, GETs /api/note with Basic authentication
 * and, on success, installs a fresh adapter on the UI thread. That routine runs at startup, on
 * pull-to-refresh and whenever a launched activity returns, and a one-slot semaphore makes those
 * runs take turns. NoteAdapter raises LaunchNote and DeleteNote with the tapped Note as sender and
 * its id as argument.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using Google.Android.Material.Color;
using AndroidX.AppCompat.Widget;
using AndroidX.SwipeRefreshLayout.Widget;
using Google.Android.Material.FloatingActionButton;
using AndroidX.RecyclerView.Widget;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System;
using System.Threading;

namespace SimpleNotes
{
    [Activity(Label = "@string/app_name", Theme = "@style/Theme.SimpleNotes", MainLauncher = true)]
    public class MainActivity : AppCompatActivity
    {
        /// <summary>
        /// Shared by this activity and NoteActivity for every request; each request sets its own
        /// Authorization header.
        /// </summary>
        public static readonly HttpClient Client = new HttpClient();

        /// <summary>
        /// Returns (endpoint, username, password) from the private "config" preferences, with ""
        /// for any missing value. Trailing slashes are trimmed so callers can append "/api/note": a
        /// stored "host/" becomes "host", giving "host/api/note". Callers treat any blank element
        /// as not configured and skip networking.
        /// </summary>
        public static (string, string, string) GetPrefs(Context ctx)
        {
            var preferences = ctx!.GetSharedPreferences("config", FileCreationMode.Private);
            if (preferences is { } p)
            {
                string endpoint = p.GetString("endpoint", "") ?? "";
                string username = p.GetString("username", "") ?? "";
                string password = p.GetString("password", "") ?? "";
                return (endpoint.TrimEnd('/'), username, password);
            }
            return ("", "", "");
        }

        public override bool OnCreateOptionsMenu(IMenu? menu)
        {
            MenuInflater.Inflate(Resource.Menu.menu_main, menu);
            return true;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Resource.Id.action_settings)
            {
                Intent intent = new Intent(this, typeof(SettingActivity));
                // Settings come back through OnActivityResult, which refetches the list, so a new
                // endpoint or new credentials take effect at once.
                StartActivityForResult(intent, 0);
            }
            return base.OnOptionsItemSelected(item);
        }

        protected override void OnCreate(Bundle? savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Apply dynamic colors as available
            DynamicColors.ApplyToActivityIfAvailable(this);

            SetContentView(Resource.Layout.activity_main);

            SetSupportActionBar(FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbar));

            var fab = FindViewById<FloatingActionButton>(Resource.Id.fab);
            var swipeRefreshLayout = FindViewById<SwipeRefreshLayout>(Resource.Id.swipeRefreshLayout);
            var recyclerView = FindViewById<RecyclerView>(Resource.Id.note_recycler_view);
            // If any of these views is missing the activity stays blank: no adapter, handlers or
            // fetch are set up.
            if (fab is null || swipeRefreshLayout is null || recyclerView is null)
                return;


            recyclerView.SetLayoutManager(new LinearLayoutManager(this));
            // An empty adapter shows nothing until the first successful fetch replaces it.
            recyclerView.SetAdapter(new NoteAdapter(new List<Note>()));

            fab.Click += (sender, e) =>
            {
                Intent intent = new Intent(this, typeof(NoteActivity));
                StartActivityForResult(intent, 0);
            };

            // Handler for NoteAdapter.LaunchNote: e is the note id, passed as the "note_id" extra
            // that NoteActivity reads to load an existing note; the FAB omits it, so NoteActivity
            // sees 0 and starts a new note.
            void launchNote(object? sender, long e)
            {
                Intent intent = new Intent(this, typeof(NoteActivity));
                intent.PutExtra("note_id", e);
                StartActivityForResult(intent, 0);
            }

            // Initial count 1 and maximum 1, so at most one fetch runs; a refresh arriving during
            // a startup or return fetch waits for it instead of overlapping.
            var loading = new SemaphoreSlim(1, 1);
            async Task items()
            {
                await loading.WaitAsync();
                try
                {
                    Console.WriteLine("ready to fetch");
                    // Preferences are read again on each fetch, so changed settings apply to the
                    // next run.
                    var (endpoint, username, password) = GetPrefs(base.BaseContext);

                    if (!(string.IsNullOrWhiteSpace(endpoint) || string.IsNullOrWhiteSpace(username) || string.IsNullOrWhiteSpace(password)))
                    {
                        var http = new HttpRequestMessage(HttpMethod.Get, endpoint + "/api/note");
                        // Basic authentication: "username:password" encoded as UTF-8, then Base64.
                        http.Headers.Add("Authorization", "Basic " + Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(username + ":" + password)));
                        var response = await Client.SendAsync(http);
                        if (response.IsSuccessStatusCode)
                        {
                            Console.WriteLine("Success status code");
                            // A null body or Success false leaves the current list as it is.
                            _NotesResponse? notes = await response.Content.ReadFromJsonAsync<_NotesResponse>();
                            Console.WriteLine($"{notes == null} {notes?.Success ?? false}");
                            if (notes != null && notes.Success)
                            {
                                // Handler for NoteAdapter.DeleteNote, declared inside the fetch so
                                // it captures this reply's notes and the endpoint and credentials
                                // used for it. The list changes only after the server answers with
                                // Success true.
                                void deleteNote(object? sender, long e)
                                {
                                    // Show the alert dialog to get a confirmation first, then send the delete request
                                    AndroidX.AppCompat.App.AlertDialog.Builder alert = new AndroidX.AppCompat.App.AlertDialog.Builder(this);
                                    alert.SetTitle("Delete Note?");
                                    alert.SetPositiveButton("Yes", async (sender2, e2) =>
                                    {
                                        var http = new HttpRequestMessage(HttpMethod.Delete, $"{endpoint}/api/note?id={e}");
                                        http.Headers.Add("Authorization", "Basic " + Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(username + ":" + password)));
                                        HttpResponseMessage response;
                                        try
                                        {
                                            response = await Client.SendAsync(http);
                                        }
                                        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException)
                                        {
                                            // The server could not be reached, so nothing was deleted.
                                            return;
                                        }
                                        if (response.IsSuccessStatusCode)
                                        {
                                            _SuccessResp? info = await response.Content.ReadFromJsonAsync<_SuccessResp>();
                                            if (info != null && info.Success)
                                            {
                                                // The sender is the Note the view holder passed in,
                                                // an element of notes.Notes because the adapter's
                                                // array was copied from that list.
                                                var note = sender as Note;
                                                if (note != null)
                                                {
                                                    notes.Notes.Remove(note);
                                                }
                                                // The adapter keeps its own array and does not see
                                                // removals from the list, so a new adapter is built
                                                // from the updated list with both handlers attached
                                                // again, deleteNote included, so later deletes keep
                                                // working. The work is posted because the awaited
                                                // request may resume off the UI thread.
                                                this.RunOnUiThread(() =>
                                                {
                                                    var adapter = new NoteAdapter(notes.Notes);
                                                    adapter.DeleteNote += deleteNote;
                                                    adapter.LaunchNote += launchNote;
                                                    recyclerView.SetAdapter(adapter);
                                                });
                                            }

                                        }
                                    });
                                    alert.SetNegativeButton("No", (sender2, e2) => { });
                                    alert.Create().Show();
                                }

                                // The fetch runs through Task.Run, so replacing the adapter is
                                // posted to the UI thread.
                                this.RunOnUiThread(
                                    () =>
                                    {
                                        var adapter = new NoteAdapter(notes.Notes);
                                        adapter.LaunchNote += launchNote;
                                        adapter.DeleteNote += deleteNote;
                                        recyclerView.SetAdapter(adapter);
                                    }
                                );
                            }
                        }
                    }
                }
                finally
                {
                    // Released in finally so a failed request or parse does not block later
                    // fetches.
                    loading.Release();
                }
            }

            // Kept in a field so OnActivityResult can rerun the same fetch.
            fItems = items;

            // The spinner is cleared once items has finished, whether or not anything was fetched
            // or the server could be reached.
            swipeRefreshLayout.Refresh += async (sender, e) =>
            {
                try
                {
                    await items();
                }
                catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException)
                {
                }
                this.RunOnUiThread(() =>
                {
                    swipeRefreshLayout.Refreshing = false;
                });
            };

            // Starts the first fetch on the thread pool; Wait(0) returns at once, so OnCreate does
            // not block on the network.
            Task.Run(items).Wait(0);

        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent? data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            // Any returning activity, whatever its request or result code, triggers a background
            // refetch, so saved notes or new settings show up in the list.
            if (fItems != null) Task.Run(fItems).Wait(0);
        }
        Func<Task>? fItems = null;
    }

    /// <summary>
    /// Binds a fixed snapshot of notes to note_item rows; showing a changed list needs a new
    /// adapter.
    /// </summary>
    class NoteAdapter : RecyclerView.Adapter
    {
        private Note[] notes;

        public event EventHandler<long>? LaunchNote;

        public event EventHandler<long> DeleteNote;

        public NoteAdapter(List<Note> notes)
        {
            // ToArray copies the list, so later changes to it reach neither ItemCount nor binding.
            this.notes = notes.ToArray();
        }

        /// <summary>
        /// The Note is passed as the sender so handlers can find it in their own list.
        /// </summary>
        public void InvokeDeleteNote(Note note, long id)
        {
            DeleteNote?.Invoke(note, id);
        }

        public void InvokeLaunchNote(Note note, long id)
        {
            LaunchNote?.Invoke(note, id);
        }

        public override int ItemCount => notes.Length;

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            if (holder is NoteViewHolder myHolder)
            {
                // Holders are reused across positions, so the holder's item is swapped here; its
                // click handlers read that field and so act on the row currently shown.
                myHolder.Item = this.notes[position];
            }
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            // attachToRoot is false because the RecyclerView attaches the row itself; parent
            // supplies only the layout parameters.
            var view = LayoutInflater.From(parent.Context)?.Inflate(Resource.Layout.note_item, parent, false);
            if (view is null) throw new Exception();
            return new NoteViewHolder(view, this);
        }

        public class NoteViewHolder : RecyclerView.ViewHolder
        {
            /// <summary>
            /// Starts as an empty Note so a click before the first bind still has an object to
            /// report.
            /// </summary>
            private Note item = new Note();
            private ImageButton imageButton;
            private TextView tv;

            public Note Item
            {
                set
                {
                    item = value;
                    if (tv != null)
                    {
                        tv.Text = item.Title;
                    }
                }
            }

            public NoteViewHolder(View itemView, NoteAdapter adapter) : base(itemView)
            {
                tv = itemView.FindViewById<TextView>(Resource.Id.listview_note_TextView);
                imageButton = itemView.FindViewById<ImageButton>(Resource.Id.delete_note);
                // Handlers are attached once per holder, not on each bind, and read item when
                // clicked.
                if (imageButton is not null)
                {
                    imageButton.Click += (sender, e) =>
                    {
                        adapter.InvokeDeleteNote(item, item.Id);
                    };
                }
                itemView.Click += (s, e) =>
                {
                    adapter.InvokeLaunchNote(item, item.Id);
                };
            }
        }
    }
}
