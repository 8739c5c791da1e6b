// Stand-in for the AndroidX and Material bindings (not served here): the types and members that the
// app calls, working on the device host of Host.cs.
using System;
using Android.App;
using Android.Content;
using Android.Views;
using AndroidHost;

namespace AndroidX.AppCompat.App
{
    public class AppCompatActivity : Activity
    {
        /// <summary>
        /// The toolbar is ignored, so the options menu stays with the activity. On Android, that
        /// toolbar would become the action bar and show the menu.
        /// </summary>
        public void SetSupportActionBar(AndroidX.AppCompat.Widget.Toolbar? toolbar) { }
    }

    public class AlertDialog
    {
        readonly Builder builder;
        AlertDialog(Builder builder) => this.builder = builder;

        public void Show()
        {
            Host.Dialog = builder;
            Console.WriteLine($"[dialog] {builder.Title}: {builder.Positive.Text} {builder.Negative.Text}");
        }

        public class Builder
        {
            internal string? Title;
            internal (string? Text, EventHandler<DialogClickEventArgs>? Handler) Positive, Negative;
            public Builder(Context context) { }
            public Builder SetTitle(string? title) { Title = title; return this; }
            public Builder SetPositiveButton(string? text, EventHandler<DialogClickEventArgs>? handler) { Positive = (text, handler); return this; }
            public Builder SetNegativeButton(string? text, EventHandler<DialogClickEventArgs>? handler) { Negative = (text, handler); return this; }
            public AlertDialog Create() => new(this);
        }
    }
}

namespace AndroidX.AppCompat.Widget
{
    public class Toolbar : ViewGroup { }
}

namespace AndroidX.SwipeRefreshLayout.Widget
{
    public class SwipeRefreshLayout : ViewGroup
    {
        public bool Refreshing { get; set; }
        public event EventHandler? Refresh;

        internal void Pull()
        {
            Refreshing = true;
            Refresh?.Invoke(this, EventArgs.Empty);
        }
    }
}

namespace AndroidX.RecyclerView.Widget
{
    public class RecyclerView : ViewGroup
    {
        public void SetLayoutManager(LayoutManager? layout) { }

        /// <summary>
        /// Every row is created and bound at once, always with view type 0 and with no recycling.
        /// RecyclerView binds only the rows on screen and reuses their holders.
        /// </summary>
        public void SetAdapter(Adapter? adapter)
        {
            Children.Clear();
            for (int position = 0; position < (adapter?.ItemCount ?? 0); position++)
            {
                var holder = adapter!.OnCreateViewHolder(this, 0);
                adapter.OnBindViewHolder(holder, position);
                AddView(holder.ItemView);
            }
        }

        public abstract class Adapter
        {
            public abstract int ItemCount { get; }
            public abstract void OnBindViewHolder(ViewHolder holder, int position);
            public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);
        }

        public abstract class ViewHolder
        {
            public View ItemView { get; }
            public ViewHolder(View itemView) => ItemView = itemView;
        }

        public class LayoutManager { }
    }

    public class LinearLayoutManager : RecyclerView.LayoutManager
    {
        public LinearLayoutManager(Context? context) { }
    }
}

namespace Google.Android.Material.Button { }

namespace Google.Android.Material.Color
{
    public static class DynamicColors
    {
        public static void ApplyToActivityIfAvailable(Activity activity) { }
    }
}

namespace Google.Android.Material.FloatingActionButton
{
    public class FloatingActionButton : global::Android.Widget.ImageButton { }
}

namespace Google.Android.Material.TextField
{
    public class TextInputEditText : global::Android.Widget.EditText { }
}
