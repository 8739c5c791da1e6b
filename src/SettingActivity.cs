/*
 * Shows a settings screen that prefills three text fields with the endpoint, username and password
 * stored in the private "config" shared preferences, then saves the fields back and closes when
 * the button is pressed. OnCreate does all of this: it inflates the layout, finds the views, reads
 * the stored values and wires the click handler.
 */
using System;
using Android.OS;
using Google.Android.Material.Color;
using Google.Android.Material.TextField;
using AndroidX.AppCompat.Widget;
using AndroidX.AppCompat.App;
using Android.App;
using Android.Content;
using Android.Widget;

namespace SimpleNotes {
    [Activity(Label = "@string/settings_page", MainLauncher = false, Theme = "@style/Theme.SimpleNotes")]
    public class SettingActivity : AppCompatActivity {
        protected override void OnCreate(Bundle? savedInstanceState) {
            base.OnCreate(savedInstanceState);
            DynamicColors.ApplyToActivityIfAvailable(this);
            SetContentView(Resource.Layout.settings_activity);

            SetSupportActionBar(FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbar));

            var settings_endpoint = FindViewById<TextInputEditText>(Resource.Id.settings_endpoint);
            var settings_username = FindViewById<TextInputEditText>(Resource.Id.settings_username);
            var settings_password = FindViewById<TextInputEditText>(Resource.Id.settings_password);
            var settings_button = FindViewById<Button>(Resource.Id.settings_button);

            // If any view is missing, the method returns before reading preferences, so no prefill
            // happens and no click handler is attached.
            if (settings_endpoint is null || settings_username is null || settings_password is null || settings_button is null) {
                return;
            }

            ISharedPreferences? config = GetSharedPreferences("config", FileCreationMode.Private);
            if (config is null) {
                return;
            }

            // Absent keys fall back to "", so each value is treated as non-null.
            String endpoint = config.GetString("endpoint", "")!;
            String username = config.GetString("username", "")!;
            String password = config.GetString("password", "")!;

            // Blank or whitespace-only stored values are skipped, leaving the layout's own field
            // text in place.
            if (!String.IsNullOrWhiteSpace(endpoint)) {
                settings_endpoint.Text = endpoint;
            }
            if (!String.IsNullOrWhiteSpace(username)) {
                settings_username.Text = username;
            }
            if (!String.IsNullOrWhiteSpace(password)) {
                settings_password.Text = password;
            }

            // Commit writes synchronously before Finish closes the screen; if Edit returns null,
            // the chain stops and nothing is saved, but Finish still runs.
            settings_button.Click += (object? sender, EventArgs e) => {
                config!.Edit()
                    ?.PutString("endpoint", settings_endpoint.Text)
                    ?.PutString("username", settings_username.Text)
                    ?.PutString("password", settings_password.Text)
                    ?.Commit();
                Finish();
            };
        }
    }
}
