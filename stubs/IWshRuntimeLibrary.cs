// Stand-in for the Windows Script Host object model (a COM library that does not exist here):
// CreateShortcut gives a shortcut whose Save() writes a small text file at the given path,
// holding the target and the working folder.
using System.IO;

namespace IWshRuntimeLibrary
{
    public interface IWshShortcut
    {
        string TargetPath { get; set; }
        string WorkingDirectory { get; set; }
        void Save();
    }

    public class WshShell
    {
        public object CreateShortcut(string caminho)
        {
            return new WshShortcut(caminho);
        }

        private class WshShortcut : IWshShortcut
        {
            private readonly string caminho;

            public WshShortcut(string caminho)
            {
                this.caminho = caminho;
            }

            public string TargetPath { get; set; }
            public string WorkingDirectory { get; set; }

            public void Save()
            {
                File.WriteAllText(caminho, "TargetPath=" + TargetPath + "\r\nWorkingDirectory=" + WorkingDirectory + "\r\n");
            }
        }
    }
}
