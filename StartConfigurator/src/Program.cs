/*
 * Scans command-line arguments for key=value pairs whose key is prog_dir, in any case, and starts
 * MasterOpc.ShowGui.exe from that directory for each match. Any launch failure is silently
 * ignored.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;

namespace StartConfigurator
{
    class Program
    {
        static void Main(string[] args)
        {
            foreach (string arg in args)
            {
                string[] partsArgs = arg.Split('=');
                if (partsArgs[0].ToLower() == "prog_dir") //Программа вызвана
                {
                    try
                    {                        
                        // A bare "prog_dir" with no '=' throws here, and the empty catch absorbs
                        // it.
                        string prog_dir = partsArgs[1];
                        Process process = new Process();
                        // A backslash is always inserted, so the directory should not end with
                        // one.
                        process.StartInfo.FileName = prog_dir + "\\MasterOpc.ShowGui.exe";
                        process.Start();
                    }
                    catch
                    { }

                }

            }
        }

        public static void ShowMessage(string msg)
        {
            // Shows an information box with a single OK button.
            MessageBox.Show(msg, "StartConfigurator", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
    }
}
