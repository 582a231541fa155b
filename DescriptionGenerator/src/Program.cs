/*
 * Finds the running executable's folder, deletes two .str files there, then has a
 * DescriptionGenerator built on that folder produce a description string and writes it to
 * Description.xml in the same folder.
 */
using System;
using System.Windows.Forms;
using System.IO;
namespace DescriptionGenerator
{
    class Program
    {
        
        static void Main (string [] args)
        {
            string folder = "";
            folder = Application.ExecutablePath;
            int index = folder.LastIndexOf(Path.DirectorySeparatorChar);
            // With no separator found, folder keeps the whole executable path.
            if (index != -1)
            {
                folder = folder.Substring(0, index);
            }
            // Any delete error is swallowed, so generation still runs.
            try
            {
                File.Delete(folder+"\\Description.str");
            }
            catch (Exception excp)
            {
            }
            try
            {
                File.Delete(folder+"\\DescriptionAddGroups.str");
            }
            catch (Exception excp)
            {
            }
            Torleria.OPC.Generation8.DescriptionGenerator descrGen = new Torleria.OPC.Generation8.DescriptionGenerator(folder);
            string descr = descrGen.CreateDescription();
            // Replaces any existing Description.xml.
            StreamWriter file = new StreamWriter(folder + "\\Description.xml");
            if (file != null)
            {
                file.Write(descr);
                file.Close();
            }
        }

    }
}
