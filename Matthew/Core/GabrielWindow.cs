using Luke.Controls;

namespace Matthew.Core
{
    /// <summary>
    /// The editor's main window; it hosts the engine's main view once loading is done.
    /// </summary>
    public class GabrielWindow : CoreWindow
    {
        public static GabrielWindow WindowInstance { get; private set; }

        public static GabrielWindow Construct()
        {
            return WindowInstance = new GabrielWindow { Title = Luke.LukeMain.Branch };
        }

        public static void FinishLoading()
        {
            WindowInstance.Content = new NativeHost((NativeInterop)MatthewMain.Ghost.ConnectMainView());
            WindowInstance.Closed += (sender, e) => MatthewMain.Ghost.Close();
            WindowInstance.Show();
        }
    }
}
