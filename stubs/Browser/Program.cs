// Stand-in for the shell's browser, Browser.exe, a program outside this repository: it shows the
// address it is given in a window with the framework's WebBrowser control. The shell starts it for
// website tiles and web-address requests as "Browser.exe chromeless <address>"; with "chromeless"
// the window has no frame.
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Browser
{
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            bool chromeless = args.Length > 0 && args[0] == "chromeless";
            string address = string.Join(" ", args.Skip(chromeless ? 1 : 0));
            WebBrowser browser = new WebBrowser();
            Window window = new Window { Title = address, Content = browser };
            if (chromeless)
            {
                window.WindowStyle = WindowStyle.None;
                window.ResizeMode = ResizeMode.NoResize;
            }
            // The control navigates once its window exists.
            window.Loaded += (sender, e) =>
            {
                if (address.Length > 0)
                {
                    browser.Navigate(address);
                }
            };
            new Application().Run(window);
        }
    }
}
