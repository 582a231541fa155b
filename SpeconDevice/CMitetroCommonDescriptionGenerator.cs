using System;
using System.Runtime.InteropServices;
using System.Text;

namespace SpeconDevice
{
    /// <summary>
    /// Common part of the Specon description generators. Every generator first calls
    /// CreateAllVariables(pSrc), which fills the device information marker. The generators whose
    /// devices differ only in their record layout take the whole tree from the six-flag
    /// CreateAllVariables below; each sets in its constructor the sizes of its record and the
    /// groups its RECORD enum has after COMMON. The kinds are those the devices' 019 parsers
    /// accept, e.g. DriverItem___AllVariables.Record.ArchiveNs.3.SostInputs.2.BitArray_37.
    /// </summary>
    public class CMitetroCommonDescriptionGenerator
    {
        /// <summary>
        /// A record group after Common: its kind, display name and item count (UInt32 items
        /// numbered from 1; NasosSost holds that many pumps of five items each).
        /// </summary>
        protected struct TGroup
        {
            public string Kind, Name;
            public int Count;
            public TGroup(string kind, string name, int count) { Kind = kind; Name = name; Count = count; }
        }

        /// <summary>AnalogParams.1 .. m_AnalogCnt.</summary>
        protected int m_AnalogCnt = 64;
        /// <summary>
        /// AvarPredSit.1 .. m_AvarPredSitCnt, one per situation, written for flags of 2 and more;
        /// the packed words BitArray_(m_AvarPredSitCnt + 1) .. follow, m_AvarPredSitParts of them.
        /// </summary>
        protected int m_AvarPredSitCnt = 1680;
        protected int m_AvarPredSitParts = 54;
        protected TGroup[] m_Groups = new TGroup[0];

        /// <summary>
        /// The groups of the pump station controllers (RECORD SOST_K .. SOST_NASOS_GR); a group of
        /// no items is left out.
        /// </summary>
        protected static TGroup[] NasosGroups(int sostK, int sostReg, int sostMech, int nasos, int nasosGr)
        {
            return new TGroup[] { new TGroup("SostK", "Состояние горелок", sostK), new TGroup("SostReg", "Состояние рег-ов", sostReg),
                                  new TGroup("SostMech", "Состояние ИМ", sostMech), new TGroup("NasosSost", "Состояние насосов", nasos),
                                  new TGroup("NasosGrSost", "Сост.насосн.групп", nasosGr) };
        }

        /// <summary>
        /// Fills the device information marker with the six items every Specon parser accepts.
        /// </summary>
        public string CreateAllVariables(string pSrc)
        {
            StringBuilder sb = new StringBuilder();
            string[] names = { "DeviceType", "Тип прибора", "SoftwareVersion", "Прогр. версия", "HardwareVersion", "Апп. версия",
                               "ByteOrder", "Порядок байт", "WordOrder", "Порядок слов", "ReleaseDate", "Дата создания ПО" };
            for (int i = 0; i < names.Length; i += 2)
                Item(sb, "AllVariables.DeviceInfo." + names[i], names[i + 1], false, "System.String", false);
            return pSrc.Replace("<!--***AllVariables_DeviceInfo***-->", sb.ToString());
        }

        /// <summary>
        /// Name of the situation with the 0-based index, as the generator's FormStrNameNs writes it
        /// from the device's table (SK-264, SK-321 and SK-602 RD, in the native SKWriteExecutors.dll;
        /// where that fails the callers name it "ERROR NS k"). A generator without one names none,
        /// and the callers show an unnamed situation as "Резерв k".
        /// </summary>
        public unsafe string GetStrAvarPredSitName(int index)
        {
            IFormStrNameNs generator = this as IFormStrNameNs;
            if (generator == null)
                return "";
            sbyte* name = stackalloc sbyte[256];
            generator.FormStrNameNs(name, (ushort) index);
            return new string(name);
        }

