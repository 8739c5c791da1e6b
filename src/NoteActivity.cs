/*
 * Edits a single note, loading it from the server when an id is given and posting it back when the
 * save menu item is chosen. OnCreate reads the saved endpoint and credentials, fetches the note
 * for a positive "note_id" extra and fills the title and body fields, then builds the Save
 * delegate that the menu handler starts. Save gathers the field text on the UI thread, POSTs the
 * note as JSON and keeps the id the server returns. The window title follows the title field as it
 * is edited.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Text;
using Android.Views;
using Android.Widget;
using Google.Android.Material.Button;
using AndroidX.AppCompat.App;
using Google.Android.Material.Color;
using AndroidX.AppCompat.Widget;
using AndroidX.SwipeRefreshLayout.Widget;
using Google.Android.Material.FloatingActionButton;
using AndroidX.RecyclerView.Widget;
using System.Threading.Tasks;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System;
using System.Text;
using System.Text.Json.Serialization;
using Google.Android.Material.TextField;

namespace SimpleNotes
{
    [Activity(Label = "@string/note_page", Theme = "@style/Theme.SimpleNotes")]
    public class NoteActivity : AppCompatActivity
    {
        public override bool OnCreateOptionsMenu(IMenu? menu)
        {
            MenuInflater.Inflate(Resource.Menu.note_menu, menu);
            return true;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // Save is assigned only at the end of OnCreate, after the note load has been awaited,
            // so choosing save before loading finishes does nothing.
            if (item.ItemId == Resource.Id.save_note && Save is not null)
            {
                // Runs on the thread pool without blocking the UI; Wait(0) returns at once.
                Task.Run(Save).Wait(0);
            }
            return base.OnOptionsItemSelected(item);
        }

        protected override async void OnCreate(Bundle? savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Apply dynamic colors as available
            DynamicColors.ApplyToActivityIfAvailable(this);

            SetContentView(Resource.Layout.activity_note);

            SetSupportActionBar(FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.note_toolbar));
            var (endpoint, username, password) = MainActivity.GetPrefs(this);

            var note_title = FindViewById<TextInputEditText>(Resource.Id.note_title);
            var note_body = FindViewById<TextInputEditText>(Resource.Id.note_body);

            if (note_title is null || note_body is null)
                return;


            // 0 marks a new note: the FAB path omits the extra, and GetLongExtra then returns its
            // default.
            long id = this.Intent?.GetLongExtra("note_id", 0) ?? 0;

            if (id > 0 && !(string.IsNullOrWhiteSpace(endpoint) || string.IsNullOrWhiteSpace(username) || string.IsNullOrWhiteSpace(password)))
            {
                var http = new HttpRequestMessage(HttpMethod.Get, $"{endpoint}/api/note?id={id}");
                http.Headers.Add("Authorization", "Basic " + Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(username + ":" + password)));
                // An unreachable server loads nothing, as a reply that is not OK does.
                HttpResponseMessage? response = null;
                try
                {
                    response = await MainActivity.Client.SendAsync(http);
                }
                catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException)
                {
                }
                // Only a 200 OK reply is read; a null body or a reply without a Note also leaves
                // the fields empty.
                var note = response?.StatusCode == System.Net.HttpStatusCode.OK
                    ? (await response.Content.ReadFromJsonAsync<_NoteResponse>())?.Note
                    : null;
                if (note is not null)
                {

                    note_title.Text = note.Title;
                    this.Title = note.Title;
                    note_body.Text = note.Body;
                }
            }

            // Attached after loading, so the title is set from the loaded note above and then
            // follows each edit.
            note_title.TextChanged += (sender, e) =>
            {
                this.Title = note_title.Text;
            };

            // Posts to /api/note with the same Basic header and takes the id from the note in the
            // reply. Returns 0 for a non-OK status or a reply with no note id, which Save treats
            // as not saved.
            async Task<long> SaveAsync(Note note)
            {
                var http = new HttpRequestMessage(HttpMethod.Post, endpoint + "/api/note");
                http.Headers.Add("Authorization", "Basic " + Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(username + ":" + password)));
                // Serializes the whole Note, including Id, which stays 0 until a load or an
                // earlier save has supplied one.
                http.Content = new StringContent(JsonSerializer.Serialize(note), new System.Net.Http.Headers.MediaTypeHeaderValue("application/json"));
                var response = await MainActivity.Client.SendAsync(http);
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    var id = (await response.Content.ReadFromJsonAsync<_NoteResponse>())?.Note?.Id;
                    return id ?? 0;
                }
                return 0;
            }

            Save = async () =>
            {


                Note note = new Note();
                note.Id = id;
                // Save runs on the thread pool, but view text must be read on the UI thread; the
                // TaskCompletionSource lets Save await that posted read before it sends anything.
                var fieldsRead = new TaskCompletionSource();
                this.RunOnUiThread(
                    () =>
                    {
                        note.Title = note_title?.Text ?? "";
                        note.Body = note_body?.Text ?? "";
                        fieldsRead.TrySetResult();
                    }
                );
                await fieldsRead.Task;
                if (!(string.IsNullOrWhiteSpace(endpoint) || string.IsNullOrWhiteSpace(username) || string.IsNullOrWhiteSpace(password)))
                {
                    // A returned id replaces the captured one, so a later save from this screen
                    // sends it. 0 means nothing was saved: the id stays and no toast is shown.
                    var savedId = await Task.Run(() => SaveAsync(note));
                    if (savedId > 0)
                    {
                        id = savedId;
                        // Toasts are shown from the UI thread, so the call is posted there.
                        RunOnUiThread(() =>
                        {
                            Android.Widget.Toast.MakeText(this, "Saved Note", Android.Widget.ToastLength.Long)?.Show();
                        });
                    }
                }


            };

        }

        /// <summary>
        /// Null until OnCreate finishes; the save menu handler checks for this.
        /// </summary>
        Func<Task>? Save;
    }
}
