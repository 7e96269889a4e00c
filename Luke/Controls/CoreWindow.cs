using System.Windows;

namespace Luke.Controls
{
    /// <summary>
    /// The base of the editor's windows.
    /// </summary>
    public class CoreWindow : Window
    {
        public CoreWindow()
        {
            Width = 800;
            Height = 600;
        }
    }
}