        /// <summary>
        /// Fills the template of a Specon device. The manual control, start/stop and parameter
        /// markers are filled wherever the template has them. A zero flag leaves its section's
        /// marker as it is; for the current, archive, register and NS sections a flag of 2 and
        /// more also writes one item per situation.
        /// </summary>
        public string CreateAllVariables(string pSrc, int EnableCurrent, int EnableCurrentArchive,
                                         int EnableArchiveRegister, int EnableArchiveEvents,
                                         int EnableArchiveAdmin, int EnableArchiveNs)
        {
            pSrc = CreateAllVariables(pSrc);
            pSrc = pSrc.Replace("<!--***IF_MANUAL_MANAGE***-->", Command("ManualManage", "Ручное управление",
                "MechType|Тип механизма|System.UInt32|MechNo|№ механизма|System.UInt32|Cmd|Тип команды|System.UInt32|"
                + "Tout|Время вкл.(сек.)|System.Single|Exe|Выполнить|System.UInt32"));
            pSrc = pSrc.Replace("<!--***IF_PUSK_OSTANOV_MANAGE***-->", Command("PuskOstanovManage", "ПУСК/СТОП",
                "Password|Пароль|System.String|Cmd|Команда|System.UInt32"));
            pSrc = pSrc.Replace("<!--***IF_ABSTRACT_PARAMS***-->", Command("AbstractParams", "Изм. параметров",
                "ParNo|№ пар-ра|System.UInt32|Value|Значение|System.Single|ExtValue|Доп.значение|System.UInt16|"
                + "Password|Пароль|System.String|Exe|Выполнить|System.UInt32"));

            if (EnableCurrent != 0)
                pSrc = Section(pSrc, "CURRENT_RECORD", "CurrentRecord", "Текущие", Record("Current", false, EnableCurrent - 1));
            if (EnableCurrentArchive != 0)
                pSrc = Section(pSrc, "ARCHIVE_CURRENT", "ArchiveCurrent", "Архив",
                               Record("ArchiveCurrent", true, EnableCurrentArchive - 1));
            if (EnableArchiveRegister != 0)
                pSrc = Section(pSrc, "ARCHIVE_REGISTER", "ArchiveRegister", "Регистратор",
                               Record("ArchiveRegister", true, EnableArchiveRegister - 1));
            if (EnableArchiveEvents != 0)
                pSrc = Section(pSrc, "ARCHIVE_CHANGE_BD", "ArchiveChangeBD", "Архив изменений БД", Text("ArchiveChangeBD"));
            if (EnableArchiveAdmin != 0)
                pSrc = Section(pSrc, "ARCHIVE_ADMIN_EVENTS", "ArchiveAdminEvent", "Архив адм. событий", Text("ArchiveAdminEvent"));
            if (EnableArchiveNs != 0)
            {
                StringBuilder sb = new StringBuilder();
                for (int i = 1; i <= 10; i++)
                {
                    Open(sb, "AllVariables.Record.ArchiveNs." + i, "Файл " + i);
                    sb.Append(Record("ArchiveNs." + i, true, EnableArchiveNs - 1)).Append("</Element>\r\n");
                }
                pSrc = Section(pSrc, "ARCHIVE_NS", "ArchiveNs", "Архив НС", sb);
            }
            return pSrc;
        }

        /// <summary>Puts the group Record.&lt;kind&gt; holding the items in place of IF_ENABLE_&lt;marker&gt;.</summary>
        static string Section(string pSrc, string marker, string kind, string name, StringBuilder items)
        {
            StringBuilder sb = new StringBuilder();
            Open(sb, "AllVariables.Record." + kind, name);
            sb.Append(items).Append("</Element>\r\n");
            return pSrc.Replace("<!--***IF_ENABLE_" + marker + "***-->", sb.ToString());
        }

        /// <summary>The one item of a log: Record.&lt;kind&gt;.Text.</summary>
        static StringBuilder Text(string kind)
        {
            StringBuilder sb = new StringBuilder();
            Item(sb, "AllVariables.Record." + kind + ".Text", "Запись", true, "System.String", false);
            return sb;
        }

        /// <summary>
        /// A command group: the writeable items given as kind|name|type triples, then the
        /// read-only Result.
        /// </summary>
        static string Command(string kind, string name, string items)
        {
            StringBuilder sb = new StringBuilder();
            string[] f = items.Split('|');
            Open(sb, "AllVariables." + kind, name);
            for (int i = 0; i < f.Length; i += 3)
                Item(sb, "AllVariables." + kind + "." + f[i], f[i + 1], false, f[i + 2], true);
            Item(sb, "AllVariables." + kind + ".Result", "Результат", false, "System.String", false);
            return sb.Append("</Element>\r\n").ToString();
        }

