// Stand-in for an Eto.Forms platform (no platform package is served here). It is headless: it draws
// nothing, keeps each control's state, raises callbacks as a platform does and takes the commands of
// the README from standard input, one a line.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using Eto;
using Eto.Drawing;
using Eto.Forms;

namespace SimpleNotes.Headless
{
    public class HeadlessPlatform : Platform
    {
        public override string ID => "Headless";
        public override bool IsDesktop => true;

        public HeadlessPlatform()
        {
            // Every public, non-generic IHandler interface in the Eto assembly gets the same proxy
            // type. So any widget can be created, but its handler does no platform work.
            foreach (var type in typeof(Platform).Assembly.GetTypes())
                if (type.IsInterface && type.IsVisible && type.Name == "IHandler" && !type.ContainsGenericParameters)
                    Add(type, () => DispatchProxy.Create(type, typeof(Handler)));
        }

        [ModuleInitializer]
        internal static void Register() => Initialize(new HeadlessPlatform());
    }

    /// <summary>One handler for every widget: set properties are kept and returned by their getters.</summary>
    public class Handler : DispatchProxy
    {
        static readonly BlockingCollection<Action> queue = new();
        static readonly List<Window> windows = new();
        static bool quit;
        static string answer;
        readonly Dictionary<string, object> values = new();

        object Widget => values.GetValueOrDefault("Widget");
        static T Callback<T>(object widget) => (T)((ICallbackSource)widget).Callback;

        /// <summary>
        /// A method not matched below does nothing and returns the default of its return type. A
        /// real platform handler would act on a native control instead.
        /// </summary>
        protected override object Invoke(MethodInfo method, object[] args)
        {
            var name = method.Name;
            if (name.StartsWith("set_") && args.Length == 1)
            {
                values[name[4..]] = args[0];
                if (name == "set_Text" && Widget is TextControl text)
                    Callback<TextControl.ICallback>(text).OnTextChanged(text, EventArgs.Empty);
                return null;
            }
            var type = method.ReturnType;
            if (name.StartsWith("get_") && args.Length == 0)
            {
                if (values.TryGetValue(name[4..], out var value)) return value;
                // CommonModifier is fixed to Control here. Eto's macOS platform uses Application
                // instead.
                if (name == "get_CommonModifier") return Keys.Control;
                if (!typeof(Widget).IsAssignableFrom(type) || type.GetConstructor(Type.EmptyTypes) == null) return Default(type);
                return values[name[4..]] = Activator.CreateInstance(type);
            }
            switch (name)
            {
                case "Run":
                    new Thread(ReadCommands) { IsBackground = true }.Start();
                    Callback<Application.ICallback>(Widget).OnInitialized((Application)Widget, EventArgs.Empty);
                    Loop(() => false);
                    break;
                case "Quit": quit = true; break;
                case "AsyncInvoke": queue.Add((Action)args[0]); break;
                case "Show": Open((Window)Widget); break;
                case "ShowModal":
                    var dialog = (Window)Widget;
                    Open(dialog);
                    Loop(() => !windows.Contains(dialog));
                    break;
                case "Close":
                    windows.Remove((Window)Widget);
                    Callback<Window.ICallback>(Widget).OnClosed((Window)Widget, EventArgs.Empty);
                    break;
                // Message and about boxes only print a line, then hold the UI loop until a press
                // command arrives. The pressed text is parsed as a DialogResult, ignoring case:
                // press yes gives Yes, and press maybe gives None. A real platform shows a native
                // box and returns the button the user chose.
                case "ShowDialog":
                    Console.WriteLine(method.DeclaringType == typeof(MessageBox.IHandler)
                        ? $"[message] {Value("Text")}"
                        : $"[about] {Value("ProgramName")} {Value("Version")}: {Value("ProgramDescription")} {Value("Website")}");
                    answer = null;
                    Loop(() => answer != null);
                    return Enum.TryParse<DialogResult>(answer, true, out var result) ? result : DialogResult.None;
                case "SetData": values["data " + args[1]] = args[0]; break;
                // Drag and drop only prints each byte array set on the data object as UTF-8 text.
                // It never reaches a drop target.
                case "DoDragDrop":
                    foreach (var (key, data) in ((Handler)((DataObject)args[0]).Handler).values.Where(v => v.Key.StartsWith("data ")))
                        Console.WriteLine($"[drag] {key[5..]}: {Encoding.UTF8.GetString((byte[])data)}");
                    break;
            }
            return Default(type);
        }

