/*
 * Builds the device configuration XML as one text from per-device template files in the
 * application folder, and separately returns a ready Description.xml. CreateDescription first
 * reads DeviceConfig.txt to decide which devices are enabled. For each enabled device it reads the
 * template, lets a device-specific generator expand it using flags from that device's enable file,
 * and turns dots in displayName values into spaces. It writes everything into a temporary
 * Temp.txt, adds fixed categories and one GroupDevice category per device name, then reads the
 * file back, deletes it and returns the text. Every file name is built from the folder passed to
 * the constructor.
 */
using System;
using System.IO;
using System.Reflection;
using InSAT.MasterOpc.Common;
using PeripheryModule;
using Vkt8;
using SpeconDeviceSk360;
using SpeconDeviceSk224;
using Jalvivia;
using Syroto;
using MelleTro;
using Dalnetec;
using SylaNo;
using ObtaTro;
using GarbeRio;
using TalleRex;
using TorriRo;
using DalsaTor;
using SpeconDeviceSk295;
using VelmeVik;
using System.Text;

namespace Torleria.OPC.Generation8
{
	/// <summary>
	/// Implements IDescriptionGenerator with two separate outputs: CreateDescription assembles the
	/// text from templates each time it is called, while Description only reads an existing file.
	/// </summary>
	public class DescriptionGenerator : IDescriptionGenerator
	{
        /// <summary>
        /// Paths are built by appending a backslash and a file name, so the folder is expected
        /// without a trailing separator; for example "C:\App" gives "C:\App\Temp.txt".
        /// </summary>
        string _appPath = "";
		/// <summary>
		/// The folder is stored as given and is the base of every file this class opens, writes or
		/// deletes.
		/// </summary>
		public DescriptionGenerator(string appPath)
		{
            _appPath = appPath;
		}

		/// <summary>
		/// Looks up a manifest resource scoped by the type's namespace; the result is null when no
		/// such resource exists.
		/// </summary>
		static Stream GetResourceStream(Type type, string filename)
		{
			// The overload taking a Type prefixes the name with the type's namespace; for example,
			// a type in namespace A.B and the file name "x.xml" look up the resource "A.B.x.xml".
			Stream str = type.Assembly.GetManifestResourceStream(type, filename);
			return str;
		}

