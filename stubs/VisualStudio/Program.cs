// Starts the Visual Studio stand-in: VisualStudio.exe [add-in.AddIn ...] [project file] [document ...]
using System;
using System.IO;
using System.Windows.Forms;

namespace VisualStudio
{
    /// <summary>
    /// Hands each argument to LoadAddIn, OpenProject or OpenDocument by its lower-cased extension,
    /// then runs the form.
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            MainForm ide = new MainForm();
            foreach (string arg in args)
            {
                string extension = Path.GetExtension(arg).ToLowerInvariant();
                if (extension == ".addin")
                {
                    ide.LoadAddIn(arg);
                }
                else if (extension.EndsWith("proj", StringComparison.Ordinal))
                {
                    ide.OpenProject(arg);
                }
                else
                {
                    ide.OpenDocument(arg);
                }
            }
            Application.Run(ide);
        }
    }
}
