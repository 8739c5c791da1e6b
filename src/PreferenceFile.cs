/*
 * Stores the server URL, user name and password as JSON under the keys url, username and password.
 * It reads them fresh from disk on each call to GetPreferences.
 */
using Newtonsoft.Json;
using System;
using System.IO;

namespace SimpleNotes
{
    public class PreferenceFile
    {
        public PreferenceFile()
        {
        }
        [JsonIgnore]
        public bool HasValue
        {
            // True only when all three values are non-blank; request paths check it before
            // sending. JsonIgnore keeps it out of the file.
            get => !(string.IsNullOrWhiteSpace(Username) || string.IsNullOrWhiteSpace(Password) || string.IsNullOrWhiteSpace(ServerUrl));
        }

        [JsonProperty("url")]
        public string ServerUrl { get; set; }
        [JsonProperty("username")]
        public string Username { get; set; }
        [JsonProperty("password")]
        public string Password { get; set; }


        /// <summary>
        /// A simplenotesconfig.json beside the program's assembly is used if it exists. Otherwise
        /// the file sits in the user's application-data folder, which is created if missing. Save
        /// uses the same choice, so a file beside the assembly is updated in place.
        /// </summary>
        private static string GetPreferenceFilePath()
        {
            var portable = Path.Combine(Path.GetDirectoryName(typeof(PreferenceFile).Assembly.Location), "simplenotesconfig.json");
            if (File.Exists(portable)) return portable;
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create), "simplenotesconfig.json");
        }
        public static PreferenceFile GetPreferences()
        {
            var path = GetPreferenceFilePath();
            if (File.Exists(path))
            {
                // An empty file or a JSON null gives no object, and then blank preferences.
                return JsonConvert.DeserializeObject<PreferenceFile>(File.ReadAllText(path)) ?? new PreferenceFile();
            }
            // With no file yet, the preferences are blank, so HasValue is false.
            return new PreferenceFile();
        }

        public void Save()
        {
            var path = GetPreferenceFilePath();
            File.WriteAllText(path, JsonConvert.SerializeObject(this));
        }
    }
}
