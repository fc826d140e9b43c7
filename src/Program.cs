/*
 * Loads the picture named by the first argument, if given, as the current pixel list, then runs
 * the window.
 */
using System;
using System.Windows.Forms;

namespace Pixels3d
{
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            if (args.Length > 0)
            {
                PixelList.CurrentList = PixelList.FromFile(args[0]);
            }
            Application.Run(new MainForm());
        }
    }
}