        object Value(string key) => values.GetValueOrDefault(key);
        static object Default(Type type) => type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;

        static void Open(Window window)
        {
            windows.Add(window);
            Callback<Control.ICallback>(window).OnShown(window, EventArgs.Empty);
        }

        static void Loop(Func<bool> done)
        {
            while (!quit && !done()) queue.Take()();
        }

        static void ReadCommands()
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                var command = line;
                queue.Add(() => Execute(command));
            }
            queue.Add(() => quit = true);
        }

        static void Execute(string line)
        {
            var words = line.Split(' ', 2);
            var rest = words.Length > 1 ? words[1] : "";
            var top = windows.LastOrDefault();
            switch (words[0])
            {
                case "show":
                    Console.WriteLine($"[window] {top?.Title}");
                    foreach (var control in top?.Children.OfType<TextControl>() ?? Enumerable.Empty<TextControl>())
                        Console.WriteLine($"{control.GetType().Name}: {control.Text}");
                    foreach (var item in top?.ToolBar?.Items ?? Enumerable.Empty<ToolItem>())
                        Console.WriteLine($"ToolItem: {item.Text}");
                    foreach (var item in MenuItems(top as Form))
                        Console.WriteLine($"MenuItem: {item.Text.Replace("&", "")}" + (item.Shortcut == Keys.None ? "" : $" ({item.Shortcut})"));
                    Console.WriteLine();
                    break;
                case "click":
                    var target = Numbered(rest, out var text);
                    var clickables = top.Children.Where(c => c is Button || c is LinkButton).Cast<Widget>()
                        .Concat(top.ToolBar?.Items ?? Enumerable.Empty<Widget>()).Concat(MenuItems(top as Form))
                        .Where(w => TextOf(w)?.Replace("&", "") == text).ToList();
                    if (target > clickables.Count) { Console.WriteLine($"no {text} to click"); break; }
                    switch (clickables[target - 1])
                    {
                        case Button button: Callback<Button.ICallback>(button).OnClick(button, EventArgs.Empty); break;
                        case LinkButton link: Callback<LinkButton.ICallback>(link).OnClick(link, EventArgs.Empty); break;
                        case ToolItem tool: tool.OnClick(EventArgs.Empty); break;
                        case MenuItem menu: Callback<MenuItem.ICallback>(menu).OnClick(menu, EventArgs.Empty); break;
                    }
                    break;
                case "type":
                    var field = rest.Split(' ', 2);
                    var box = top.Children.Where(c => c is TextBox || c is TextArea || c is PasswordBox).Cast<TextControl>()
                        .ElementAtOrDefault(int.Parse(field[0]) - 1);
                    if (box == null) Console.WriteLine($"no text field {field[0]}");
                    else box.Text = field.Length > 1 ? field[1] : "";
                    break;
                case "drag":
                    var dragged = top.Children.OfType<LinkButton>().FirstOrDefault(l => l.Text == rest);
                    if (dragged == null) { Console.WriteLine($"no {rest} to drag"); break; }
                    var mouse = new MouseEventArgs(MouseButtons.Primary, Keys.None, PointF.Empty);
                    Callback<Control.ICallback>(dragged).OnMouseDown(dragged, mouse);
                    Callback<Control.ICallback>(dragged).OnMouseMove(dragged, mouse);
                    Callback<Control.ICallback>(dragged).OnMouseUp(dragged, mouse);
                    break;
                case "press": answer = rest; break;
                case "close": if (top is Dialog) top.Close(); break;
                case "quit": quit = true; break;
                default: Console.WriteLine($"unknown command: {line}"); break;
            }
        }

        static string TextOf(Widget widget) =>
            widget switch { TextControl c => c.Text, ToolItem t => t.Text, MenuItem m => m.Text, _ => null };

        static int Numbered(string rest, out string text)
        {
            var space = rest.LastIndexOf(' ');
            text = rest;
            if (space < 0 || !int.TryParse(rest[(space + 1)..], out var n)) return 1;
            text = rest[..space];
            return n;
        }

        static IEnumerable<MenuItem> MenuItems(Form form)
        {
            var menu = form?.Menu;
            if (menu == null) return Enumerable.Empty<MenuItem>();
            IEnumerable<MenuItem> Leaves(IEnumerable<MenuItem> items) =>
                items.SelectMany(i => i is SubMenuItem sub ? Leaves(sub.Items) : new[] { i });
            return Leaves(menu.Items).Concat(menu.ApplicationItems).Append(menu.AboutItem).Append(menu.QuitItem).Where(i => i != null);
        }
    }
}
