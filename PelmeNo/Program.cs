using System;
using System.Windows.Forms;

namespace PelmeNo
{
    static class Program
    {
        /// <summary>The settings loaded by Form1 at start; null once it closes.</summary>
        public static ConfigUninfe.ConfigManager.Config config;

        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Form1());
        }
    }
}
