using Xamarin.Forms;

namespace FenleVia
{
    public class App : Application
    {
        public App()
        {
            // The icon font file is not shipped, so its glyphs show blank.
            OnPlatform<string> icon = new OnPlatform<string>();
            icon.Platforms.Add(new On { Platform = new[] { Device.macOS }, Value = "icons" });
            Resources["icon"] = icon;
            MainPage = new MainPage();
        }
    }
}
