// Stand-in for the Android device's C# bindings (Mono.Android is not served here): the types and
// members that the app calls, working on the device host of Host.cs.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using AndroidHost;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public string? Label { get; set; }
        public string? Theme { get; set; }
        public bool MainLauncher { get; set; }
    }

    public enum Result { Canceled = 0, Ok = -1 }

    public class Activity : Context
    {
        internal View? ContentView;
        internal readonly Menu OptionsMenu = new();
        public Intent? Intent { get; set; }
        public string? Title { get; set; }
        public Context BaseContext => Host.Application;
        public MenuInflater MenuInflater => new();

        protected virtual void OnCreate(Bundle? savedInstanceState) { }
        public virtual bool OnCreateOptionsMenu(IMenu? menu) => false;
        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;
        protected virtual void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent? data) { }
        internal void Create() => OnCreate(null);
        /// <summary>
        /// Every result comes back as Canceled with no data, because this stub has no SetResult. On
        /// Android, the caller receives whatever result the finished activity set.
        /// </summary>
        internal void Return(int requestCode) => OnActivityResult(requestCode, Result.Canceled, null);

        public void SetContentView(int layoutResID) => ContentView = LayoutInflater.From(this)!.Inflate(layoutResID, null, false);
        public T? FindViewById<T>(int id) where T : View => ContentView?.FindViewById<T>(id);
        public void StartActivityForResult(Intent intent, int requestCode) => Host.Post(() => Host.Start(intent, requestCode));
        public void Finish() => Host.Post(() => Host.Finish(this));
        public void RunOnUiThread(Action action) => Host.RunOnUiThread(action);
    }
}

namespace Android.Content
{
    public enum FileCreationMode { Private = 0 }

    public class Context
    {
        static readonly ConcurrentDictionary<string, SharedPreferences> preferences = new();

        /// <summary>
        /// In this stub, preferences live only in memory for the process, and the mode is ignored.
        /// Android stores them in a file that survives a restart.
        /// </summary>
        public ISharedPreferences? GetSharedPreferences(string? name, FileCreationMode mode) =>
            preferences.GetOrAdd(name ?? "", _ => new SharedPreferences());
    }

    public class Intent
    {
        readonly Dictionary<string, long> extras = new();
        internal readonly Type Component;
        public Intent(Context packageContext, Type type) => Component = type;
        public Intent PutExtra(string? name, long value) { extras[name ?? ""] = value; return this; }
        public long GetLongExtra(string? name, long defaultValue) => extras.GetValueOrDefault(name ?? "", defaultValue);
    }

    public interface ISharedPreferences
    {
        string? GetString(string? key, string? defValue);
        ISharedPreferencesEditor? Edit();
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor? PutString(string? key, string? value);
        bool Commit();
    }

    class SharedPreferences : ISharedPreferences
    {
        readonly ConcurrentDictionary<string, string?> values = new();
        public string? GetString(string? key, string? defValue) => values.GetValueOrDefault(key ?? "", defValue);
        public ISharedPreferencesEditor? Edit() => new Editor(this);

        class Editor(SharedPreferences preferences) : ISharedPreferencesEditor
        {
            readonly Dictionary<string, string?> changes = new();
            public ISharedPreferencesEditor? PutString(string? key, string? value) { changes[key ?? ""] = value; return this; }
            /// <summary>
            /// Commit always reports success and only copies the changes into memory. Android's
            /// commit writes to storage and returns false if that write fails.
            /// </summary>
            public bool Commit()
            {
                foreach (var (key, value) in changes) preferences.values[key] = value;
                return true;
            }
        }
    }

    public class DialogClickEventArgs : EventArgs { }
}

namespace Android.OS
{
    public class Bundle { }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public class GeneratedEnumAttribute : Attribute { }

    public static class ResourceIdManager
    {
        public static void UpdateIdValues() { }
    }
}

namespace Android.Text
{
    public class TextChangedEventArgs : EventArgs { }
}

namespace Android.Util { }

namespace Android.Views
{
    public interface IMenu { }

    public interface IMenuItem
    {
        int ItemId { get; }
    }

    class Menu : IMenu
    {
        public readonly List<MenuItem> Items = new();
    }

    record MenuItem(int ItemId, string Title) : IMenuItem;

    public class MenuInflater
    {
        public void Inflate(int menuRes, IMenu? menu)
        {
            foreach (var item in Host.Read("Menu", menuRes).Root!.Elements("item"))
                ((Menu)menu!).Items.Add(new MenuItem(Host.IdOf(item), (string?)item.Attribute(Host.Android + "title") ?? ""));
        }
    }

    public class LayoutInflater
    {
        readonly Context context;
        LayoutInflater(Context context) => this.context = context;
        public static LayoutInflater? From(Context? context) => new(context!);

        public View? Inflate(int resource, ViewGroup? root, bool attachToRoot)
        {
            var view = Host.Inflate(Host.Read("Layout", resource).Root!, context);
            if (attachToRoot) root?.AddView(view);
            return attachToRoot ? root : view;
        }
    }

    public class View
    {
        public int Id { get; set; }
        public Context? Context { get; internal set; }
        public ViewGroup? Parent { get; internal set; }
        public event EventHandler? Click;

        public T? FindViewById<T>(int id) where T : View => FindAll(id).FirstOrDefault() as T;

        internal IEnumerable<View> FindAll(int id) => Descendants().Where(v => v.Id == id);

        internal virtual IEnumerable<View> Descendants() => new[] { this };

        /// <summary>
        /// With no Click handler, the click passes up to the parent view. On Android, performClick
        /// never forwards a click to the parent.
        /// </summary>
        internal void PerformClick()
        {
            if (Click != null) Click(this, EventArgs.Empty);
            else Parent?.PerformClick();
        }
    }

    public class ViewGroup : View
    {
        internal readonly List<View> Children = new();

        public void AddView(View child)
        {
            child.Parent = this;
            Children.Add(child);
        }

        internal override IEnumerable<View> Descendants() => base.Descendants().Concat(Children.SelectMany(c => c.Descendants()));
    }
}

namespace Android.Widget
{
    public class TextView : View
    {
        string? text;
        public event EventHandler<Android.Text.TextChangedEventArgs>? TextChanged;

        public string? Text
        {
            get => text;
            set
            {
                text = value;
                TextChanged?.Invoke(this, new Android.Text.TextChangedEventArgs());
            }
        }
    }

    public class EditText : TextView { }

    public class Button : TextView { }

    public class ImageButton : View { }

    public enum ToastLength { Short = 0, Long = 1 }

    public class Toast
    {
        readonly string text;
        Toast(string text) => this.text = text;
        public static Toast? MakeText(Context? context, string? text, ToastLength duration) => new(text ?? "");
        /// <summary>
        /// The text is printed to the console instead of being shown on screen, and the duration is
        /// ignored.
        /// </summary>
        public void Show() => Console.WriteLine($"[toast] {text}");
    }
}
