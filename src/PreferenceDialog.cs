/*
 * Dialog for editing the server URL, user name and password, prefilled from the stored
 * preferences. Its bool result starts false and becomes true only when Save writes the file and
 * closes. The main window uses that result to decide whether to reload.
 */
using Eto.Drawing;
using Eto.Forms;

namespace SimpleNotes
{
    class PreferenceDialog : Dialog<bool>
    {
        public PreferenceDialog()
        {
            // Once shown, the width is set to 320 and the height the layout chose is kept.
            Shown += (sender, e) => 
            {
                this.Size = new Size(320, this.Size.Height);
            };
            Title = "Preferences";
            Result = false;
            PreferenceFile pref = PreferenceFile.GetPreferences();
            DynamicLayout layout = new DynamicLayout();
            var url = new TextBox { PlaceholderText = "Server Url",Text = pref.ServerUrl };
            var username = new TextBox { PlaceholderText = "Username",Text = pref.Username };
            var password = new PasswordBox { Text=pref.Password};
            // Writes all three fields as typed, blank ones included, so clearing a field makes
            // HasValue false and later loads and saves send nothing.
            var saveButton = new Button((sender, e) => {
                pref.ServerUrl = url.Text;
                pref.Username = username.Text;
                pref.Password = password.Text;
                pref.Save();
                Close(true);
            }) { Text = "Save" };
            layout.BeginVertical();

            layout.BeginHorizontal();
            layout.Add(new Label { Text = "Server Url: " });
            
            layout.Add(url,true);



            layout.EndBeginHorizontal();

            layout.Add(new Label { Text = "Username: " });

            layout.Add(username,true );



            layout.EndBeginHorizontal();

            layout.Add(new Label { Text = "Password: " });

            layout.Add(password, true );


            layout.EndHorizontal();


            layout.EndBeginVertical();

            layout.BeginHorizontal();

            layout.Add(saveButton);

            layout.EndBeginHorizontal();


            layout.EndHorizontal();


            layout.EndVertical();


            Content = layout;
        }
    }
}
