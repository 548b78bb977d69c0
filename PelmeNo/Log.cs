/*
 * Appends a timestamped line to log.txt in the application base directory and silently ignores any
 * write failure.
 */
using System;
using System.IO;

namespace PelmeNo
{
    public static class Log
    {
        public static void Gravar(string text)
        {
            try
            {
                File.AppendAllText(AppContext.BaseDirectory + "\\log.txt", DateTime.Now.ToString("dd/MM/yy HH:mm:ss") + " - " + text + "\r\n");
            }
            catch (Exception)
            {
            }
        }
    }
}