        /// <summary>One record under AllVariables.Record.&lt;recordType&gt;.</summary>
        StringBuilder Record(string recordType, bool isArchive, int EnableNsBits)
        {
            string p = "AllVariables.Record." + recordType + ".";
            StringBuilder sb = new StringBuilder();
            int i, j;

            Open(sb, p + "Chrono", "Дата/Время");
            Item(sb, p + "Chrono.1", "Дата/Время", isArchive, "System.DateTime", false);
            sb.Append("</Element>\r\n");
            Open(sb, p + "AnalogParams", "Аналоговые параметры");
            for (i = 1; i <= m_AnalogCnt; i++)
                Item(sb, p + "AnalogParams." + i, i.ToString(), isArchive, "System.Single", false);
            sb.Append("</Element>\r\n");

            Open(sb, p + "AvarPredSit", "Авар.-пред. ситуации");
            int errors = 0, reserves = 0;
            for (i = 0; EnableNsBits > 0 && i < m_AvarPredSitCnt; i++)
            {
                string name;
                try
                {
                    name = GetStrAvarPredSitName(i);
                }
                catch (Exception)
                {
                    name = "ERROR NS " + errors++;
                }
                if (name == "")
                    name = "Резерв " + ++reserves;
                Item(sb, p + "AvarPredSit." + (i + 1), (i + 1) + " " + name, isArchive, "System.Boolean", false);
            }
            for (i = 0; i < m_AvarPredSitParts; i++)
                Item(sb, p + "AvarPredSit.BitArray_" + (m_AvarPredSitCnt + 1 + i), "Битовый массив (32 бита, часть " + (i + 1) + ")",
                     isArchive, "System.UInt32", false);
            sb.Append("</Element>\r\n");

            Open(sb, p + "SysSost", "Сост. системы");
            Item(sb, p + "SysSost.String", "Строка", isArchive, "System.String", false);
            Item(sb, p + "SysSost.Number", "Число", isArchive, "System.UInt32", false);
            sb.Append("</Element>\r\n");

            // Ten modules of 36 inputs or outputs and two packed words each
            // (m_MaxInOutItemsCnt = 38), written whatever the flags.
            foreach (string g in new string[] { "SostInputs|Состояние входов", "SostOutputs|Состояние выходов" })
            {
                string kind = g.Split('|')[0];
                Open(sb, p + kind, g.Split('|')[1]);
                for (i = 1; i <= 10; i++)
                {
                    Open(sb, p + kind + "." + i, "Модуль № " + i);
                    for (j = 1; j <= 36; j++)
                        Item(sb, p + kind + "." + i + "." + j, j.ToString(), isArchive, "System.Boolean", false);
                    for (j = 1; j <= 2; j++)
                        Item(sb, p + kind + "." + i + ".BitArray_" + (36 + j), "Битовый массив (32 бита, часть " + j + ")",
                             isArchive, "System.UInt32", false);
                    sb.Append("</Element>\r\n");
                }
                sb.Append("</Element>\r\n");
            }

            Open(sb, p + "Common", "Общие");
            Item(sb, p + "Common.CauseOfAvar", "Причина аварии", isArchive, "System.String", false);
            Item(sb, p + "Common.BlockedZno", "Заблокированная защита", isArchive, "System.String", false);
            Item(sb, p + "Common.CurrentOper", "Оператор", isArchive, "System.String", false);
            sb.Append("</Element>\r\n");

            string[] nasos = { "ToutResurs", "tресурс", "ToutAvarNasos", "tавар", "Purpose", "Назнач.",
                               "SostZadw", "Сост.задв.", "SostZadwAfter", "Сост.задв.после" };
            foreach (TGroup g in m_Groups)
            {
                if (g.Count == 0)
                    continue;
                Open(sb, p + g.Kind, g.Name);
                for (i = 1; i <= g.Count; i++)
                {
                    if (g.Kind != "NasosSost")
                    {
                        Item(sb, p + g.Kind + "." + i, i.ToString(), isArchive, "System.UInt32", false);
                        continue;
                    }
                    Open(sb, p + g.Kind + "." + i, i.ToString());
                    for (j = 0; j < nasos.Length; j += 2)
                        Item(sb, p + g.Kind + "." + i + "." + nasos[j], nasos[j + 1], isArchive, "System.UInt32", false);
                    sb.Append("</Element>\r\n");
                }
                sb.Append("</Element>\r\n");
            }
            return sb;
        }

        static void Open(StringBuilder sb, string path, string name)
        {
            sb.Append("<Element category=\"Group\" kind=\"Group___").Append(path).Append("\" displayName=\"").Append(name).Append("\">\r\n");
        }

        static void Item(StringBuilder sb, string path, string name, bool isArchive, string valueType, bool isWriteable)
        {
            sb.Append("<Element category=\"DriverItem\" kind=\"DriverItem___").Append(path).Append("\" displayName=\"").Append(name)
              .Append("\" isArchive=\"").Append(isArchive ? "true" : "false").Append("\">\r\n")
              .Append("<Property name=\"Interval\" displayName=\"Период подписки\" defaultValue=\"00:00:00\">\r\n")
              .Append("<Type valueType=\"System.TimeSpan\" />\r\n</Property>\r\n")
              .Append("<Property standartKind=\"IsWriteable\" displayName=\"Запись разреш.\" defaultValue=\"").Append(isWriteable ? "true" : "false")
              .Append("\" isReadOnly=\"true\" isRuntime=\"false\">\r\n<Type valueType=\"System.Boolean\" />\r\n</Property>\r\n")
              .Append("<Property standartKind=\"ValueType\" displayName=\"Тип данных\" defaultValue=\"").Append(valueType)
              .Append("\" isReadOnly=\"true\" isRuntime=\"false\">\r\n<Type valueType=\"System.String\" />\r\n</Property>\r\n</Element>\r\n");
        }
    }

    /// <summary>A generator that names situations from its device's table (GetStrAvarPredSitName).</summary>
    public interface IFormStrNameNs
    {
        /// <summary>Writes the NUL-terminated name of situation Num into ptrStr.</summary>
        unsafe void FormStrNameNs(sbyte* ptrStr, ushort Num);
    }
}

/// <summary>
/// The situation name formatters of the SK-264 and SK-602 RD generators: native functions of the
/// controller library, imported as 006 imports FormStrNameNs_321.
/// </summary>
internal partial class Module1
{
    [DllImport("SKWriteExecutors.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static unsafe extern void FormStrNameNs_264(sbyte* ptrStr, [MarshalAs(UnmanagedType.U2)] ushort Num);

    [DllImport("SKWriteExecutors.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    internal static unsafe extern void FormStrNameNs_601(sbyte* ptrStr, [MarshalAs(UnmanagedType.U2)] ushort Num);
}
