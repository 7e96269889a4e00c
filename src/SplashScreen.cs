/*
 * Shows a single borderless, centred loading window with the version, a progress bar from 0 to 1
 * and a hint line. Start makes it once, the static updates do nothing while none is shown, and
 * Stop closes it so that a later Start makes a new one.
 */
using Luke;
using System.Windows;
using System.Windows.Controls;

namespace Mark
{
    /// <summary>
    /// The window shown while the engine loads: a progress bar and a hint line.
    /// </summary>
    internal class SplashScreen : Window
    {
        private static SplashScreen _Instance;
        /// <summary>
        /// A Maximum of 1 makes the value a ratio; for example, 3 of 4 prerequisites done is 0.75,
        /// or three quarters of the bar.
        /// </summary>
        private readonly ProgressBar _Progress = new ProgressBar { Maximum = 1, Height = 8 };
        private readonly TextBlock _Hint = new TextBlock();

        private SplashScreen()
        {
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            Width = 480;
            SizeToContent = SizeToContent.Height;
            Content = new StackPanel
            {
                Margin = new Thickness(16),
                Children = { new TextBlock { Text = LukeMain.Version }, _Progress, _Hint }
            };
        }

        public static void Start()
        {
            if (_Instance == null)
            {
                _Instance = new SplashScreen();
                _Instance.Show();
            }
        }

        public static void Stop()
        {
            _Instance?.Close();
            // Null after closing makes UpdateProgress and SetLoadingHint skip their work, and lets
            // Start show a new window.
            _Instance = null;
        }

        /// <summary>
        /// NaN, the ratio of no prerequisites, shows as no progress.
        /// </summary>
        public static void UpdateProgress(double progress)
        {
            if (_Instance != null)
                _Instance._Progress.Value = double.IsNaN(progress) ? 0 : progress;
        }

        public static void SetLoadingHint(string hint)
        {
            if (_Instance != null)
                _Instance._Hint.Text = hint;
        }
    }
}
