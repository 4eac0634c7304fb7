using System;
using System.Windows.Forms;

namespace VerticalTreeBrowser3
{
    internal static class Program
    {
        /// <summary>
        /// Starts the browser window on the address given as the first argument, else on YouTube.
        /// </summary>
        [STAThread]
        private static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.Run(new BrowserForm(args.Length > 0 ? args[0] : "https://www.youtube.com/"));
        }
    }
}
