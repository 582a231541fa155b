/*
 * Tests of the description generator. One runs the shipped program under mono in a temporary copy
 * of the build folder and reads the Description.xml it writes, checking that all 16 device types
 * appear with chosen items. The others call DescriptionGenerator.CreateDescription in-process on a
 * folder where DeviceConfig.txt enables a single device and an enable file sets its flags, then
 * search the returned text. Every test builds and deletes its own folder.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using Xunit;

namespace Torleria.Tests
{
    public class DescriptionGeneratorTests
    {
        static string BinFolder => Path.GetDirectoryName(typeof(DescriptionGeneratorTests).Assembly.Location);

        /// <summary>A folder holding the program, the driver and the templates, as shipped.</summary>
        static string ProgramFolder()
        {
            // A random name under the temp folder keeps tests apart; the caller deletes the
            // folder.
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            string[] program = { "DescriptionGenerator.exe", "Torleria.OPC.Generation8.dll", "InSAT.MasterOpc.Sdk.dll" };
            // The templates are matched by pattern and the binaries by name. File.Copy throws if
            // one of the three binaries is missing from the build folder, failing the test before
            // the program runs.
            foreach (string f in Directory.GetFiles(BinFolder, "Config_*.xml").Concat(program.Select(n => Path.Combine(BinFolder, n))))
                File.Copy(f, Path.Combine(folder, Path.GetFileName(f)));
            return folder;
        }

        [Fact]
        public void ProgramWritesTheDescriptionOfAllSixteenDevices()
        {
            string folder = ProgramFolder();
            // UseShellExecute must be false for EnvironmentVariables to reach the child process.
            var start = new ProcessStartInfo("mono", "DescriptionGenerator.exe") { UseShellExecute = false, WorkingDirectory = folder };
            // Makes mono resolve file paths case-insensitively and accept backslash separators.
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            // The exit code is not checked; a run that writes no Description.xml fails at
            // XmlReader.Create below.
            Process.Start(start).WaitForExit();

            // Reading it through checks it is well-formed; item kinds are collected per device.
            var items = new Dictionary<string, HashSet<string>>();
            // The kind of the device element read last. Every other Element is filed under it, so
            // a non-device Element must never come before the first device, because items[null]
            // throws.
            string device = null;
            // Counted apart from the device elements, so the category list and the element tree
            // are checked separately.
            int categories = 0;
            using (XmlReader r = XmlReader.Create(Path.Combine(folder, "Description.xml")))
                while (r.Read())
                    if (r.NodeType == XmlNodeType.Element && r.Name == "Element" && r.GetAttribute("category") == "GroupDevice")
                        items[device = r.GetAttribute("kind")] = new HashSet<string>();
                    else if (r.NodeType == XmlNodeType.Element && r.Name == "Element")
                        items[device].Add(r.GetAttribute("kind"));
                    else if (r.NodeType == XmlNodeType.Element && r.Name == "Category" && r.GetAttribute("name") == "GroupDevice")
                        categories++;
            // Deleted before the asserts, so a failing assertion does not leave the folder behind.
            Directory.Delete(folder, true);

            // One category for each ProgTypes member.
            Assert.Equal(16, categories);
            var expected = new Dictionary<string, string>
            {
                { "IM_Device", "AllVariables.CommPort.NetAddress" },
                { "Vkt8_Device", "AllVariables.Gas.ArchDec.DateTime" },
                { "Specon_SK360_Device", "AllVariables.Record.ArchiveNs.10.Common.CurrentOper" },
                { "Specon_SK224_Device", "AllVariables.Record.Current.NasosSost.2.SostZadwAfter" },
                { "Specon_SK601_Device", "AllVariables.AbstractParams.ExtValue" },
                { "Specon_SK321_Device", "AllVariables.Record.Current.Valve.14" },
                { "Specon_SK124_Device", "AllVariables.Record.ArchiveRegister.SostMech.28" },
                { "Specon_SK244_Device", "AllVariables.ManualManage.Exe" },
                { "Specon_SK290_Device", "AllVariables.Record.ArchiveCurrent.SostK.6" },
                { "Specon_SK601_RD_Device", "AllVariables.PuskOstanovManage.Password" },
                { "Specon_SK264_Device", "AllVariables.Record.Current.NasosGrSost.1" },
                { "Specon_SK411_Device", "AllVariables.Record.Current.Latch.22" },
                { "Specon_SK321RTP_Device", "AllVariables.Record.ArchiveNs.1.SostOutputs.10.BitArray_38" },
                { "Specon_SK244BKZ_Device", "AllVariables.DeviceInfo.ReleaseDate" },
                { "Specon_SK295_Device", "AllVariables.Record.ArchiveChangeBD.Text" },
                { "Specon_SK296_Device", "AllVariables.Record.Current.NasosSost.8.Purpose" },
            };
            // Both sides are sorted, so only the set of device kinds matters, not their order in
            // the file.
            Assert.Equal(expected.Keys.OrderBy(k => k), items.Keys.OrderBy(k => k));
            foreach (var e in expected)
            {
                Assert.Contains("Connection", items[e.Key]);
                // Each device must offer its Connection item and one deep item chosen for it, with
                // the DriverItem___ prefix that item kinds carry.
                Assert.Contains("DriverItem___" + e.Value, items[e.Key]);
            }
            Assert.Contains("DriverItem___AllVariables.Common.CurrentDateTime", items["Vkt8_Device"]);
            Assert.Contains("DriverItem___AllVariables.Record.Current.Noria.3", items["Specon_SK601_Device"]);
            // Items that belong to one device type must not appear in another type's tree.
            Assert.DoesNotContain("DriverItem___AllVariables.Record.Current.NasosSost.1.Purpose", items["Specon_SK124_Device"]);
            Assert.DoesNotContain("DriverItem___AllVariables.ManualManage.Exe", items["Specon_SK360_Device"]);
        }

        /// <summary>Only the named device enabled, with its enable file.</summary>
        static string Description(string device, string enableFile, string enables)
        {
            string folder = ProgramFolder();
            // Every device type is listed as disabled, and only the line equal to the name plus
            // "=0" turns to 1. Because the match includes "=", a name that begins a longer name
            // with a suffix enables only its own line, and a name not in the list leaves all 16
            // off. The file is written in Windows-1251 rather than UTF-8.
            File.WriteAllText(Path.Combine(folder, "DeviceConfig.txt"), ("Периферийный модуль=0\r\nВКТ-8=0\r\nСПЕКОН СК-360=0\r\nСПЕКОН СК-224=0\r\n"
                + "СПЕКОН СК-602 ДСП=0\r\nСПЕКОН СК-321=0\r\nСПЕКОН СК-124=0\r\nСПЕКОН СК-244=0\r\nСПЕКОН СК-290=0\r\nСПЕКОН СК-602 РД=0\r\n"
                + "СПЕКОН СК-264=0\r\nСПЕКОН СК-411=0\r\nСПЕКОН СК-321 РТП=0\r\nСПЕКОН СК-244 БКЗ=0\r\nСПЕКОН СК-295=0\r\nСПЕКОН СК-296=0\r\n")
                .Replace(device + "=0", device + "=1"), Encoding.GetEncoding(1251));
            // The device's own enable flags; an empty text sets no flags.
            File.WriteAllText(Path.Combine(folder, enableFile), enables);
            // Generated in-process from the folder, without running the program.
            string description = new Torleria.OPC.Generation8.DescriptionGenerator(folder).CreateDescription();
            Directory.Delete(folder, true);
            return description;
        }

        [Fact]
        public void EnableFlagsDropSectionsAndFromTwoAddOneItemPerSituation()
        {
            // Current records are set to 2, and the current and NS archives are switched off.
            string s = Description("СПЕКОН СК-411", "SK_411_ConfigDataEnable.txt", "CURRENT_RECORD_ENABLE=2\r\nARCHIVE_CURRENT_ENABLE=0\r\nARCHIVE_NS_ENABLE=0\r\n");

            // Only the enabled device appears in the description.
            Assert.DoesNotContain("kind=\"Specon_SK244_Device\"", s);
            Assert.DoesNotContain(".Record.ArchiveCurrent.", s);
            Assert.DoesNotContain(".Record.ArchiveNs.", s);
            // The template's marker comment for the NS archive stays in the output even though the
            // section it guards is gone.
            Assert.Contains("<!--***IF_ENABLE_ARCHIVE_NS***-->", s);
            // With the flag at 2, situation items appear both as numbered current items and as
            // BitArray_ items in the register archive, while the plain numbered register item is
            // absent.
            Assert.Contains("\"DriverItem___AllVariables.Record.Current.AvarPredSit.1305\"", s);
            Assert.Contains("\"DriverItem___AllVariables.Record.ArchiveRegister.AvarPredSit.BitArray_1306\"", s);
            Assert.DoesNotContain("\"DriverItem___AllVariables.Record.ArchiveRegister.AvarPredSit.1\"", s);
        }

        [Fact]
        public void AVkt8ArchiveSwitchedOffIsLeftOutOfBothTrees()
        {
            // Only the hourly archive flag is switched off.
            string s = Description("ВКТ-8", "VKT8_ConfigDataEnable.txt", "ARCHIVE_HOUR=0\r\n");

            // Both the Warm and Gas trees lose their hourly archive, while the daily archive
            // stays.
            Assert.DoesNotContain(".Warm.ArchHour", s);
            Assert.DoesNotContain(".Gas.ArchHour", s);
            Assert.Contains("\"Group___AllVariables.Gas.ArchDaily\"", s);
        }

        [Fact]
        public void DotsInDisplayNamesBecomeSpaces()
        {
            // The enable file is empty; only display names are checked here.
            string s = Description("СПЕКОН СК-411", "SK_411_ConfigDataEnable.txt", "");

            // Each dot becomes one space, so a dot followed by a space leaves the double space
            // expected here.
            Assert.Contains("kind=\"DriverItem___AllVariables.DeviceInfo.SoftwareVersion\" displayName=\"Прогр  версия\"", s);
            Assert.Contains("displayName=\"Время вкл (сек )\"", s);
        }
    }
}
