// Stand-in for the Android device: it starts the launcher activity, keeps the activity stack, runs the
// UI thread with its queue, inflates layouts and menus from Resources/ and takes the commands of the
// README from standard input, one a line.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.SwipeRefreshLayout.Widget;
using AndroidX.RecyclerView.Widget;

namespace AndroidHost
{
    static class Host
    {
        internal static readonly XNamespace Android = "http://schemas.android.com/apk/res/android";
        internal static readonly Context Application = new();
        internal static AlertDialog.Builder? Dialog;
        static readonly BlockingCollection<Action> queue = new();
        static readonly List<(Activity Activity, int RequestCode)> stack = new();
        static readonly Thread uiThread = Thread.CurrentThread;
        static bool quit;

        static void Main()
        {
            SynchronizationContext.SetSynchronizationContext(new UiContext());
            var launcher = typeof(Host).Assembly.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            Start(new Intent(Application, launcher), 0);
            new Thread(ReadCommands) { IsBackground = true }.Start();
            while (!quit) queue.Take()();
        }

        class UiContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object? state) => queue.Add(() => d(state));
        }

        internal static void Post(Action action) => queue.Add(action);

        internal static void RunOnUiThread(Action action)
        {
            if (Thread.CurrentThread == uiThread) action();
            else Post(action);
        }

        internal static void Start(Intent intent, int requestCode)
        {
            // Activities are built through their parameterless constructor, and OnCreate always
            // receives a null bundle. So no saved state is ever restored, as Android can do after
            // recreation.
            var activity = (Activity)Activator.CreateInstance(intent.Component)!;
            activity.Intent = intent;
            activity.Title = Resolve(intent.Component.GetCustomAttribute<ActivityAttribute>()?.Label);
            stack.Add((activity, requestCode));
            activity.Create();
            // The options menu is built once, straight after OnCreate. Android builds it later,
            // once the menu is needed, and again after each invalidation.
            activity.OnCreateOptionsMenu(activity.OptionsMenu);
        }

        internal static void Finish(Activity activity)
        {
            var index = stack.FindIndex(entry => entry.Activity == activity);
            if (index < 0) return;
            var requestCode = stack[index].RequestCode;
            stack.RemoveAt(index);
            if (index > 0) stack[index - 1].Activity.Return(requestCode);
            quit |= stack.Count == 0;
        }

        static string? Resolve(string? value) => value?.StartsWith("@string/") == true
            ? XDocument.Load(Path.Combine(AppContext.BaseDirectory, "Resources", "values", "strings.xml")).Root!
                .Elements("string").First(s => (string?)s.Attribute("name") == value[8..]).Value
            : value;

        static Type Constants(string kind) =>
            typeof(Host).Assembly.GetTypes().First(t => t.DeclaringType?.Name == "Resource" && t.Name == kind);

        static string NameOf(string kind, int value) =>
            Constants(kind).GetFields().First(f => (int)f.GetRawConstantValue()! == value).Name;

        static int IdOf(string name) => (int?)Constants("Id").GetField(name)?.GetRawConstantValue() ?? 0;

        internal static int IdOf(XElement element) =>
            ((string?)element.Attribute(Android + "id"))?.Split('/').Last() is { } name ? IdOf(name) : 0;

        internal static XDocument Read(string kind, int value) =>
            XDocument.Load(Path.Combine(AppContext.BaseDirectory, "Resources", kind.ToLowerInvariant(), NameOf(kind, value) + ".xml"));

        internal static View Inflate(XElement element, Context context)
        {
            var name = element.Name.LocalName.Split('.').Last();
            // An element that names no known view type becomes a plain ViewGroup. Android's
            // inflater throws for a class it cannot find.
            var type = typeof(Host).Assembly.GetTypes().FirstOrDefault(t => t.Name == name && typeof(View).IsAssignableFrom(t)) ?? typeof(ViewGroup);
            var view = (View)Activator.CreateInstance(type)!;
            view.Id = IdOf(element);
            view.Context = context;
            // Only the id and text attributes are applied; every other layout attribute is
            // ignored.
            if (view is TextView text && element.Attribute(Android + "text") is { } value) text.Text = Resolve(value.Value);
            foreach (var child in element.Elements()) ((ViewGroup)view).AddView(Inflate(child, context));
            return view;
        }

        static void ReadCommands()
        {
            string? line;
            while ((line = Console.ReadLine()) != null)
            {
                var command = line;
                Post(() => Execute(command));
            }
            Post(() => quit = true);
        }

        static void Execute(string line)
        {
            var words = line.Split(' ', 3);
            var top = stack[^1].Activity;
            var views = words.Length > 1 ? top.ContentView?.FindAll(IdOf(words[1])).ToList() ?? new() : new List<View>();
            var number = words[0] == "click" && words.Length > 2 && int.TryParse(words[2], out var n) ? n : 1;
            var view = views.ElementAtOrDefault(number - 1);
            switch (words[0])
            {
                case "show":
                    Console.WriteLine($"[screen] {top.Title}");
                    if (top.ContentView != null) Print(top.ContentView, "");
                    foreach (var item in top.OptionsMenu.Items) Console.WriteLine($"menu {NameOf("Id", item.ItemId)}: {item.Title}");
                    Console.WriteLine();
                    return;
                case "menu":
                    var chosen = top.OptionsMenu.Items.FirstOrDefault(i => i.ItemId == IdOf(words[1]));
                    if (chosen != null) top.OnOptionsItemSelected(chosen);
                    else Console.WriteLine($"no menu item {words[1]}");
                    return;
                case "press":
                    var dialog = Dialog;
                    var button = line[6..] == dialog?.Positive.Text ? dialog.Positive : dialog?.Negative;
                    Dialog = null;
                    if (button?.Text == line[6..]) button.Value.Handler?.Invoke(null, new DialogClickEventArgs());
                    else Console.WriteLine($"no dialog button {line[6..]}");
                    return;
                case "back": Finish(top); return;
                case "quit": quit = true; return;
            }
            if (view == null) Console.WriteLine($"no view {line}");
            else if (words[0] == "click") view.PerformClick();
            else if (words[0] == "type" && view is TextView text) text.Text = words.Length > 2 ? words[2] : "";
            else if (words[0] == "pull" && view is SwipeRefreshLayout layout) layout.Pull();
            else Console.WriteLine($"unknown command: {line}");
        }

        static void Print(View view, string indent)
        {
            if (view.Id != 0)
                Console.WriteLine($"{indent}{NameOf("Id", view.Id)}" + (view is TextView t ? $": {t.Text}" : "")
                    + (view is SwipeRefreshLayout { Refreshing: true } ? " (refreshing)" : ""));
            if (view is ViewGroup group)
                foreach (var child in group.Children) Print(child, view is RecyclerView ? indent + "  " : indent);
        }
    }
}
