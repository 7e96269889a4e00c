/*
 * Shows the values the engine watches. Each Watcher keeps one value as formatted text in a
 * dependency property. WatcherView lists every registered watcher under bold group headings, and
 * WatcherWindow holds that list, switching the engine's watching on once its handle exists and off
 * when it closes. The static Shown field links the open list to Update, and Update does nothing
 * while no window is open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;

namespace Luke.Controls
{
    /// <summary>
    /// One value that the engine watches, shown as text under its group.
    /// </summary>
    public class Watcher : DependencyObject
    {
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(string), typeof(Watcher));
        private static readonly string[] _Units = { "B", "KB", "MB", "GB" };

        internal readonly string Group;
        internal readonly string Label;
        private readonly bool _IsMemory;
        private readonly bool _IsTime;

        internal Watcher(string group, string label, bool isMemory, bool isTime)
        {
            Group = group;
            Label = label;
            _IsMemory = isMemory;
            _IsTime = isTime;
        }

        /// <summary>
        /// A memory value is in bytes and a time in milliseconds.
        /// </summary>
        public void SetInteger(long value)
        {
            string text;
            if (_IsMemory)
            {
                double size = value;
                int unit = 0;
                // Divides by 1024 until the size is below 1024 or the unit is GB. For example,
                // 1536 bytes gives 1.5 KB, and 3 TB stays in GB as 3072 GB.
                for (; size >= 1024 && unit < _Units.Length - 1; ++unit)
                    size /= 1024;
                text = $"{size:0.##} {_Units[unit]}";
            }
            else if (_IsTime)
                text = TimeSpan.FromMilliseconds(value).ToString(@"hh\:mm\:ss\.fff");
            else
                text = value.ToString();
            // Only stores the text; it reaches the screen when WatcherView.Update rebuilds the
            // list.
            SetValue(ValueProperty, text);
        }
    }

    /// <summary>
    /// Lists every watcher under its group; Update shows their current values.
    /// </summary>
    public class WatcherView : StackPanel
    {
        /// <summary>
        /// Watchers stay for the whole process in the order added, and GroupBy keeps groups in
        /// first-seen order.
        /// </summary>
        private static readonly List<Watcher> _Watchers = new List<Watcher>();
        internal static WatcherView Shown;

        public static Watcher AddWatcher(string group, string label, bool isInteger, bool isMemory, bool isTime)
        {
            var watcher = new Watcher(group, label, isMemory, isTime);
            _Watchers.Add(watcher);
            return watcher;
        }

        public static void Update()
        {
            if (Shown == null)
                return;
            Shown.Children.Clear();
            foreach (var group in _Watchers.GroupBy(watcher => watcher.Group))
            {
                Shown.Children.Add(new TextBlock { Text = group.Key, FontWeight = FontWeights.Bold });
                foreach (var watcher in group)
                    Shown.Children.Add(new TextBlock { Text = $"{watcher.Label}: {watcher.GetValue(Watcher.ValueProperty)}" });
            }
        }
    }

    public class WatcherWindow : CoreWindow
    {
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void Fn_WatcherEnabled([MarshalAs(UnmanagedType.U1)] bool enabled);
        public static Fn_WatcherEnabled WatcherEnabled;

        public WatcherWindow()
        {
            Title = "Watcher";
            // Each new window replaces Shown, so Update fills the WatcherView made last.
            Content = new ScrollViewer { Content = WatcherView.Shown = new WatcherView() };
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            // Watching turns on only once the window has a native handle, and the list is filled
            // at once.
            WatcherEnabled(true);
            WatcherView.Update();
        }
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // With Shown null, any later Update returns at once.
            WatcherView.Shown = null;
            WatcherEnabled(false);
        }
    }
}
