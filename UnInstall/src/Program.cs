/*
 * Finds each command-line argument named prod_key, matched case-insensitively, and starts the
 * system folder's msiexec.exe to uninstall that product, without waiting for it and ignoring any
 * failure.
 */
using System;
using System.Runtime;
using System.Diagnostics;
using System.Windows.Forms;

namespace UnInstall
{
    class Program
    {
        public static void ShowMessage(string msg)
        {
            MessageBox.Show(msg, "UnInstall", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        }
        static void Main(string[] args)
        {
            string[] parameter;
            string prod_key;
            string sys32;
            Process proc;
            foreach (string i in args)
            {
                // Without an '=' the array has one element, so reading parameter[1] throws inside
                // the try and the argument is skipped.
                parameter = i.Split('=');
                if (parameter[0].ToLower() == "prod_key")
                {
                    
                    try
                    {
                        // Quotes are removed so the value is wrapped only once, so prod_key="{X}"
                        // yields the arguments /uninstall "{X}".
                        prod_key = parameter[1].Replace("\"", "");
                        sys32 = Environment.GetFolderPath(Environment.SpecialFolder.System);
                        proc = new Process();
                        proc.StartInfo.FileName = sys32 + "\\msiexec.exe";
                        proc.StartInfo.Arguments = " /uninstall \"" + prod_key + "\"";
                        proc.Start();
                    }
                    catch
                    { }
                  
                }
            }
        }
    }
}
