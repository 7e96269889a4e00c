/*
 * Keeps at most one open window per title: the first Show for a title makes and shows a window of
 * the given type, and later calls bring it forward. Closing removes it, so the next Show makes a
 * new one.
 */
using Luke.Controls;
using System.Collections.Generic;
using System.Linq;

namespace Matthew.Core
{
    /// <summary>
    /// A tool's window: one a title, shown once and brought forward after.
    /// </summary>
    public class ToolWindow : CoreWindow
    {
        private static readonly Dictionary<string, CoreWindow> _Open = new Dictionary<string, CoreWindow>();

        public static void Show<T>(string title)
            where T : CoreWindow, new()
        {
            if (!_Open.TryGetValue(title, out var window))
            {
                window = _Open[title] = new T { Title = title };
                window.Closed += (sender, e) => _Open.Remove(title);
                window.Show();
            }
            window.Activate();
        }

        public static void CloseAll()
        {
            // Copied first, since each Close removes its entry from the dictionary.
            foreach (var window in _Open.Values.ToList())
                window.Close();
        }
    }
}