		///
		/// <summary>
		///  Создать описание.
		/// </summary>
		public string CreateDescription()
		{
            // The same counter is reused by every loop in this method, and each loop resets it to
            // zero first.
            int i= 0;
            string appPath = _appPath;
            // The output goes to disk first and is read back at the end, so the folder must be
            // writable.
            string sFilenameOut = _appPath + "\\Temp.txt";
            // The position of each file must match device_names and the case numbers below; index
            // i selects the file, the display name, the enable flag and the generator.
            string[] device_files = {"Config_IM.xml",
                                        "Config_Vkt8.xml",
                                        "Config_SpeconSk360.xml",
                                        "Config_SpeconSk224.xml",
                                        "Config_SpeconSk601.xml",
                                        "Config_SpeconSk321.xml",
                                        "Config_SpeconSk124.xml",
                                        "Config_SpeconSk244.xml",
                                        "Config_SpeconSk290.xml",
                                        "Config_SpeconSk601_RD.xml",
                                        "Config_SpeconSk264.xml",
                                        "Config_SpeconSk411.xml",
                                        "Config_SpeconSk321RTP.xml",
                                        "Config_SpeconSk244BKZ.xml",
                                        "Config_SpeconSk295.xml",
                                        "Config_SpeconSk296.xml", };

            // Holds sixteen names for the sixteen files above. They serve both as keys in
            // DeviceConfig.txt and as the displayName values of the GroupDevice categories written
            // at the end.
            string[] device_names = {"Периферийный модуль",
                                        "ВКТ-8",
                                        "СПЕКОН СК-360",
                                        "СПЕКОН СК-224",
                                        "СПЕКОН СК-602 ДСП",
                                        "СПЕКОН СК-321",
                                        "СПЕКОН СК-124",
                                        "СПЕКОН СК-244",
                                        "СПЕКОН СК-290",
                                        "СПЕКОН СК-602 РД",
                                        "СПЕКОН СК-264",
                                        "СПЕКОН СК-411",
                                        "СПЕКОН СК-321 РТП",
                                        "СПЕКОН СК-244 БКЗ",
                                        "СПЕКОН СК-295",
                                        "СПЕКОН СК-296"};
            // Every device starts enabled; DeviceConfig.txt can only change the flags of the names
            // it lists.
            int[] device_enables = new int[device_names.Length];
            // Presetting every flag to 1 means a missing DeviceConfig.txt enables all sixteen
            // devices.
            for (i = 0; i < device_names.Length; i++)
            {
                device_enables[i] = 1;
            }
            // An empty line ends the scan early. A missing file or a bad number leaves the
            // remaining flags at their current values, because both catch blocks swallow the
            // error.
            try
            {
                System.IO.StreamReader srdr;
                // Read as code page 1251 because the device names are Cyrillic and must match
                // exactly.
                srdr = new System.IO.StreamReader(appPath + "\\DeviceConfig.txt", System.Text.Encoding.GetEncoding(1251));
                String line;
                while (true)
                {
                    line = srdr.ReadLine();
                    // Reading stops at end of file or at the first empty line, so lines after a
                    // blank line are never applied.
                    if (line == null || line == "") break;
                    for (i = 0; i < device_names.Length; i++)
                    {
                        // The match needs the full name followed by "=", so "СПЕКОН СК-321=0" does
                        // not affect "СПЕКОН СК-321 РТП". Any value other than 0 keeps the device
                        // enabled.
                        if (line.StartsWith(device_names[i] + "="))
                        {
                            // Strips the name and the "=" to leave only the value; for example
                            // "ВКТ-8=0" becomes "0", which sets the ВКТ-8 flag to 0 and so
                            // disables it.
                            line = line.Remove(0, device_names[i].Length+1);
                            // Int32.Parse accepts surrounding white space, so "ВКТ-8= 0" still
                            // parses. A text such as "off" throws FormatException, which ends the
                            // whole scan through the catch below.
                            device_enables[i] =  Int32.Parse(line);
                            // Stops at the first matching name, so each line sets at most one
                            // flag.
                            break;
                        }
                    }
                }
            }
            catch (System.IO.FileNotFoundException)
            {
            }
            catch (System.Exception)
            {
            }

            // These timestamps only feed _dt, and _dt is never read.
            DateTime _dt1 = DateTime.Now;
			DateTime _dt2 = DateTime.Now;

            StreamWriter swOut;
            // The temporary file is overwritten on every call; the constructor either returns an
            // object or throws, so the null checks below always pass.
            swOut = new StreamWriter(sFilenameOut);
            if (swOut != null)
            {
                // The templates are written right after the opening Config element, so their text
                // becomes children of this root.
                swOut.Write("<?xml version=\"1.0\" encoding=\"utf-8\" ?>\r\n<Config>\r\n");
            }
            // GetLength(0) is the length of this one-dimensional array, the same sixteen entries
            // as device_names.
            for (i = 0; i < device_files.GetLength(0); i++)
            {
                // A disabled device's template is not read and its variables are left out, but its
                // GroupDevice category is still written further below.
                if (device_enables[i] != 0)
                {
                    string path = device_files[i];
                    // The template of every enabled device must exist, otherwise the
                    // FileNotFoundException here leaves this method.
                    StreamReader sr = new System.IO.StreamReader(appPath + "\\" + path);

                    // The whole template is held in s, which every later step rewrites before it
                    // is written out.
                    string s = sr.ReadToEnd();

                    // The case numbers are the array positions, so inserting a device in the
                    // arrays shifts every later case.
                    switch (i)
                    {
                        //Периферийный модуль
                        case 0:
                            // The periphery module needs no enable file; its generator is called
                            // directly on the template.
                            s = CPeripheryModuleDescriptionGenerator.CreateAllVariables(s);
                            break;
                        //ВКТ-8
                        case 1:
                            // The nine flags are passed by position to CreateAllVariables, so
                            // their order must match enables_vkt8_names.
                            int[] enables_vkt8 = { 1, 1, 1, 1, 1, 1, 1, 1, 1 };
                            string[] enables_vkt8_names = {"MAX_MEASURE_MODULE_CNT",
                                                                                     "CURRENT_RECORD_ENABLE",
                                                                                     "ARCHIVE_HOUR",
                                                                                     "ARCHIVE_DAILY",
                                                                                     "ARCHIVE_MONTH",
                                                                                     "ARCHIVE_DEC",
                                                                                     "ARCHIVE_REGISTER",
                                                                                     "ARCHIVE_CHANGE_BD",
                                                                                     "ARCHIVE_ADMIN_EVENTS"};
                            // The ВКТ-8 flags come from this file in the application folder, one
                            // KEY=value per line, read the same way as DeviceConfig.txt.
                            string path4vkt8 = "VKT8_ConfigDataEnable.txt";

                            System.IO.StreamReader srdr_vkt8;
                            CVkt8DescriptionGenerator vkt8 = null;
                            try
                            {
                                // The generator is created before the enable file is opened, so a
                                // missing enable file still leaves a generator to call with all
                                // flags at 1.
                                vkt8 = new CVkt8DescriptionGenerator();
                                srdr_vkt8 = new System.IO.StreamReader(appPath + "\\" + path4vkt8);

                                String line;
                                while (true)
                                {
                                    line = srdr_vkt8.ReadLine();
                                    // As with DeviceConfig.txt, an empty line ends the flag list.
                                    if (line == null || line == "") break;
                                    for (int n = 0; n < enables_vkt8_names.Length; n++)
                                    {
                                        // This check has no "=" in it, so a key that begins with
                                        // another key's text can match that other key; the
                                        // separator is assumed to be a single character, hence
                                        // Length+1.
                                        if (line.StartsWith(enables_vkt8_names[n]))
                                        {
                                            // For example, "ARCHIVE_HOUR=0" removes the 12
                                            // characters of the key plus one separator, leaving
                                            // "0" for the ARCHIVE_HOUR flag.
                                            line = line.Remove(0, enables_vkt8_names[n].Length+1);
                                            // In the current key list no key is the start of
                                            // another, so each line can match only its own flag.
                                            enables_vkt8[n] =  Int32.Parse(line);
                                            break;
                                        }
                                    }
                                }
                            }
                            catch (System.IO.FileNotFoundException)
                            {
                            }
                            catch (System.Exception)
                            {
                            }
                            // This call is outside the try block, so an exception from the
                            // generator leaves CreateDescription.
                            s = vkt8.CreateAllVariables(s, enables_vkt8[0], enables_vkt8[1], 
                                                                            enables_vkt8[2], enables_vkt8[3],enables_vkt8[4], 
                                                                            enables_vkt8[5], enables_vkt8[6], enables_vkt8[7],
                                                                            enables_vkt8[8]);
                            break;
                        //СПЕКОН СК-360 - СПЕКОН СК-296
                        case 2:
                        // Indexes 2 to 15 share one block that differs only in the generator class
                        // and the enable file name chosen by i.
                        case 3:
                        case 4:
                        case 5:
                        case 6:
                        case 7:
                        case 8:
                        case 9:
                        case 10:
                        case 11:
                        case 12:
                        case 13:
                        case 14:
                        case 15:
                            // The six flags are passed by position, so their order must match
                            // enables_specon_names; flags that the file leaves out stay 1.
                            int[] enables_specon = {1, 1, 1, 1, 1, 1};
                            // The same six key names apply to every device in this block; only the
                            // file they are read from differs.
                            string[] enables_specon_names = {"CURRENT_RECORD_ENABLE",
                                                                                        "ARCHIVE_CURRENT_ENABLE",
                                                                                        "ARCHIVE_REGISTER_ENABLE",
                                                                                        "ARCHIVE_EVENTS_ENABLE",
                                                                                        "ARCHIVE_ADMIN_ENABLE",
                                                                                        "ARCHIVE_NS_ENABLE"};

                            // One variable per generator type; only the one matching the current i
                            // is assigned, and the rest stay null.
                            System.IO.StreamReader srdr;
                            CSpeconSK360DescriptionGenerator specon360 = null;
                            CSpeconSK224DescriptionGenerator specon224 = null;
                            CSpeconSK601DescriptionGenerator specon601 = null;
                            CMitetroSK321DescriptionGenerator specon321 = null;
                            CSpeconSK124DescriptionGenerator specon124 = null;
                            CSpeconSK244DescriptionGenerator specon244 = null;
                            CSpeconSK290DescriptionGenerator specon290 = null;
                            CMitetroSK601_RD_DescriptionGenerator specon601_rd = null;
                            CMitetroSK264DescriptionGenerator specon264 = null;
                            CSpeconSK411DescriptionGenerator specon411 = null;
                            CSpeconSK321RTPDescriptionGenerator specon321rtp = null;
                            CSpeconSK244BKZDescriptionGenerator specon244bkz = null;
                            CSpeconSK295DescriptionGenerator specon295 = null;
                            CSpeconSK296DescriptionGenerator specon296 = null;
                            try
                            {
                                // Each index gets its own generator and enable file; the generator
                                // is created before the file is opened, so a missing enable file
                                // keeps all flags at 1 and the generator still runs.
                                srdr = null;
                                // Each branch pairs one generator with its own enable file, for
                                // example index 2 with SK_360_ConfigDataEnable.txt.
                                if(i==2)
                                {
                                    specon360 = new CSpeconSK360DescriptionGenerator();
                                    srdr = new System.IO.StreamReader(appPath + "\\SK_360_ConfigDataEnable.txt");
                                }
                                else if(i==3)
                                {
                                    specon224 = new CSpeconSK224DescriptionGenerator();
                                    srdr = new System.IO.StreamReader(appPath + "\\SK_224_ConfigDataEnable.txt");
                                }
                                else if(i==4)
                                {
                                    specon601 = new CSpeconSK601DescriptionGenerator();
                                    srdr = new System.IO.StreamReader(appPath + "\\SK_601_ConfigDataEnable.txt");
                                }
                                else if(i==5)
                                {
                                    specon321 = new CMitetroSK321DescriptionGenerator();
                                    srdr = new System.IO.StreamReader(appPath + "\\SK_321_ConfigDataEnable.txt");
                                }
                                else if(i==6)
                                {
                                    specon124 = new CSpeconSK124DescriptionGenerator();
                                    srdr = new System.IO.StreamReader(appPath + "\\SK_124_ConfigDataEnable.txt");
                                }
                                else if(i==7)
                                {
                                    specon244 = new CSpeconSK244DescriptionGenerator();
                                    srdr = new System.IO.StreamReader(appPath + "\\SK_244_ConfigDataEnable.txt");
                                }
                                else if(i==8)
                                {
                                    specon290 = new CSpeconSK290DescriptionGenerator();
                                    srdr = new System.IO.StreamReader(appPath + "\\SK_290_ConfigDataEnable.txt");
                                }
                                else if(i==9)
                                {
                                    specon601_rd = new CMitetroSK601_RD_DescriptionGenerator();
                                    srdr = new System.IO.StreamReader(appPath + "\\SK_601_RD_ConfigDataEnable.txt");
                                }
                                else if(i==10)
                                {
                                    specon264 = new CMitetroSK264DescriptionGenerator();
                                    srdr = new System.IO.StreamReader(appPath + "\\SK_264_ConfigDataEnable.txt");
                                }
                                else if(i==11)
                                {
                                    specon411 = new CSpeconSK411DescriptionGenerator();
                                    srdr = new System.IO.StreamReader(appPath + "\\SK_411_ConfigDataEnable.txt");
                                }
                                else if(i==12)
                                {
                                    specon321rtp = new CSpeconSK321RTPDescriptionGenerator();
                                    srdr = new System.IO.StreamReader(appPath + "\\SK_321RTP_ConfigDataEnable.txt");
                                }
                                else if(i==13)
                                {
                                    specon244bkz = new CSpeconSK244BKZDescriptionGenerator();
                                    srdr = new System.IO.StreamReader(appPath + "\\SK_244BKZ_ConfigDataEnable.txt");
                                }
                                else if(i==14)
                                {
                                    specon295 = new CSpeconSK295DescriptionGenerator();
                                    srdr = new System.IO.StreamReader(appPath + "\\SK_295_ConfigDataEnable.txt");
                                }
                                else if(i==15)
                                {
                                    specon296 = new CSpeconSK296DescriptionGenerator();
                                    srdr = new System.IO.StreamReader(appPath + "\\SK_296_ConfigDataEnable.txt");
                                }

                                String line;
                                while (true)
                                {
                                    // An empty line or end of file ends the flag list.
                                    line = srdr.ReadLine();
                                    if (line == null || line == "") break;
                                    for (int n = 0; n < enables_specon_names.Length; n++)
                                    {
                                        if (line.StartsWith(enables_specon_names[n]))
                                        {
                                            // For example, "CURRENT_RECORD_ENABLE=0" removes 21
                                            // key characters plus the separator, leaving "0", so
                                            // current records are disabled for this device.
                                            line = line.Remove(0, enables_specon_names[n].Length+1);
                                            enables_specon[n] =  Int32.Parse(line);
                                            // Only one flag is set per line; a line that matches
                                            // no key is skipped.
                                            break;
                                        }
                                    }
                                }
                            }
                            catch (System.IO.FileNotFoundException)
                            {
                            }
                            catch (System.Exception)
                            {
                            }

                            // If the generator throws, s stays as the raw template and is written
                            // unchanged.
                            try
                            {
                                // This chain must use the same index-to-generator pairing as the
                                // chain above, because it calls the generator that was created
                                // there.
                                if(i==2)
                                {
                                    s = specon360.CreateAllVariables(s, enables_specon[0], enables_specon[1],
                                                                                        enables_specon[2], enables_specon[3],enables_specon[4],
                                                                                         enables_specon[5]);
                                }
                                else if(i==3)
                                {
                                    s = specon224.CreateAllVariables(s, enables_specon[0], enables_specon[1], 
                                                                                        enables_specon[2], enables_specon[3],enables_specon[4],
                                                                                         enables_specon[5]);
                                }
                                else if(i==4)
                                {
                                    s = specon601.CreateAllVariables(s, enables_specon[0], enables_specon[1], 
                                                                                        enables_specon[2], enables_specon[3],enables_specon[4],
                                                                                         enables_specon[5]);
                                }
                                else if(i==5)
                                {
                                    s = specon321.CreateAllVariables(s, enables_specon[0], enables_specon[1],
                                                                                        enables_specon[2], enables_specon[3],enables_specon[4],
                                                                                         enables_specon[5]);
                                }
                                else if(i==6)
                                {
                                    s = specon124.CreateAllVariables(s, enables_specon[0], enables_specon[1], 
                                                                                        enables_specon[2], enables_specon[3],enables_specon[4],
                                                                                         enables_specon[5]);
                                }
                                else if(i==7)
                                {
                                    s = specon244.CreateAllVariables(s, enables_specon[0], enables_specon[1], 
                                                                                        enables_specon[2], enables_specon[3],enables_specon[4],
                                                                                         enables_specon[5]);
                                }
                                else if(i==8)
                                {
                                    s = specon290.CreateAllVariables(s, enables_specon[0], enables_specon[1], 
                                                                                        enables_specon[2], enables_specon[3],enables_specon[4],
                                                                                         enables_specon[5]);
                                }
                                else if(i==9)
                                {
                                    s = specon601_rd.CreateAllVariables(s, enables_specon[0], enables_specon[1], 
                                                                                        enables_specon[2], enables_specon[3],enables_specon[4],
                                                                                         enables_specon[5]);
                                }
                                else if(i==10)
                                {
                                    s = specon264.CreateAllVariables(s, enables_specon[0], enables_specon[1], 
                                                                                        enables_specon[2], enables_specon[3],enables_specon[4],
                                                                                         enables_specon[5]);
                                }
                                else if(i==11)
                                {
                                    s = specon411.CreateAllVariables(s, enables_specon[0], enables_specon[1], 
                                                                                        enables_specon[2], enables_specon[3],enables_specon[4],
                                                                                         enables_specon[5]);
                                }
                                else if(i==12)
                                {
                                    s = specon321rtp.CreateAllVariables(s, enables_specon[0], enables_specon[1],
                                                                                        enables_specon[2], enables_specon[3],enables_specon[4],
                                                                                         enables_specon[5]);
                                }
                                else if(i==13)
                                {
                                    s = specon244bkz.CreateAllVariables(s, enables_specon[0], enables_specon[1], 
                                                                                        enables_specon[2], enables_specon[3],enables_specon[4],
                                                                                         enables_specon[5]);
                                }
                                else if(i==14)
                                {
                                    s = specon295.CreateAllVariables(s, enables_specon[0], enables_specon[1], 
                                                                                        enables_specon[2], enables_specon[3],enables_specon[4],
                                                                                         enables_specon[5]);
                                }
                                else if(i==15)
                                {
                                    s = specon296.CreateAllVariables(s, enables_specon[0], enables_specon[1], 
                                                                                        enables_specon[2], enables_specon[3],enables_specon[4],
                                                                                         enables_specon[5]);
                                }

                            }
                            catch (System.Exception)
                            {
                            }
                            break;
                        // Indexes 0 to 15 all have cases, so this branch would be reached only by
                        // a file added to the arrays without a case. Such a template would be
                        // written after only the displayName rewrite.
                        default:
                            break;
                    }
                    // Always true, so the displayName rewrite below always runs.
                    bool bModifyDisplayName = true;
                    if (bModifyDisplayName)
                    {
                        try
                        {
                            // Search position in s. It always moves past the last closing quote
                            // found, so the loop ends when no further displayName or quote exists.
                            int j = 0;
                            // Replacement for each dot found inside a displayName value.
                            char rc = ' ';
                            // Edits go into a copy of s while the search runs over the original s;
                            // swapping one character for another keeps every index valid in both.
                            StringBuilder sb = new StringBuilder(s);
                            while (true)
                            {
                                // For each displayName, only the dots between the next pair of
                                // quotes become spaces; for example displayName="T.1.a" becomes "T
                                // 1 a".
                                j = s.IndexOf("displayName", j);
                                if (j == -1) break;
                                j = s.IndexOf('"', j);
                                if (j == -1) break;
                                // Position of the opening quote; the value starts one character
                                // after it.
                                int j0 = j;
                                j = s.IndexOf('"', j + 1);
                                if (j == -1) break;
                                // Position of the closing quote; the value ends one character
                                // before it.
                                int j1 = j;
                                // Continues the search after the closing quote so that the same
                                // attribute is not scanned twice.
                                j++;
                                // Only characters strictly between the two quotes are examined, so
                                // the attribute name and the quotes themselves are never changed.
                                for (int k = j0+1; k < j1; k++)
                                {
                                    if(s[k] == '.')
                                    sb[k] = rc;
                                }
                            }
                            // The copy replaces s only after the whole scan; an exception partway
                            // through leaves s as it was before the rewrite.
                            s = sb.ToString();
                        }
                        catch (System.Exception)
                        { }
                    }
                    if (swOut != null)
                    {
                        // The expanded and rewritten template is appended right after the previous
                        // device's text, in array order.
                        swOut.Write(s);
                    }
                }
            }

            // The fixed categories come after all device templates; the root category has an empty
            // name and lists GroupDevice, Group and DriverItem.
            string s1 = "<Category name=\"\" displayName=\"Карта переменных\">\r\n";
            // The root category refers to GroupDevice, Group and DriverItem by name, and these are
            // defined below.
            s1 += "<ChildCategory name=\"GroupDevice\" />\r\n";
            s1 += "<ChildCategory name=\"Group\" />\r\n";
            s1 += "<ChildCategory name=\"DriverItem\" />\r\n";
            s1 += "</Category>\r\n";

            // DriverItem has no child categories, so it is a leaf of the category tree.
            s1 += "<Category name=\"DriverItem\" displayName=\"Переменная\"></Category>\r\n";

            // Group lists itself as a child category, so groups can nest to any depth.
            s1 += "<Category name=\"Group\" displayName=\"Группа\">\r\n";
            s1 += "<ChildCategory name=\"Group\" />\r\n";
            s1 += "<ChildCategory name=\"DriverItem\" />\r\n";
            s1 += "</Category>\r\n";

            if (swOut != null)
            {
                swOut.Write(s1);
            }

            // One GroupDevice category is written for every entry in device_names, enabled or not,
            // with the name put in through String.Format.
            s1 = "<Category name=\"GroupDevice\" displayName=\"{0}\">\r\n"
                                    + "<ChildCategory name=\"Group\" />\r\n"
                                    + "<ChildCategory name=\"DriverItem\" />\r\n"
                                    + "</Category>";
            // For example, "ВКТ-8" produces a category with displayName="ВКТ-8". No line break
            // follows each closing tag, so the categories follow one another on the same line.
            for (i = 0; i < device_names.GetLength(0); i++)
            {
                if (swOut != null)
                {
                    swOut.Write(String.Format(s1, device_names[i]));
                }
            }

            if (swOut != null)
            {
                // Closes the root element opened at the start, after the device templates and all
                // categories.
                swOut.Write("</Config>");
                // The writer must be closed before the file is read back, otherwise buffered text
                // would be lost.
                swOut.Close();
            }

			_dt2 = DateTime.Now;
			TimeSpan _dt = _dt1 - _dt2;

            try
            {
                // StreamWriter writes UTF-8 by default and StreamReader reads UTF-8 by default, so
                // the Cyrillic names written above come back unchanged.
                StreamReader sr = new System.IO.StreamReader(sFilenameOut);

                if (sr != null)
                {
                    string s = sr.ReadToEnd();
                    // The reader is closed before File.Delete so the file is no longer held open
                    // when it is removed.
                    sr.Close();
                    // The temporary file is deleted only after a successful read; when the read
                    // fails, the method returns an empty string and the file stays.
                    File.Delete(sFilenameOut);
                    return s;
                }
            }
            catch (OutOfMemoryException)
            {
                // A file too large to fit in one string yields an empty description instead of an
                // exception.
                return "";
            }
            catch(Exception)
            {
                return "";
            }
            // With a reader in hand the method returns inside the try, so this line only satisfies
            // the rule that every path returns a value.
            return "";
		}
		///
		/// <summary>
		///  База данных описания устройств.
		/// </summary>
		public string Description
		{
			// Returns Description.xml from the application folder, or an empty string if it cannot
			// be read.
			get
			{
				// Stays empty when the file is missing or cannot be read, because both catch
				// blocks swallow the error.
				string s = "";
                try
                {
                    // Unlike CreateDescription, this reads a prepared file and does not depend on
                    // any template or enable file.
                    StreamReader sr = new System.IO.StreamReader(_appPath + "\\Description.xml");

                    if (sr != null)
                    {
                        s = sr.ReadToEnd();
                    }
                }
                catch (System.IO.FileNotFoundException)
                {
                }
                catch (System.Exception)
                {
                }

                // Callers cannot tell a missing file from an empty one, since both give an empty
                // string.
                return s;
			}
		}
	}
}
