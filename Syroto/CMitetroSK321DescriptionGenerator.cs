/*
 * Builds an XML description of an SK321 device's variables by text substitution.
 * CreateAllVariables first lets the base class produce a template. It then swaps XML comment
 * markers such as <!--***IF_ENABLE_CURRENT_RECORD***--> for generated Group and DriverItem
 * elements. Each enabled section wraps an inner marker in a Group element and hands that small
 * string to a builder, which replaces the inner marker with its own content. The record builders
 * share one shape: a Group header, DriverItem elements made by filling ###...### placeholders in a
 * fixed template, and a closing </Element>; the dotted kind paths come from the path the caller
 * passes, so the nesting of the text matches the kind names. The generators keep no state between
 * calls, and FormStrNameNs simply forwards a raw C string pointer and a number to a native
 * library.
 */
using System;
using System.Text;

using SpeconDevice;
using System.Runtime.InteropServices;

namespace Syroto
{
    /// <summary>
    /// Extends the common description generator with the SK321 record layout and implements
    /// IFormStrNameNs through FormStrNameNs. A caller needs only CreateAllVariables for the full
    /// document. The other public methods are its steps; each returns a fragment whose elements are
    /// opened and closed within that same fragment.
    /// </summary>
    public class CMitetroSK321DescriptionGenerator : CMitetroCommonDescriptionGenerator, IFormStrNameNs
    {
        #region Функции для создания описания переменных

        /// <summary>
        /// Each Enable argument acts as a switch. Zero leaves that section's IF_ marker in the text
        /// untouched, and any other value, negative ones included, replaces it. For EnableCurrent,
        /// EnableCurrentArchive, EnableArchiveRegister and EnableArchiveNs, the value minus one is
        /// passed on as EnableNsBits, and the per-bit NS items appear only when that result is
        /// above zero. Example: EnableCurrent = 1 gives 0, so the current record carries only the
        /// 86 bit-array words; EnableCurrent = 2 gives 1 and adds the 2728 single-bit items as
        /// well.
        /// </summary>
        public string CreateAllVariables(string pSrc
            ,
            int EnableCurrent,
            int EnableCurrentArchive,
            int EnableArchiveRegister,
            int EnableArchiveEvents,
            int EnableArchiveAdmin,
            int EnableArchiveNs
            )
        {
            // The base pass runs first because the IF_ markers handled below must be present in
            // the text once it returns. A marker that is not there is simply not found, and
            // Replace then leaves the text as it was.
            pSrc = base.CreateAllVariables(pSrc);

            //Включение/отключение переменных для управления вручную
            //Создание переменных для управления вручную
            string allVarManual = CreateAllVariables_ManualManage();
            // Manual management is not behind a flag: its group is built and inserted on every
            // call, wherever the IF_MANUAL_MANAGE marker occurs.
            pSrc = pSrc.Replace("<!--***IF_MANUAL_MANAGE***-->", allVarManual);

            //Включение/отключение текущих переменных
            if(EnableCurrent != 0)
            {
                //Создание текущих переменных
                string varTemp = "";
                // The wrapper is built in a separate builder so that only this small string, not
                // the whole document, is searched for the inner marker by the record builder.
                StringBuilder varTempBuilder = new StringBuilder("");
                // The wrapper Group's kind, AllVariables.Record.CurrentRecord, is written here by
                // hand, while the items inside take their paths from the record type "Current"
                // passed below, so they read AllVariables.Record.Current.
                varTemp = "<Element category=\"Group\" "
                    +"kind=\"Group___AllVariables.Record.CurrentRecord\" "
                    +"displayName=\"Текущие\">\r\n";
                varTempBuilder.Append(varTemp);
                // The inner marker line ends with \r\n, but the replace key passed below does not
                // include it, so a line break stays after the generated record and before
                // </Element>.
                varTemp = "<!--***AllVariables_CurrentRecord***-->\r\n";
                varTempBuilder.Append(varTemp);
                varTemp = "</Element>\r\n";
                varTempBuilder.Append(varTemp);


                // isArchive is 0 only for this section, so the current record's items carry
                // isArchive="false"; the three other sections that use
                // CreateAllVariables_CurrentRecord pass 1.
                varTempBuilder = new StringBuilder
                    (CreateAllVariables_CurrentRecord(varTempBuilder.ToString(),
                    "Current", 0, "<!--***AllVariables_CurrentRecord***-->"
                    , EnableCurrent - 1));

                // Replace swaps every occurrence of the marker; if the template holds none, pSrc
                // is returned unchanged and no error is raised.
                pSrc = pSrc.Replace("<!--***IF_ENABLE_CURRENT_RECORD***-->", varTempBuilder.ToString());
            }

            //Включение/отключение текущих переменных архива
            if (EnableCurrentArchive != 0)
            {
                //Создание текущих переменных архива
                string varTemp = "";
                // Same wrapper pattern as the current section; the wrapper kind and the record
                // type both use ArchiveCurrent, so Group___AllVariables.Record.ArchiveCurrent
                // holds items under AllVariables.Record.ArchiveCurrent.
                StringBuilder varTempBuilder = new StringBuilder("");
                varTemp = "<Element category=\"Group\" "
                    + "kind=\"Group___AllVariables.Record.ArchiveCurrent\" "
                    + "displayName=\"Архив\">\r\n";
                varTempBuilder.Append(varTemp);
                varTemp = "<!--***AllVariables_ArchiveCurrent***-->\r\n";
                varTempBuilder.Append(varTemp);
                varTemp = "</Element>\r\n";
                varTempBuilder.Append(varTemp);


                // Passing 1 marks every item of this record as archived, and EnableCurrentArchive
                // - 1 decides whether the 2728 per-bit NS items are added.
                varTempBuilder = new StringBuilder(CreateAllVariables_CurrentRecord(varTempBuilder.ToString(),
                    "ArchiveCurrent", 1, "<!--***AllVariables_ArchiveCurrent***-->"
                    , EnableCurrentArchive - 1));

                pSrc = pSrc.Replace("<!--***IF_ENABLE_ARCHIVE_CURRENT***-->", varTempBuilder.ToString());
            }

            //Включение/отключение архивного регистратора
            if (EnableArchiveRegister != 0)
            {
                //Создание переменных регистратора
                string varTemp = "";
                StringBuilder varTempBuilder = new StringBuilder("");
                varTemp = "<Element category=\"Group\" "
                    + "kind=\"Group___AllVariables.Record.ArchiveRegister\" "
                    + "displayName=\"Регистратор\">\r\n";
                varTempBuilder.Append(varTemp);
                varTemp = "<!--***AllVariables_ArchiveRegister***-->\r\n";
                varTempBuilder.Append(varTemp);
                varTemp = "</Element>\r\n";
                varTempBuilder.Append(varTemp);


                // The register record has the same eleven groups as the current one; it differs
                // only in record type, the archived flag, and its own enable value minus one.
                varTempBuilder = new StringBuilder(CreateAllVariables_CurrentRecord(varTempBuilder.ToString(),
                    "ArchiveRegister", 1, "<!--***AllVariables_ArchiveRegister***-->"
                    , EnableArchiveRegister - 1));

                pSrc = pSrc.Replace("<!--***IF_ENABLE_ARCHIVE_REGISTER***-->", varTempBuilder.ToString());
            }

            // Включение архив изменений БД
            if (EnableArchiveEvents != 0)
            {
                string varTemp = "";
                // Unlike the record sections, the database-change archive takes no count from
                // EnableArchiveEvents: any nonzero value gives the same single item.
                StringBuilder varTempBuilder = new StringBuilder("");
                varTemp = "<Element category=\"Group\" "
                    + "kind=\"Group___AllVariables.Record.ArchiveChangeBD\" "
                    + "displayName=\"Архив изменений БД\">\r\n";
                varTempBuilder.Append(varTemp);
                varTemp = "<!--***AllVariables_ArchiveChangeBD***-->\r\n";
                varTempBuilder.Append(varTemp);
                varTemp = "</Element>\r\n";
                varTempBuilder.Append(varTemp);


                // The builder receives the wrapper text and replaces the ArchiveChangeBD marker
                // inside it itself, so the marker string here and the one in that method must stay
                // identical.
                varTempBuilder = new StringBuilder(CreateAllVariables_ArchiveChangeBDRecord(varTempBuilder.ToString()));


                pSrc = pSrc.Replace("<!--***IF_ENABLE_ARCHIVE_CHANGE_BD***-->", varTempBuilder.ToString());
            }

            // Включение/отключение архива админических событий
            if (EnableArchiveAdmin != 0)
            {
                string varTemp = "";
                // Same pattern as the database-change section, with the ArchiveAdminEvent marker
                // and kind.
                StringBuilder varTempBuilder = new StringBuilder("");

                varTemp = "<Element category=\"Group\" "
                    + "kind=\"Group___AllVariables.Record.ArchiveAdminEvent\" "
                    + "displayName=\"Архив адм. событий\">\r\n";
                varTempBuilder.Append(varTemp);
                varTemp = "<!--***AllVariables_ArchiveAdminEvent***-->\r\n";
                varTempBuilder.Append(varTemp);
                varTemp = "</Element>\r\n";
                varTempBuilder.Append(varTemp);


                // Only the wrapper string is passed; the builder fixes its own path and marker, so
                // this call has no flag or count to forward.
                varTempBuilder = new StringBuilder(CreateAllVariables_ArchiveAdminEventRecord(varTempBuilder.ToString()));

                pSrc = pSrc.Replace("<!--***IF_ENABLE_ARCHIVE_ADMIN_EVENTS***-->", varTempBuilder.ToString());
            }

            // Включение/отключение архива НС
            if (EnableArchiveNs != 0)
            {
                string varTemp = "";
                // The NS archive wrapper holds ten file groups rather than one record, so its
                // content is much larger than the other sections'.
                StringBuilder varTempBuilder = new StringBuilder("");

                varTemp = "<Element category=\"Group\" "
                    + "kind=\"Group___AllVariables.Record.ArchiveNs\" "
                    + "displayName=\"Архив НС\">\r\n";
                varTempBuilder.Append(varTemp);
                varTemp = "<!--***AllVariables_ArchiveNs***-->\r\n";
                varTempBuilder.Append(varTemp);
                varTemp = "</Element>\r\n";
                varTempBuilder.Append(varTemp);


                // Here the marker is passed explicitly, unlike the change and admin builders, and
                // EnableArchiveNs - 1 reaches the AvarPredSit group of each of the ten files.
                varTempBuilder = new StringBuilder(CreateAllVariables_ArchiveNs(varTempBuilder.ToString(), 
                    "<!--***AllVariables_ArchiveNs***-->",
                    EnableArchiveNs - 1));

                pSrc = pSrc.Replace("<!--***IF_ENABLE_ARCHIVE_NS***-->", varTempBuilder.ToString());
            }

            // Sections whose flag was zero leave their IF_ marker comment in the returned text.
            return pSrc;
        }

        /// <summary>
        /// Функция создает XML-описание для текущих переменных
        /// </summary>
        /// <param name="pSrc">Текущий XML-документ</param>
        /// <param name="pRecordType">Текущий тип записи</param>
        /// <param name="isArchive">Является ли архивом</param>
        /// <param name="pReplaceStr">Строка для замены в конце функции</param>
        /// <returns>Новый XML-документ</returns>
        public string CreateAllVariables_CurrentRecord(string pSrc, string pRecordType, int isArchive, string pReplaceStr
            , int EnableNsBits
            )
        {
            // Builds the eleven groups of one record under AllVariables.Record.<pRecordType> and
            // puts them in place of pReplaceStr inside pSrc. Apart from isArchive, only
            // EnableNsBits changes the content, and it reaches AvarPredSit alone; the discrete
            // inputs and outputs get the fixed value 2, which turns their per-bit items on. One
            // record holds 652 DriverItems with NS bits off (1 Chrono, 64 analog, 86 bit arrays, 2
            // system, 380 discrete, 3 common, 24 SostReg, 20 mechanism, 60 pump, 12 pump-group)
            // and 3380 with them on.
            string pBaseSrc = null;
            StringBuilder pNewSrcBuilder = new StringBuilder("");

            // Записываем базовый путь
            pBaseSrc = "AllVariables.Record.###RECORD_TYPE###";
            // Example: pRecordType "ArchiveRegister" gives "AllVariables.Record.ArchiveRegister",
            // which matches the kind of the wrapper Group that CreateAllVariables writes. For the
            // NS files the type is "ArchiveNs.3", which gives "AllVariables.Record.ArchiveNs.3".
            pBaseSrc = pBaseSrc.Replace("###RECORD_TYPE###", pRecordType);


            //Создаем переменные группы Chrono (дата/время)
            string chrono = CreateAllVariables_CurrentRecord_Chrono(pBaseSrc, isArchive);

            //Создаем переменные группы AnalogParams
            string analogs = CreateAllVariables_CurrentRecord_AnalogParams(pBaseSrc, isArchive);

            //Создаем переменные группы AvarPredSit
            string avarSituations = CreateAllVariables_CurrentRecord_AvarPredSit(pBaseSrc, isArchive, EnableNsBits);

            //Создаем переменные группы SysSost
            string systemState = CreateAllVariables_CurrentRecord_SysSost(pBaseSrc, isArchive);

            //Создаем переменные группы SostInputs
            string discreteInputs = CreateAllVariables_CurrentRecord_DiscreteInputs(pBaseSrc, isArchive, 2);

            //Создаем переменные группы SostOutputs
            string discreteOutputs = CreateAllVariables_CurrentRecord_DiscreteOutputs(pBaseSrc, isArchive, 2);

            //Создаем переменные группы Common
            string group_Common = CreateAllVariables_CurrentRecord_Common(pBaseSrc, isArchive);

            //Создаем переменные группы SostReg
            string group_SostReg = CreateAllVariables_CurrentRecord_SostReg(pBaseSrc, isArchive);

            //Создаем переменные группы Mechanisms
            string mechanisms = CreateAllVariables_CurrentRecord_SostMech(pBaseSrc, isArchive);

            //Создаем переменные группы NasosSost
            string nasoses = CreateAllVariables_CurrentRecord_NasosSost(pBaseSrc, isArchive);

            //Создаем переменные группы NasosGrSost
            string nasosGroups = CreateAllVariables_CurrentRecord_NasosGrSost(pBaseSrc, isArchive);

            // The order of these Append calls fixes the order of the groups in the output. Each
            // group is already a complete string, so reordering them changes no kind path.
            pNewSrcBuilder.Append(chrono);
            pNewSrcBuilder.Append(analogs);
            pNewSrcBuilder.Append(avarSituations);
            pNewSrcBuilder.Append(systemState);
            pNewSrcBuilder.Append(discreteInputs);
            pNewSrcBuilder.Append(discreteOutputs);
            pNewSrcBuilder.Append(group_Common);
            pNewSrcBuilder.Append(group_SostReg);
            pNewSrcBuilder.Append(mechanisms);
            pNewSrcBuilder.Append(nasoses);
            pNewSrcBuilder.Append(nasosGroups);

            //Возвращаем строку с XML-документом для текущих переменных или архива
            pSrc = pSrc.Replace(pReplaceStr, pNewSrcBuilder.ToString());
            // Every occurrence of pReplaceStr gets a full copy of the record; if the marker is
            // absent, pSrc comes back unchanged.
            return pSrc;
        }

        /// <summary>
        /// Функция создание переменных для группы Chrono
        /// </summary>
        /// <param name="pPath">Путь к переменной</param>
        /// <param name="isArchive">Флаг работы с архивом</param>
        /// <returns>XML-документ переменных группы Chrono</returns>
        public string CreateAllVariables_CurrentRecord_Chrono(string pPath, int isArchive)
        {
            // Builds the Chrono group: a header with kind Group___<path>.Chrono and a single
            // System.DateTime DriverItem numbered 1, whose display name repeats the group's. It
            // has no loop, and isArchive only sets that one item's attribute.
            string pSrc;
            StringBuilder pSrcBuilder = new StringBuilder("");

            string varTemp = "<Element category=\"Group\" "
             + "kind=\"Group___###PATH###.Chrono\" "
             + "displayName=\"Дата/Время\">\r\n";
             // The header's ###PATH### must be filled before appending, because text already in
             // the builder is never revisited.
             varTemp = varTemp.Replace("###PATH###", pPath);
             pSrcBuilder.Append(varTemp);

             // The DriverItem template has the three Property blocks used by every item in this
             // class: a TimeSpan subscription interval defaulting to 00:00:00, an IsWriteable flag
             // fixed at false, and a ValueType string filled from ###SYS_VALUE_TYPE###. The
             // leading tabs only indent the output.
             pSrc = 
                "\t\t\t\t\t   <Element category=\"DriverItem\" "
                +"kind=\"DriverItem___###PATH###.Chrono.1\" "
                +"displayName=\"Дата/Время\" "
                +"isArchive=\"###IS_ARCH###\">\r\n"
                + "\t\t\t\t\t   <Property name=\"Interval\" displayName=\"Период подписки\" defaultValue=\"00:00:00\">\r\n"
                + "\t\t\t\t\t   <Type valueType=\"System.TimeSpan\" />\r\n"
                + "\t\t\t\t\t   </Property>\r\n"
                + "\t\t\t\t\t   <Property standartKind=\"IsWriteable\" displayName=\"Запись разреш.\" defaultValue=\"false\" isReadOnly=\"true\" isRuntime=\"false\">\r\n"
                + "\t\t\t\t\t   <Type valueType=\"System.Boolean\" />\r\n"
                + "\t\t\t\t\t   </Property>\r\n"
                + "\t\t\t\t\t   <Property standartKind=\"ValueType\" displayName=\"Тип данных\" defaultValue=\"###SYS_VALUE_TYPE###\" isReadOnly=\"true\" isRuntime=\"false\">\r\n"
                + "\t\t\t\t\t   <Type valueType=\"System.String\" />\r\n"
                + "\t\t\t\t\t   </Property>\t\r\n"
                + "\t\t\t\t\t   </Element>\r\n";

            pSrc = pSrc.Replace("###PATH###", pPath);
            // Any nonzero isArchive writes "true", so 1 and -1 behave alike; only 0 writes
            // "false".
            if (isArchive != 0)
            {
                pSrc = pSrc.Replace("###IS_ARCH###", "true");
            }
            else
            {
                pSrc = pSrc.Replace("###IS_ARCH###", "false");
            }
            pSrc = pSrc.Replace("###SYS_VALUE_TYPE###", "System.DateTime");

            pSrcBuilder.Append(pSrc);

            // This closing tag pairs with the Group header appended first; the item's own Element
            // is already closed inside its template.
            pSrcBuilder.Append("</Element>\r\n");

            return pSrcBuilder.ToString();
        }

        /// <summary>
        /// Функция создания XML-документа для переменных группы AnalogParams
        /// </summary>
        /// <param name="pPath">Путь</param>
        /// <param name="isArchive">Флаг работы с архивом</param>
        /// <returns>Новый XML-документ с переменными работы группы AnalogParams</returns>
        public string CreateAllVariables_CurrentRecord_AnalogParams(string pPath, int isArchive)
        {
            // Builds the AnalogParams group of 64 System.Single DriverItems, each keyed and named
            // by its one-based number.
            StringBuilder pSrcBuilder = new StringBuilder("");

            // Тип группы
            string pGroupType;
            // Название группы
            string pGroupName;
            // Флаг архива
            string isArchStr;
            pGroupType = "AnalogParams";
            pGroupName = "Аналоговые параметры";
            // The flag is converted to attribute text once, before the loop, and every item reuses
            // it.
            if (isArchive != 0)
            {
                isArchStr = "true";
            }
            else
            {
                isArchStr = "false";
            }

            string varTemp = "<Element category=\"Group\" "
             + "kind=\"Group___###PATH###.###GROUP_TYPE###\" "
             + "displayName=\"###GROUP_NAME###\">\r\n";
            varTemp = varTemp.Replace("###PATH###", pPath);
            varTemp = varTemp.Replace("###GROUP_TYPE###", pGroupType);
            varTemp = varTemp.Replace("###GROUP_NAME###", pGroupName);
            pSrcBuilder.Append(varTemp);

            int i;

            // i runs from 0 to 63 and the item id is i + 1, so kinds go from <path>.AnalogParams.1
            // to <path>.AnalogParams.64. Example: i = 9 with pPath AllVariables.Record.Current
            // gives DriverItem___AllVariables.Record.Current.AnalogParams.10.
            for (i = 0; i < 64; i++)
            {
                string pElementTemp;

                // The template is reassigned on each pass because the Replace calls below store
                // their result in the same variable; without a fresh copy the next item would find
                // no placeholders left.
                pElementTemp =
                    "\t\t\t\t\t\t   <Element category=\"DriverItem\" "
                    +"kind=\"DriverItem___###PATH###.###GROUP_TYPE###.###ITEM_TYPE###\" "
                    +"displayName=\"###ITEM_NAME###\" "
                    +"isArchive=\"###IS_ARCH###\">\r\n"
                    + "\t\t\t\t\t\t   <Property name=\"Interval\" displayName=\"Период подписки\" defaultValue=\"00:00:00\">\r\n"
                    + "\t\t\t\t\t\t   <Type valueType=\"System.TimeSpan\" />\r\n"
                    + "\t\t\t\t\t\t   </Property>\r\n"
                    + "\t\t\t\t\t\t   <Property standartKind=\"IsWriteable\" displayName=\"Запись разреш.\" defaultValue=\"false\" isReadOnly=\"true\" isRuntime=\"false\">\r\n"
                    + "\t\t\t\t\t\t   <Type valueType=\"System.Boolean\" />\r\n"
                    + "\t\t\t\t\t\t   </Property>\r\n"
                    + "\t\t\t\t\t\t   <Property standartKind=\"ValueType\" displayName=\"Тип данных\" defaultValue=\"###SYS_VALUE_TYPE###\" isReadOnly=\"true\" isRuntime=\"false\">\r\n"
                    + "\t\t\t\t\t\t   <Type valueType=\"System.String\" />\r\n"
                    + "\t\t\t\t\t\t   </Property>\t\r\n"
                    + "\t\t\t\t\t\t   </Element>\r\n";

                string varNo;
                varNo = String.Format("{0}", i + 1);

                // Placeholders are filled in a fixed order, and each Replace also scans text
                // inserted by earlier ones, so a value containing a ###...### token would be
                // rewritten by a later call.
                pElementTemp = pElementTemp.Replace("###PATH###", pPath);
                pElementTemp = pElementTemp.Replace("###GROUP_TYPE###", pGroupType);
                pElementTemp = pElementTemp.Replace("###ITEM_TYPE###", varNo);
                pElementTemp = pElementTemp.Replace("###ITEM_NAME###", varNo);
                pElementTemp = pElementTemp.Replace("###IS_ARCH###", isArchStr);
                pElementTemp = pElementTemp.Replace("###SYS_VALUE_TYPE###", "System.Single");

                pSrcBuilder.Append(pElementTemp);
            }

            pSrcBuilder.Append("</Element>\r\n");

            return pSrcBuilder.ToString();
        }

        /// <summary>
        /// Функция создания XML-документа для переменных группы AvarPredSit
        /// </summary>
        /// <param name="pPath">Путь</param>
        /// <param name="isArchive">Флаг работы с архивом</param>
        /// <returns>Новый XML-документ с переменными работы группы AvarPredSit</returns>
        public string CreateAllVariables_CurrentRecord_AvarPredSit(string pPath, int isArchive,
            int EnableNsBits
            )
        {
            // Builds the AvarPredSit group in two parts. First come up to 2728 Boolean items, one
            // per NS bit, named through GetStrAvarPredSitName. Then come 86 System.UInt32 items
            // holding bits packed as 32-bit words. The per-bit part runs only when EnableNsBits is
            // above zero, so zero and negative values both give a group of bit arrays alone.
            StringBuilder pSrcBuilder = new StringBuilder("");

            // Тип группы
            string pGroupType;
            pGroupType = "AvarPredSit";
            // Название группы
            string pGroupName;
            pGroupName = "Авар.-пред. ситуации";
            
            // Флаг архива
            string isArchStr;
            if (isArchive != 0)
            {
                isArchStr = "true";
            }
            else
            {
                isArchStr = "false";
            }

            string varTemp = "<Element category=\"Group\" "
             + "kind=\"Group___###PATH###.###GROUP_TYPE###\" "
             + "displayName=\"###GROUP_NAME###\">\r\n";
            varTemp = varTemp.Replace("###PATH###", pPath);
            varTemp = varTemp.Replace("###GROUP_TYPE###", pGroupType);
            varTemp = varTemp.Replace("###GROUP_NAME###", pGroupName);
            pSrcBuilder.Append(varTemp);


            int i;
            // Counts lookups that threw, so each failure gets its own label: the first is "ERROR
            // NS 0", the next "ERROR NS 1", whatever index i they occurred at.
            int errorCounter = 0;
            // Counts empty names apart from errors, so reserve labels run 1, 2, 3 in order of
            // appearance rather than by index.
            int variableCounter = 0;

            // События НС
            if (EnableNsBits > 0)
            {
                // Item ids run from 1 to 2728, while GetStrAvarPredSitName receives the zero-based
                // index i.
                for (i = 0; i < 2728; i++)
                {
                    string pElementTemp;

                    pElementTemp = "\t\t\t\t\t\t\t\t   <Element category=\"DriverItem\" "
                        +"kind=\"DriverItem___###PATH###.###GROUP_TYPE###.###ITEM_TYPE###\" "
                        +"displayName=\"###ITEM_NAME###\" "
                        +"isArchive=\"###IS_ARCH###\">\r\n"
                        + "\t\t\t\t\t\t\t\t   <Property name=\"Interval\" displayName=\"Период подписки\" defaultValue=\"00:00:00\">\r\n"
                        + "\t\t\t\t\t\t\t\t   <Type valueType=\"System.TimeSpan\" />\r\n"
                        + "\t\t\t\t\t\t\t\t   </Property>\r\n"
                        + "\t\t\t\t\t\t\t\t   <Property standartKind=\"IsWriteable\" displayName=\"Запись разреш.\" defaultValue=\"false\" isReadOnly=\"true\" isRuntime=\"false\">\r\n"
                        + "\t\t\t\t\t\t\t\t   <Type valueType=\"System.Boolean\" />\r\n"
                        + "\t\t\t\t\t\t\t\t   </Property>\r\n"
                        + "\t\t\t\t\t\t\t\t   <Property standartKind=\"ValueType\" displayName=\"Тип данных\" defaultValue=\"###SYS_VALUE_TYPE###\" isReadOnly=\"true\" isRuntime=\"false\">\r\n"
                        + "\t\t\t\t\t\t\t\t   <Type valueType=\"System.String\" />\r\n"
                        + "\t\t\t\t\t\t\t\t   </Property>\t\r\n"
                        + "\t\t\t\t\t\t\t\t   </Element>\r\n";

                    string varNo;
                    varNo = String.Format("{0}", i + 1);

                    StringBuilder varTempBuilder0 = null;
                    try
                    {
                        // A lookup that throws does not stop the loop: the catch substitutes a
                        // label, so one bad index costs only that item's name and not the whole
                        // description.
                        varTempBuilder0 = new StringBuilder
                            (GetStrAvarPredSitName(i));
                    }
                    catch (Exception )
                    {
                        varTempBuilder0 = new StringBuilder(
                            String.Format("ERROR NS {0}"
                            ,errorCounter));
                        errorCounter++;
                    }

                    // An empty name is replaced by a reserve label in the same builder. Example:
                    // if indices 4 and 9 alone return "", items 5 and 10 show as "5 Резерв 1" and
                    // "10 Резерв 2". An error label is never empty, so it never takes a reserve
                    // number.
                    if (String.Compare(varTempBuilder0.ToString(), "") == 0)
                    {
                        varTempBuilder0.AppendFormat("Резерв {0}", variableCounter + 1);
                        variableCounter++;
                    }

                    // The display name starts with the one-based id, so items stay distinguishable
                    // even when names repeat.
                    string varTempStrName = String.Format("{0} {1}", i + 1
                        , varTempBuilder0.ToString());

                    pElementTemp = pElementTemp.Replace("###PATH###", pPath);
                    pElementTemp = pElementTemp.Replace("###GROUP_TYPE###", pGroupType);
                    pElementTemp = pElementTemp.Replace("###ITEM_TYPE###", varNo);
                    pElementTemp = pElementTemp.Replace("###ITEM_NAME###", varTempStrName);
                    pElementTemp = pElementTemp.Replace("###IS_ARCH###", isArchStr);
                    pElementTemp = pElementTemp.Replace("###SYS_VALUE_TYPE###", "System.Boolean");

                    pSrcBuilder.Append(pElementTemp);
                }
            }

            // The bit-array words are emitted whatever EnableNsBits is, so every AvarPredSit group
            // has them; 86 words of 32 bits span 2752 bit positions.
            int maskItems = 86;

            for (i = 0; i < maskItems; i++)
            {
                string pElementTemp;
                pElementTemp =
                    "\t\t\t\t\t\t   <Element category=\"DriverItem\" "
                    +"kind=\"DriverItem___###PATH###.###GROUP_TYPE###.###ITEM_TYPE###\" "
                    +"displayName=\"###ITEM_NAME###\" "
                    +"isArchive=\"###IS_ARCH###\">\r\n"
                    + "\t\t\t\t\t\t   <Property name=\"Interval\" displayName=\"Период подписки\" defaultValue=\"00:00:00\">\r\n"
                    + "\t\t\t\t\t\t   <Type valueType=\"System.TimeSpan\" />\r\n"
                    + "\t\t\t\t\t\t   </Property>\r\n"
                    + "\t\t\t\t\t\t   <Property standartKind=\"IsWriteable\" displayName=\"Запись разреш.\" defaultValue=\"false\" isReadOnly=\"true\" isRuntime=\"false\">\r\n"
                    + "\t\t\t\t\t\t   <Type valueType=\"System.Boolean\" />\r\n"
                    + "\t\t\t\t\t\t   </Property>\r\n"
                    + "\t\t\t\t\t\t   <Property standartKind=\"ValueType\" displayName=\"Тип данных\" defaultValue=\"###SYS_VALUE_TYPE###\" isReadOnly=\"true\" isRuntime=\"false\">\r\n"
                    + "\t\t\t\t\t\t   <Type valueType=\"System.String\" />\r\n"
                    + "\t\t\t\t\t\t   </Property>\t\r\n"
                    + "\t\t\t\t\t\t   </Element>\r\n";

                string varNo;
                // 0x0AA9 is 2729, one past the last per-bit id 2728, so the ids BitArray_2729 to
                // BitArray_2814 cannot clash with the numeric ids in the same group. The display
                // names count parts from 1 to 86 instead.
                varNo = String.Format("BitArray_{0}", i + 0x0AA9);

                string varNoFulfilled;
                varNoFulfilled = String.Format("Битовый массив (32 бита, часть {0})", i + 1);

                pElementTemp = pElementTemp.Replace("###PATH###", pPath);
                pElementTemp = pElementTemp.Replace("###GROUP_TYPE###", pGroupType);
                pElementTemp = pElementTemp.Replace("###ITEM_TYPE###", varNo);
                pElementTemp = pElementTemp.Replace("###ITEM_NAME###", varNoFulfilled);
                pElementTemp = pElementTemp.Replace("###IS_ARCH###", isArchStr);
                // The words are typed System.UInt32 to hold 32 bits each, while the single-bit
                // items above are System.Boolean.
                pElementTemp = pElementTemp.Replace("###SYS_VALUE_TYPE###", "System.UInt32");

                pSrcBuilder.Append(pElementTemp);
            }

            pSrcBuilder.Append("</Element>\r\n");

            return pSrcBuilder.ToString();
        }

        /// <summary>
        /// Функция создания XML-документа для переменных группы SysSost
        /// </summary>
        /// <param name="pPath">Путь</param>
        /// <param name="isArchive">Флаг работы с архивом</param>
        /// <returns>Новый XML-документ с переменными работы группы SysSost</returns>
        public string CreateAllVariables_CurrentRecord_SysSost(string pPath, int isArchive)
        {
            // Builds the SysSost group with exactly two items. Index 0 becomes a System.String
            // item keyed String, and index 1 a System.UInt32 item keyed Number.
            StringBuilder pSrcBuilder = new StringBuilder("");

            // Тип группы
            string pGroupType;
            pGroupType = "SysSost";
            // Название группы
            string pGroupName;
            pGroupName = "Сост. системы";

            // Флаг архива
            string isArchStr;
            if (isArchive != 0)
            {
                isArchStr = "true";
            }
            else
            {
                isArchStr = "false";
            }

            string varTemp = "<Element category=\"Group\" "
             +"kind=\"Group___###PATH###.###GROUP_TYPE###\" "
             +"displayName=\"###GROUP_NAME###\">\r\n";
            varTemp = varTemp.Replace("###PATH###", pPath);
            varTemp = varTemp.Replace("###GROUP_TYPE###", pGroupType);
            varTemp = varTemp.Replace("###GROUP_NAME###", pGroupName);
            pSrcBuilder.Append(varTemp);

            //Создаем описание для элементов
            int i;
            for (i = 0; i < 0x0000002; i++)
            {
                string pElementTemp;

                pElementTemp =
                    "\t\t\t\t\t\t   <Element category=\"DriverItem\" "
                    +"kind=\"DriverItem___###PATH###.###GROUP_TYPE###.###ITEM_TYPE###\" "
                    +"displayName=\"###ITEM_NAME###\" "
                    +"isArchive=\"###IS_ARCH###\">\r\n"
                    + "\t\t\t\t\t\t   <Property name=\"Interval\" displayName=\"Период подписки\" defaultValue=\"00:00:00\">\r\n"
                    + "\t\t\t\t\t\t   <Type valueType=\"System.TimeSpan\" />\r\n"
                    + "\t\t\t\t\t\t   </Property>\r\n"
                    + "\t\t\t\t\t\t   <Property standartKind=\"IsWriteable\" displayName=\"Запись разреш.\" defaultValue=\"false\" isReadOnly=\"true\" isRuntime=\"false\">\r\n"
                    + "\t\t\t\t\t\t   <Type valueType=\"System.Boolean\" />\r\n"
                    + "\t\t\t\t\t\t   </Property>\r\n"
                    + "\t\t\t\t\t\t   <Property standartKind=\"ValueType\" displayName=\"Тип данных\" defaultValue=\"###SYS_VALUE_TYPE###\" isReadOnly=\"true\" isRuntime=\"false\">\r\n"
                    + "\t\t\t\t\t\t   <Type valueType=\"System.String\" />\r\n"
                    + "\t\t\t\t\t\t   </Property>\t\r\n"
                    + "\t\t\t\t\t\t   </Element>\r\n";

                // The three fields are reset each pass and then set by the branch below. Every
                // index other than 0 falls into the Number case, so raising the loop bound would
                // add more items that all share the key Number.
                string varNo;
                string varNoRu;
                string varNoDataType;
                varNo = "";
                varNoRu = "";
                varNoDataType = "";

                //Определяем параметры вывода для индексов
                if (i == 0x0000000)
                {
                    varNo = "String";
                    varNoRu = "Строка";
                    varNoDataType = "System.String";
                }
                else
                {
                    varNo = "Number";
                    varNoRu = "Число";
                    varNoDataType = "System.UInt32";
                }

                pElementTemp = pElementTemp.Replace("###PATH###", pPath);
                pElementTemp = pElementTemp.Replace("###GROUP_TYPE###", pGroupType);
                pElementTemp = pElementTemp.Replace("###ITEM_TYPE###", varNo);
                pElementTemp = pElementTemp.Replace("###ITEM_NAME###", varNoRu);
                pElementTemp = pElementTemp.Replace("###IS_ARCH###", isArchStr);
                pElementTemp = pElementTemp.Replace("###SYS_VALUE_TYPE###", varNoDataType);

                pSrcBuilder.Append(pElementTemp);
            }

            pSrcBuilder.Append("</Element>\r\n");

            return pSrcBuilder.ToString();
        }

        /// <summary>
        /// Функция создания XML-документа для переменных группы SostInputs
        /// </summary>
        /// <param name="pPath">Путь</param>
        /// <param name="isArchive">Флаг работы с архивом</param>
        /// <returns>Новый XML-документ с переменными работы группы SostInputs</returns>
        public string CreateAllVariables_CurrentRecord_DiscreteInputs(string pPath, int isArchive, int EnableBits)
        {
            // Fixes the group key SostInputs and its display name and passes EnableBits through
            // unchanged to the shared builder.
            string res = CreateAllVariables_CurrentRecord_DiscreteInOuts(pPath, isArchive, "SostInputs", "Состояние входов"
                , EnableBits);

            return res;
        }


        /// <summary>
        /// Функция создания XML-документа для переменных группы SostOutputs
        /// </summary>
        /// <param name="pPath">Путь</param>
        /// <param name="isArchive">Флаг работы с архивом</param>
        /// <returns>Новый XML-документ с переменными работы группы SostOutputs</returns>
        public string CreateAllVariables_CurrentRecord_DiscreteOutputs(string pPath, int isArchive, int EnableBits)
        {
            // Same wrapper as for inputs, but with the key SostOutputs; both produce identical
            // structure apart from key and name.
            string res = CreateAllVariables_CurrentRecord_DiscreteInOuts(pPath, isArchive, "SostOutputs", "Состояние выходов"
                , EnableBits);

            return res;
        }

        /// <summary>
        /// Функция создания XML-документа для переменных группы SostInputs, SoutOutputs
        /// </summary>
        /// <param name="pPath">Путь</param>
        /// <param name="isArchive">Флаг работы с архивом</param>
        /// <returns>Новый XML-документ с переменными работы группы SostInputs, SoutOutputs</returns>
        public string CreateAllVariables_CurrentRecord_DiscreteInOuts(string pPath, int isArchive,
            string pGroupType, string pGroupName
            , int EnableBits
            )
        {            
            // Builds a two-level tree. The outer Group for pGroupType holds 10 module Groups, and
            // each module holds up to 36 Boolean bit items followed by 2 System.UInt32 bit arrays.
            // Kinds carry the module number between group and item, for example
            // <path>.SostInputs.3.17 for bit 17 of module 3.
            string pSrc;
            StringBuilder pSrcBuilder = new StringBuilder("");
          
            // Флаг архива
            string isArchStr;
            if (isArchive != 0)
            {
                isArchStr = "true";
            }
            else
            {
                isArchStr = "false";
            }
           
            string varTemp = "<Element category=\"Group\" "
                + "kind=\"Group___###PATH###.###GROUP_TYPE###\" "
                + "displayName=\"###GROUP_NAME###\">\r\n";
            varTemp = varTemp.Replace("###PATH###", pPath);
            varTemp = varTemp.Replace("###GROUP_TYPE###", pGroupType);
            varTemp = varTemp.Replace("###GROUP_NAME###", pGroupName);
            pSrcBuilder.Append(varTemp);

            int i;
            // 0x0000000A is 10, so modules are numbered 1 to 10 both in the kind and in the label
            // "Модуль № n".
            for (i = 0; i < 0x0000000A; i++)
            {
                string varTempGroupNo;
                varTempGroupNo =
                    "<Element category=\"Group\" "
                    +"kind=\"Group___###PATH###.###GROUP_TYPE###.###MODULE###\" "
                    +"displayName=\"###MODULE_NAME###\">\r\n";

                string varNo;
                varNo = String.Format("{0}", i + 1);
                string varNoFulfilled;
                varNoFulfilled = String.Format("Модуль № {0}", i + 1);

                varTempGroupNo = varTempGroupNo.Replace("###PATH###", pPath);
                varTempGroupNo = varTempGroupNo.Replace("###GROUP_TYPE###", pGroupType);
                varTempGroupNo = varTempGroupNo.Replace("###MODULE###", varNo);
                varTempGroupNo = varTempGroupNo.Replace("###MODULE_NAME###", varNoFulfilled);


                // The module Group is left open here and closed only after both item loops, at the
                // end of this pass.
                pSrcBuilder.Append(varTempGroupNo);

                // Перебираем биты

                if (EnableBits != 0)
                {
                    // Any nonzero EnableBits turns on the 36 per-bit items; with 0 each module
                    // holds only its two bit arrays.
                    int j;
                    for (j = 0; j < 36; j++)
                    {
                        string pElementTemp;

                        pElementTemp =
                            "\t\t\t\t\t\t\t\t\t   <Element category=\"DriverItem\" "
                            + "kind=\"DriverItem___###PATH###.###GROUP_TYPE###.###MODULE###.###ITEM_TYPE###\" "
                            + "displayName=\"###ITEM_NAME###\" "
                            + "isArchive=\"###IS_ARCH###\">\r\n"
                            + "\t\t\t\t\t\t\t\t\t   <Property name=\"Interval\" displayName=\"Период подписки\" defaultValue=\"00:00:00\">\r\n"
                            + "\t\t\t\t\t\t\t\t\t   <Type valueType=\"System.TimeSpan\" />\r\n"
                            + "\t\t\t\t\t\t\t\t\t   </Property>\r\n"
                            + "\t\t\t\t\t\t\t\t\t   <Property standartKind=\"IsWriteable\" displayName=\"Запись разреш.\" defaultValue=\"false\" isReadOnly=\"true\" isRuntime=\"false\">\r\n"
                            + "\t\t\t\t\t\t\t\t\t   <Type valueType=\"System.Boolean\" />\r\n"
                            + "\t\t\t\t\t\t\t\t\t   </Property>\r\n"
                            + "\t\t\t\t\t\t\t\t\t   <Property standartKind=\"ValueType\" displayName=\"Тип данных\" defaultValue=\"###SYS_VALUE_TYPE###\" isReadOnly=\"true\" isRuntime=\"false\">\r\n"
                            + "\t\t\t\t\t\t\t\t\t   <Type valueType=\"System.String\" />\r\n"
                            + "\t\t\t\t\t\t\t\t\t   </Property>\t\r\n"
                            + "\t\t\t\t\t\t\t\t\t   </Element>\r\n";

                        string varNoBit;
                        // Bit ids run from 1 to 36 and serve as both key and display name.
                        varNoBit = String.Format("{0}", j + 1);

                        pElementTemp = pElementTemp.Replace("###PATH###", pPath);
                        pElementTemp = pElementTemp.Replace("###GROUP_TYPE###", pGroupType);
                        pElementTemp = pElementTemp.Replace("###MODULE###", varNo);
                        pElementTemp = pElementTemp.Replace("###ITEM_TYPE###", varNoBit);
                        pElementTemp = pElementTemp.Replace("###ITEM_NAME###", varNoBit);
                        pElementTemp = pElementTemp.Replace("###IS_ARCH###", isArchStr);
                        pElementTemp = pElementTemp.Replace("###SYS_VALUE_TYPE###", "System.Boolean");

                        pSrcBuilder.Append(pElementTemp);
                    }
                }

                // Битовые массивы
                int k;
                // The two arrays get the ids BitArray_37 and BitArray_38, right after the last bit
                // id 36, while their display names count parts 1 and 2.
                for (k = 0; k < 2; k++)
                {
                    string pElementTemp;

                    pElementTemp =
                        "\t\t\t\t\t\t\t\t   <Element category=\"DriverItem\" "
                        + "kind=\"DriverItem___###PATH###.###GROUP_TYPE###.###MODULE###.###ITEM_TYPE###\" "
                        + "displayName=\"###ITEM_NAME###\" "
                        + "isArchive=\"###IS_ARCH###\">\r\n"
                        + "\t\t\t\t\t\t\t\t   <Property name=\"Interval\" displayName=\"Период подписки\" defaultValue=\"00:00:00\">\r\n"
                        + "\t\t\t\t\t\t\t\t   <Type valueType=\"System.TimeSpan\" />\r\n"
                        + "\t\t\t\t\t\t\t\t   </Property>\r\n"
                        + "\t\t\t\t\t\t\t\t   <Property standartKind=\"IsWriteable\" displayName=\"Запись разреш.\" defaultValue=\"false\" isReadOnly=\"true\" isRuntime=\"false\">\r\n"
                        + "\t\t\t\t\t\t\t\t   <Type valueType=\"System.Boolean\" />\r\n"
                        + "\t\t\t\t\t\t\t\t   </Property>\r\n"
                        + "\t\t\t\t\t\t\t\t   <Property standartKind=\"ValueType\" displayName=\"Тип данных\" defaultValue=\"###SYS_VALUE_TYPE###\" isReadOnly=\"true\" isRuntime=\"false\">\r\n"
                        + "\t\t\t\t\t\t\t\t   <Type valueType=\"System.String\" />\r\n"
                        + "\t\t\t\t\t\t\t\t   </Property>\t\r\n"
                        + "\t\t\t\t\t\t\t\t   </Element>\r\n";

                    string varNoBit;
                    varNoBit = String.Format("BitArray_{0}", k + 37);

                    string varNoFulfilledPart;
                    varNoFulfilledPart = String.Format("Битовый массив (32 бита, часть {0})", k + 1);

                    pElementTemp = pElementTemp.Replace("###PATH###", pPath);
                    pElementTemp = pElementTemp.Replace("###GROUP_TYPE###", pGroupType);
                    pElementTemp = pElementTemp.Replace("###MODULE###", varNo);
                    pElementTemp = pElementTemp.Replace("###ITEM_TYPE###", varNoBit);
                    pElementTemp = pElementTemp.Replace("###ITEM_NAME###", varNoFulfilledPart);
                    pElementTemp = pElementTemp.Replace("###IS_ARCH###", isArchStr);
                    pElementTemp = pElementTemp.Replace("###SYS_VALUE_TYPE###", "System.UInt32");

                    pSrcBuilder.Append(pElementTemp);
                }


                // Closes the module Group opened at the top of this pass; without it each later
                // module would nest inside the one before.
                pSrcBuilder.Append("</Element>\r\n");
            }


            // Closes the outer group opened before the module loop.
            pSrcBuilder.Append("</Element>\r\n");            

           pSrc = pSrcBuilder.ToString();

            return pSrc;
        }

        /// <summary>
        /// Функция создания XML-документа для переменных группы Common
        /// </summary>
        /// <param name="pPath">Путь</param>
        /// <param name="isArchive">Флаг работы с архивом</param>
        /// <returns>Новый XML-документ с переменными работы группы Common</returns>
        public string CreateAllVariables_CurrentRecord_Common(string pPath, int isArchive)
        {
            // Builds the Common group of three System.String items from three parallel arrays
            // indexed by the same i; the group's display name is written into the header directly.
            string pSrc;
            pSrc = "";

            // Тип группы
            string pGroupType;
            pGroupType = "Common";
            // Флаг архива
            string isArchStr;
            if (isArchive != 0)
            {
                isArchStr = "true";
            }
            else
            {
                isArchStr = "false";
            }

            string varTemp = "<Element category=\"Group\" "
            + "kind=\"Group___###PATH###.###GROUP_TYPE###\" "
            + "displayName=\"Общие\">\r\n";
            varTemp = varTemp.Replace("###PATH###", pPath);
            varTemp = varTemp.Replace("###GROUP_TYPE###", pGroupType);
            pSrc = pSrc + varTemp;

            // Типы переменных
            string[] varTypes;
            // Названия переменных
            string[] varNames;

            // varTypes, varNames and dataTypes must keep the same length and order, since entry i
            // of each describes one item. The loop bound of 3 indexes all three, so a shorter
            // array would throw IndexOutOfRangeException.
            varTypes = new string[]{"CauseOfAvar", "BlockedZno", "CurrentOper"};

            varNames = new string[]{"Причина аварии", "Заблокированная защита", "Оператор"};

            string[] dataTypes;
            dataTypes = new string[] { "System.String", "System.String", "System.String" };

            int i;
            for (i = 0; i < 0x0000003; i++)
            {
                string pElementTemp;
                pElementTemp =
                    "\t\t\t\t\t\t   <Element category=\"DriverItem\" "
                    +"kind=\"DriverItem___###PATH###.###GROUP_TYPE###.###ITEM_TYPE###\" "
                    +"displayName=\"###ITEM_NAME###\" "
                    +"isArchive=\"###IS_ARCH###\">\r\n"
                    + "\t\t\t\t\t\t   <Property name=\"Interval\" displayName=\"Период подписки\" defaultValue=\"00:00:00\">\r\n"
                    + "\t\t\t\t\t\t   <Type valueType=\"System.TimeSpan\" />\r\n"
                    + "\t\t\t\t\t\t   </Property>\r\n"
                    + "\t\t\t\t\t\t   <Property standartKind=\"IsWriteable\" displayName=\"Запись разреш.\" defaultValue=\"false\" isReadOnly=\"true\" isRuntime=\"false\">\r\n"
                    + "\t\t\t\t\t\t   <Type valueType=\"System.Boolean\" />\r\n"
                    + "\t\t\t\t\t\t   </Property>\r\n"
                    + "\t\t\t\t\t\t   <Property standartKind=\"ValueType\" displayName=\"Тип данных\" defaultValue=\"###SYS_VALUE_TYPE###\" isReadOnly=\"true\" isRuntime=\"false\">\r\n"
                    + "\t\t\t\t\t\t   <Type valueType=\"System.String\" />\r\n"
                    + "\t\t\t\t\t\t   </Property>\t\r\n"
                    + "\t\t\t\t\t\t   </Element>\r\n";

                pElementTemp = pElementTemp.Replace("###PATH###", pPath);
                pElementTemp = pElementTemp.Replace("###GROUP_TYPE###", pGroupType);
                pElementTemp = pElementTemp.Replace("###ITEM_TYPE###", varTypes[i]);
                pElementTemp = pElementTemp.Replace("###ITEM_NAME###", varNames[i]);
                pElementTemp = pElementTemp.Replace("###IS_ARCH###", isArchStr);
                pElementTemp = pElementTemp.Replace("###SYS_VALUE_TYPE###", dataTypes[i]);

                // Pieces are joined by string concatenation instead of a StringBuilder; for three
                // items the resulting text is the same.
                pSrc = pSrc + pElementTemp;
            }

            pSrc = pSrc + "</Element>\r\n";

            return pSrc;
        }

        /// <summary>
        /// Функция создания XML-документа для переменных группы SostReg
        /// </summary>
        /// <param name="pPath">Путь</param>
        /// <param name="isArchive">Флаг работы с архивом</param>
        /// <returns>Новый XML-документ с переменными работы группы SostReg</returns>
        public string CreateAllVariables_CurrentRecord_SostReg(string pPath, int isArchive)
        {
            // Builds the SostReg group of 24 System.UInt32 items keyed and named 1 to 24.
            string pSrc;
            StringBuilder pSrcBuilder = new StringBuilder("");

            // Тип группы
            string pGroupType;
            pGroupType = "SostReg";
            // Название группы
            string pGroupName;
            pGroupName = "Состояние рег-ов";

            // Флаг архива
            string isArchStr;
            if (isArchive != 0)
            {
                isArchStr = "true";
            }
            else
            {
                isArchStr = "false";
            }

            string varTemp = "<Element category=\"Group\" "
             +"kind=\"Group___###PATH###.###GROUP_TYPE###\" "
             +"displayName=\"###GROUP_NAME###\">\r\n";
            varTemp = varTemp.Replace("###PATH###", pPath);
            varTemp = varTemp.Replace("###GROUP_TYPE###", pGroupType);
            varTemp = varTemp.Replace("###GROUP_NAME###", pGroupName);
            pSrcBuilder.Append(varTemp);

            int i;
            for (i = 0; i < 24; i++)
            {
                string pElementTemp;
                pElementTemp =
                    "\t\t\t\t\t\t   <Element category=\"DriverItem\" "
                    +"kind=\"DriverItem___###PATH###.###GROUP_TYPE###.###ITEM_TYPE###\" "
                    +"displayName=\"###ITEM_NAME###\" "
                    +"isArchive=\"###IS_ARCH###\">\r\n"
                    + "\t\t\t\t\t\t   <Property name=\"Interval\" displayName=\"Период подписки\" defaultValue=\"00:00:00\">\r\n"
                    + "\t\t\t\t\t\t   <Type valueType=\"System.TimeSpan\" />\r\n"
                    + "\t\t\t\t\t\t   </Property>\r\n"
                    + "\t\t\t\t\t\t   <Property standartKind=\"IsWriteable\" displayName=\"Запись разреш.\" defaultValue=\"false\" isReadOnly=\"true\" isRuntime=\"false\">\r\n"
                    + "\t\t\t\t\t\t   <Type valueType=\"System.Boolean\" />\r\n"
                    + "\t\t\t\t\t\t   </Property>\r\n"
                    + "\t\t\t\t\t\t   <Property standartKind=\"ValueType\" displayName=\"Тип данных\" defaultValue=\"###SYS_VALUE_TYPE###\" isReadOnly=\"true\" isRuntime=\"false\">\r\n"
                    + "\t\t\t\t\t\t   <Type valueType=\"System.String\" />\r\n"
                    + "\t\t\t\t\t\t   </Property>\t\r\n"
                    + "\t\t\t\t\t\t   </Element>\r\n";

                string varNo;
                varNo = String.Format("{0}", i + 1);

                pElementTemp = pElementTemp.Replace("###PATH###", pPath);
                pElementTemp = pElementTemp.Replace("###GROUP_TYPE###", pGroupType);
                pElementTemp = pElementTemp.Replace("###ITEM_TYPE###", varNo);
                pElementTemp = pElementTemp.Replace("###ITEM_NAME###", varNo);
                pElementTemp = pElementTemp.Replace("###IS_ARCH###", isArchStr);
                pElementTemp = pElementTemp.Replace("###SYS_VALUE_TYPE###", "System.UInt32");

                pSrcBuilder.Append(pElementTemp);
            }

            pSrcBuilder.Append("</Element>\r\n");

            pSrc = pSrcBuilder.ToString();
            return pSrc;
        }

        /// <summary>
        /// Функция создания XML-документа для переменных группы SostMech
        /// </summary>
        /// <param name="pPath">Путь</param>
        /// <param name="isArchive">Флаг работы с архивом</param>
        /// <returns>Новый XML-документ с переменными работы группы SostMech</returns>
        public string CreateAllVariables_CurrentRecord_SostMech(string pPath, int isArchive)
        {
            // Builds three sibling groups directly under pPath, with no common parent: Valve with
            // 14 items, Fun with 4 and Clapper with 2. All items are System.UInt32 and numbered
            // from 1 within their group, so kinds read <path>.Valve.1 to <path>.Valve.14, and so
            // on.
            string pSrc;
            StringBuilder pSrcBuilder = new StringBuilder("");

            int i;
            for (i = 0; i < 3; i++)
            {
                int j;
                int k;
                StringBuilder alBuilder = new StringBuilder("");
                string pGroupType;
                string pGroupName;

                // The switch sets the item count j together with the key and display name for each
                // pass; its default branch gives a count of 0, which would yield an empty group.
                switch (i)
                {
                    case 0:
                        j = 14;
                        pGroupType = "Valve";
                        pGroupName = "Задвижки";
                        break;
                    case 1:
                        j = 4;
                        pGroupType = "Fun";
                        pGroupName = "Вентиляторы";
                        break;
                    case 2:
                        j = 2;
                        pGroupType = "Clapper";
                        pGroupName = "Клапана";
                        break;
                    default:
                        j = 0;
                        pGroupType = "Error";
                        pGroupName = "Ошибка";
                        break;
                }

                // Флаг архива
                string isArchStr;
                if (isArchive != 0)
                {
                    isArchStr = "true";
                }
                else
                {
                    isArchStr = "false";
                }

                string varTemp = "<Element category=\"Group\" "
                 +"kind=\"Group___###PATH###.###GROUP_TYPE###\" "
                 +"displayName=\"###GROUP_NAME###\">\r\n";
                varTemp = varTemp.Replace("###PATH###", pPath);
                varTemp = varTemp.Replace("###GROUP_TYPE###", pGroupType);
                varTemp = varTemp.Replace("###GROUP_NAME###", pGroupName);
                alBuilder.Append(varTemp);

                // k restarts at 0 for each group, so numbering begins at 1 in all three groups.
                for (k = 0; k < j; k++)
                {
                    string pElementTemp;
                    pElementTemp =
                        "\t\t\t\t\t\t\t\t   <Element category=\"DriverItem\" "
                        +"kind=\"DriverItem___###PATH###.###GROUP_TYPE###.###ITEM_TYPE###\" "
                        +"displayName=\"###ITEM_NAME###\" "
                        +"isArchive=\"###IS_ARCH###\">\r\n"
                        + "\t\t\t\t\t\t\t\t   <Property name=\"Interval\" displayName=\"Период подписки\" defaultValue=\"00:00:00\">\r\n"
                        + "\t\t\t\t\t\t\t\t   <Type valueType=\"System.TimeSpan\" />\r\n"
                        + "\t\t\t\t\t\t\t\t   </Property>\r\n"
                        + "\t\t\t\t\t\t\t\t   <Property standartKind=\"IsWriteable\" displayName=\"Запись разреш.\" defaultValue=\"false\" isReadOnly=\"true\" isRuntime=\"false\">\r\n"
                        + "\t\t\t\t\t\t\t\t   <Type valueType=\"System.Boolean\" />\r\n"
                        + "\t\t\t\t\t\t\t\t   </Property>\r\n"
                        + "\t\t\t\t\t\t\t\t   <Property standartKind=\"ValueType\" displayName=\"Тип данных\" defaultValue=\"###SYS_VALUE_TYPE###\" isReadOnly=\"true\" isRuntime=\"false\">\r\n"
                        + "\t\t\t\t\t\t\t\t   <Type valueType=\"System.String\" />\r\n"
                        + "\t\t\t\t\t\t\t\t   </Property>\t\r\n"
                        + "\t\t\t\t\t\t\t\t   </Element>\r\n";

                    string varNo;
                    varNo = String.Format("{0}", k + 1);

                    pElementTemp = pElementTemp.Replace("###PATH###", pPath);
                    pElementTemp = pElementTemp.Replace("###GROUP_TYPE###", pGroupType);
                    pElementTemp = pElementTemp.Replace("###ITEM_TYPE###", varNo);
                    pElementTemp = pElementTemp.Replace("###ITEM_NAME###", varNo);
                    pElementTemp = pElementTemp.Replace("###IS_ARCH###", isArchStr);
                    pElementTemp = pElementTemp.Replace("###SYS_VALUE_TYPE###", "System.UInt32");

                    alBuilder.Append(pElementTemp);
                }
                // Each group is completed in its own builder and then copied into the result,
                // which keeps a group's header, items and closing tag together.
                alBuilder.Append("</Element>\r\n");
                pSrcBuilder.Append(alBuilder);
            }

            pSrc = pSrcBuilder.ToString();
            return pSrc;
        }

        /// <summary>
        /// Функция создания XML-документа для переменных группы NasosSost
        /// </summary>
        /// <param name="pPath">Путь</param>
        /// <param name="isArchive">Флаг работы с архивом</param>
        /// <returns>Новый XML-документ с переменными работы группы NasosSost</returns>
        public string CreateAllVariables_CurrentRecord_NasosSost(string pPath, int isArchive)
        {
            // Builds the NasosSost group with 12 numbered pump subgroups. Each subgroup holds the
            // same five System.UInt32 items: ToutResurs, ToutAvarNasos, Purpose, SostZadw and
            // SostZadwAfter. Kinds take the form <path>.NasosSost.<n>.<item>, for example
            // <path>.NasosSost.4.Purpose.
            StringBuilder pSrcBuilder = new StringBuilder("");

            // Тип группы
            string pGroupType;
            pGroupType = "NasosSost";
            // Название группы
            string pGroupName;
            pGroupName = "Состояние насосов";

            // Флаг архива
            string isArchStr;
            if (isArchive != 0)
            {
                isArchStr = "true";
            }
            else
            {
                isArchStr = "false";
            }

            string varTemp = "<Element category=\"Group\" "
             +"kind=\"Group___###PATH###.###GROUP_TYPE###\" "
             +"displayName=\"###GROUP_NAME###\">\r\n";
            varTemp = varTemp.Replace("###PATH###", pPath);
            varTemp = varTemp.Replace("###GROUP_TYPE###", pGroupType);
            varTemp = varTemp.Replace("###GROUP_NAME###", pGroupName);
            pSrcBuilder.Append(varTemp);

            int i;
            for (i = 0; i < 12; i++)
            {
                string pElementTemp;
                string pElementGr;

                // The subgroup uses its number as both key and display name, so ###NO### occurs
                // twice and one Replace fills both.
                pElementGr =
                    "<Element category=\"Group\" "
                    +"kind=\"Group___###PATH###.###GROUP_TYPE###.###NO###\" "
                    +"displayName=\"###NO###\">\r\n";

                string varNo;
                varNo = String.Format("{0}", i + 1);
                pElementGr = pElementGr.Replace("###PATH###", pPath);
                pElementGr = pElementGr.Replace("###GROUP_TYPE###", pGroupType);
                pElementGr = pElementGr.Replace("###NO###", varNo);

                pSrcBuilder.Append(pElementGr);

                // This template is filled five times per pump, so pElementTemp itself is kept
                // unfilled and each item works on its own string.
                pElementTemp =
                    "\t\t\t\t\t\t   <Element category=\"DriverItem\" "
                    +"kind=\"DriverItem___###PATH###.###GROUP_TYPE###.###NO###.###ITEM_TYPE###\" "
                    +"displayName=\"###ITEM_NAME###\" "
                    +"isArchive=\"###IS_ARCH###\">\r\n"
                    + "\t\t\t\t\t\t   <Property name=\"Interval\" displayName=\"Период подписки\" defaultValue=\"00:00:00\">\r\n"
                    + "\t\t\t\t\t\t   <Type valueType=\"System.TimeSpan\" />\r\n"
                    + "\t\t\t\t\t\t   </Property>\r\n"
                    + "\t\t\t\t\t\t   <Property standartKind=\"IsWriteable\" displayName=\"Запись разреш.\" defaultValue=\"false\" isReadOnly=\"true\" isRuntime=\"false\">\r\n"
                    + "\t\t\t\t\t\t   <Type valueType=\"System.Boolean\" />\r\n"
                    + "\t\t\t\t\t\t   </Property>\r\n"
                    + "\t\t\t\t\t\t   <Property standartKind=\"ValueType\" displayName=\"Тип данных\" defaultValue=\"###SYS_VALUE_TYPE###\" isReadOnly=\"true\" isRuntime=\"false\">\r\n"
                    + "\t\t\t\t\t\t   <Type valueType=\"System.String\" />\r\n"
                    + "\t\t\t\t\t\t   </Property>\t\r\n"
                    + "\t\t\t\t\t\t   </Element>\r\n";

                string replaceStr;
                // String.Format with "{0}" returns the template's text as it is. Replace returns
                // new strings and leaves pElementTemp with its placeholders, so the next four
                // items start from the same template.
                replaceStr = String.Format("{0}", pElementTemp);
                replaceStr = replaceStr.Replace("###PATH###", pPath);
                replaceStr = replaceStr.Replace("###GROUP_TYPE###", pGroupType);
                replaceStr = replaceStr.Replace("###NO###", varNo);
                replaceStr = replaceStr.Replace("###ITEM_TYPE###", "ToutResurs");
                replaceStr = replaceStr.Replace("###ITEM_NAME###", "tресурс");
                replaceStr = replaceStr.Replace("###IS_ARCH###", isArchStr);
                replaceStr = replaceStr.Replace("###SYS_VALUE_TYPE###", "System.UInt32");

                pSrcBuilder.Append(replaceStr);

                string replaceStr1;
                replaceStr1 = String.Format("{0}", pElementTemp);
                replaceStr1 = replaceStr1.Replace("###PATH###", pPath);
                replaceStr1 = replaceStr1.Replace("###GROUP_TYPE###", pGroupType);
                replaceStr1 = replaceStr1.Replace("###NO###", varNo);
                replaceStr1 = replaceStr1.Replace("###ITEM_TYPE###", "ToutAvarNasos");
                replaceStr1 = replaceStr1.Replace("###ITEM_NAME###", "tавар");
                replaceStr1 = replaceStr1.Replace("###IS_ARCH###", isArchStr);
                replaceStr1 = replaceStr1.Replace("###SYS_VALUE_TYPE###", "System.UInt32");

                pSrcBuilder.Append(replaceStr1);

                string replaceStr2;
                replaceStr2 = String.Format("{0}", pElementTemp);
                replaceStr2 = replaceStr2.Replace("###PATH###", pPath);
                replaceStr2 = replaceStr2.Replace("###GROUP_TYPE###", pGroupType);
                replaceStr2 = replaceStr2.Replace("###NO###", varNo);
                replaceStr2 = replaceStr2.Replace("###ITEM_TYPE###", "Purpose");
                replaceStr2 = replaceStr2.Replace("###ITEM_NAME###", "Назнач.");
                replaceStr2 = replaceStr2.Replace("###IS_ARCH###", isArchStr);
                replaceStr2 = replaceStr2.Replace("###SYS_VALUE_TYPE###", "System.UInt32");

                pSrcBuilder.Append(replaceStr2);

                string replaceStr3;
                replaceStr3 = String.Format("{0}", pElementTemp);
                replaceStr3 = replaceStr3.Replace("###PATH###", pPath);
                replaceStr3 = replaceStr3.Replace("###GROUP_TYPE###", pGroupType);
                replaceStr3 = replaceStr3.Replace("###NO###", varNo);
                replaceStr3 = replaceStr3.Replace("###ITEM_TYPE###", "SostZadw");
                replaceStr3 = replaceStr3.Replace("###ITEM_NAME###", "Сост.задв.");
                replaceStr3 = replaceStr3.Replace("###IS_ARCH###", isArchStr);
                replaceStr3 = replaceStr3.Replace("###SYS_VALUE_TYPE###", "System.UInt32");

                pSrcBuilder.Append(replaceStr3);

                string replaceStr4;
                replaceStr4 = String.Format("{0}", pElementTemp);
                replaceStr4 = replaceStr4.Replace("###PATH###", pPath);
                replaceStr4 = replaceStr4.Replace("###GROUP_TYPE###", pGroupType);
                replaceStr4 = replaceStr4.Replace("###NO###", varNo);
                replaceStr4 = replaceStr4.Replace("###ITEM_TYPE###", "SostZadwAfter");
                replaceStr4 = replaceStr4.Replace("###ITEM_NAME###", "Сост.задв.после");
                replaceStr4 = replaceStr4.Replace("###IS_ARCH###", isArchStr);
                replaceStr4 = replaceStr4.Replace("###SYS_VALUE_TYPE###", "System.UInt32");

                pSrcBuilder.Append(replaceStr4);

                // Closes the pump subgroup; the five items must be appended before this line to
                // land inside it.
                pSrcBuilder.Append("</Element>\r\n");
            }

            // Closes the NasosSost group opened before the pump loop.
            pSrcBuilder.Append("</Element>\r\n");

            return pSrcBuilder.ToString();
        }

        /// <summary>
        /// Функция создания XML-документа для переменных группы NasosGrSost
        /// </summary>
        /// <param name="pPath">Путь</param>
        /// <param name="isArchive">Флаг работы с архивом</param>
        /// <returns>Новый XML-документ с переменными работы группы NasosGrSost</returns>
        public string CreateAllVariables_CurrentRecord_NasosGrSost(string pPath, int isArchive)
        {
            // Builds the NasosGrSost group of 12 System.UInt32 items keyed and named 1 to 12.
            // Unlike NasosSost, these are flat items with no subgroups.
            string pSrc;
            StringBuilder pSrcBuilder = new StringBuilder("");

            // Тип группы
            string pGroupType;
            pGroupType = "NasosGrSost";
            // Название группы
            string pGroupName;
            pGroupName = "Сост.насосн.групп";

            // Флаг архива
            string isArchStr;
            if (isArchive != 0)
            {
                isArchStr = "true";
            }
            else
            {
                isArchStr = "false";
            }

            string varTemp = "<Element category=\"Group\" "
             +"kind=\"Group___###PATH###.###GROUP_TYPE###\" "
             +"displayName=\"###GROUP_NAME###\">\r\n";
            varTemp = varTemp.Replace("###PATH###", pPath);
            varTemp = varTemp.Replace("###GROUP_TYPE###", pGroupType);
            varTemp = varTemp.Replace("###GROUP_NAME###", pGroupName);
            pSrcBuilder.Append(varTemp);

            int i;
            for (i = 0; i < 12; i++)
            {
                string pElementTemp;
                pElementTemp =
                    "\t\t\t\t\t\t   <Element category=\"DriverItem\" "
                    +"kind=\"DriverItem___###PATH###.###GROUP_TYPE###.###ITEM_TYPE###\" "
                    +"displayName=\"###ITEM_NAME###\" "
                    +"isArchive=\"###IS_ARCH###\">\r\n"
                    + "\t\t\t\t\t\t   <Property name=\"Interval\" displayName=\"Период подписки\" defaultValue=\"00:00:00\">\r\n"
                    + "\t\t\t\t\t\t   <Type valueType=\"System.TimeSpan\" />\r\n"
                    + "\t\t\t\t\t\t   </Property>\r\n"
                    + "\t\t\t\t\t\t   <Property standartKind=\"IsWriteable\" displayName=\"Запись разреш.\" defaultValue=\"false\" isReadOnly=\"true\" isRuntime=\"false\">\r\n"
                    + "\t\t\t\t\t\t   <Type valueType=\"System.Boolean\" />\r\n"
                    + "\t\t\t\t\t\t   </Property>\r\n"
                    + "\t\t\t\t\t\t   <Property standartKind=\"ValueType\" displayName=\"Тип данных\" defaultValue=\"###SYS_VALUE_TYPE###\" isReadOnly=\"true\" isRuntime=\"false\">\r\n"
                    + "\t\t\t\t\t\t   <Type valueType=\"System.String\" />\r\n"
                    + "\t\t\t\t\t\t   </Property>\t\r\n"
                    + "\t\t\t\t\t\t   </Element>\r\n";

                string varNo;
                varNo = String.Format("{0}", i + 1);

                pElementTemp = pElementTemp.Replace("###PATH###", pPath);
                pElementTemp = pElementTemp.Replace("###GROUP_TYPE###", pGroupType);
                pElementTemp = pElementTemp.Replace("###ITEM_TYPE###", varNo);
                pElementTemp = pElementTemp.Replace("###ITEM_NAME###", varNo);
                pElementTemp = pElementTemp.Replace("###IS_ARCH###", isArchStr);
                pElementTemp = pElementTemp.Replace("###SYS_VALUE_TYPE###", "System.UInt32");

                pSrcBuilder.Append(pElementTemp);
            }

            pSrcBuilder.Append("</Element>\r\n");

            pSrc = pSrcBuilder.ToString();
            return pSrc;
        }

        /// <summary>
        /// Функция создания XML-документа для переменных группы ChangeBD
        /// </summary>
        /// <param name="pSrc">XML-документ для изменения</param>
        /// <returns>Новый XML-документ для группы ChangeBD</returns>
        public string CreateAllVariables_ArchiveChangeBDRecord(string pSrc)
        {
            // Produces one System.String item with kind
            // DriverItem___AllVariables.Record.ArchiveChangeBD.Text and display name "Запись",
            // then puts it in place of the ArchiveChangeBD marker in pSrc.
            string pNewSrc;
            pNewSrc = "";

            string pBaseSrc;
            // The path is fixed here rather than passed in, so it must match the wrapper Group
            // kind that CreateAllVariables writes for this section.
            pBaseSrc = "AllVariables.Record.ArchiveChangeBD";

            string pElementTemp;
            //Создаем описание для элементов 
            pElementTemp =
            "\t\t\t\t\t   <Element category=\"DriverItem\" "
            +"kind=\"DriverItem___###PATH###.Text\" "
            +"displayName=\"Запись\" "
            +"isArchive=\"###IS_ARCH###\">\r\n"
            + "\t\t\t\t\t   <Property name=\"Interval\" displayName=\"Период подписки\" defaultValue=\"00:00:00\">\r\n"
            + "\t\t\t\t\t   <Type valueType=\"System.TimeSpan\" />\r\n"
            + "\t\t\t\t\t   </Property>\r\n"
            + "\t\t\t\t\t   <Property standartKind=\"IsWriteable\" displayName=\"Запись разреш.\" defaultValue=\"false\" isReadOnly=\"true\" isRuntime=\"false\">\r\n"
            + "\t\t\t\t\t   <Type valueType=\"System.Boolean\" />\r\n"
            + "\t\t\t\t\t   </Property>\r\n"
            + "\t\t\t\t\t   <Property standartKind=\"ValueType\" displayName=\"Тип данных\" defaultValue=\"###SYS_VALUE_TYPE###\" isReadOnly=\"true\" isRuntime=\"false\">\r\n"
            + "\t\t\t\t\t   <Type valueType=\"System.String\" />\r\n"
            + "\t\t\t\t\t   </Property>\t\r\n"
            + "\t\t\t\t\t   </Element>\r\n";

            pElementTemp = pElementTemp.Replace("###PATH###", pBaseSrc);
            // The item is always marked archived; there is no flag parameter to change it.
            pElementTemp = pElementTemp.Replace("###IS_ARCH###", "true");
            pElementTemp = pElementTemp.Replace("###SYS_VALUE_TYPE###", "System.String");


            //Добавляем к уже существующему XML
            pNewSrc = pNewSrc + pElementTemp;

            // Only this marker is replaced; the text around it, including the wrapper Group,
            // passes through unchanged.
            pSrc = pSrc.Replace("<!--***AllVariables_ArchiveChangeBD***-->"
                , pNewSrc);

            return pSrc;
        }

        /// <summary>
        /// Функция создания XML-документа для переменных группы ArchiveAdminEvent
        /// </summary>
        /// <param name="pSrc">XML-документ для изменения</param>
        /// <returns>Новый XML-документ для группы ArchiveAdminEvent</returns>
        public string CreateAllVariables_ArchiveAdminEventRecord(string pSrc)
        {
            // Same shape as the ArchiveChangeBD builder, but under
            // AllVariables.Record.ArchiveAdminEvent; it produces a single archived System.String
            // item named "Запись".
            string pNewSrc;
            pNewSrc = "";

            string pBaseSrc;
            pBaseSrc = "AllVariables.Record.ArchiveAdminEvent";

            string pElementTemp;
            //Создаем описание для элементов 
            pElementTemp =
            "\t\t\t\t\t   <Element category=\"DriverItem\" "
            +"kind=\"DriverItem___###PATH###.Text\" "
            +"displayName=\"Запись\" "
            +"isArchive=\"###IS_ARCH###\">\r\n"
            + "\t\t\t\t\t   <Property name=\"Interval\" displayName=\"Период подписки\" defaultValue=\"00:00:00\">\r\n"
            + "\t\t\t\t\t   <Type valueType=\"System.TimeSpan\" />\r\n"
            + "\t\t\t\t\t   </Property>\r\n"
            + "\t\t\t\t\t   <Property standartKind=\"IsWriteable\" displayName=\"Запись разреш.\" defaultValue=\"false\" isReadOnly=\"true\" isRuntime=\"false\">\r\n"
            + "\t\t\t\t\t   <Type valueType=\"System.Boolean\" />\r\n"
            + "\t\t\t\t\t   </Property>\r\n"
            + "\t\t\t\t\t   <Property standartKind=\"ValueType\" displayName=\"Тип данных\" defaultValue=\"###SYS_VALUE_TYPE###\" isReadOnly=\"true\" isRuntime=\"false\">\r\n"
            + "\t\t\t\t\t   <Type valueType=\"System.String\" />\r\n"
            + "\t\t\t\t\t   </Property>\t\r\n"
            + "\t\t\t\t\t   </Element>\r\n";

            pElementTemp = pElementTemp.Replace("###PATH###", pBaseSrc);
            pElementTemp = pElementTemp.Replace("###IS_ARCH###", "true");
            pElementTemp = pElementTemp.Replace("###SYS_VALUE_TYPE###", "System.String");


            //Добавляем к уже существующему XML
            pNewSrc = pNewSrc + pElementTemp;

            // If pSrc lacks the ArchiveAdminEvent marker, it is returned as it was and the item is
            // dropped.
            pSrc = pSrc.Replace("<!--***AllVariables_ArchiveAdminEvent***-->"
                , pNewSrc);

            return pSrc;
        }

        /// <summary>
        /// Функция создания XML-документа для переменных группы ArchiveNs
        /// </summary>
        /// <param name="pSrc">XML-документ для изменения</param>
        /// <returns>Новый XML-документ для группы ArchiveNs</returns>
        public string CreateAllVariables_ArchiveNs(string pSrc
            , string pReplaceStr
            , int EnableNsBits
            )
        {
            // Builds ten file groups, AllVariables.Record.ArchiveNs.1 to .10, each labelled "Файл
            // n" and holding a full archived record from CreateAllVariables_CurrentRecord. The
            // whole block then replaces pReplaceStr in pSrc. With NS bits on, that is ten times
            // 3380 DriverItems.
            string pNewSrc = "";

            //Создаем описание для элементов       
            int archNo;
            for (archNo = 0; archNo < 10; archNo++)
            {
                string pElementTemp;
                pElementTemp = "<Element category=\"Group\" "
                    +"kind=\"Group___###PATH###\" "
                    +"displayName=\"###NAME###\">\r\n";


                string currentPath;
                string currentName;
                string currentFileStr;

                // The group path and the record type must agree: record type ArchiveNs.n becomes
                // the base path AllVariables.Record.ArchiveNs.n inside the record builder, which
                // matches the Group kind built here. Example: archNo = 2 gives the path
                // ...ArchiveNs.3, the name "Файл 3" and the record type "ArchiveNs.3".
                currentPath = String.Format("AllVariables.Record.ArchiveNs.{0}", archNo + 1);
                currentName = String.Format("Файл {0}", archNo + 1);
                currentFileStr = String.Format("ArchiveNs.{0}", archNo + 1);

                pElementTemp = pElementTemp.Replace("###PATH###", currentPath);
                pElementTemp = pElementTemp.Replace("###NAME###", currentName);
                pNewSrc = pNewSrc + pElementTemp;

                string strReplace;

                //Добавляем к уже существующему XML
                strReplace = "###ARCH###";
                // The record builder gets the bare string ###ARCH### as both its document and its
                // marker, so it returns just the record's groups. isArchive = 1 marks every item
                // archived.
                strReplace = CreateAllVariables_CurrentRecord(
                    strReplace, currentFileStr, 1, "###ARCH###"
                    , EnableNsBits
                    );

                pNewSrc = pNewSrc + strReplace;
                
                // Closes the file Group opened at the top of this pass, after its record content.
                pNewSrc = pNewSrc + "</Element>\r\n";
            }


            // The ten groups are joined first and inserted with one Replace, so pSrc is searched
            // once rather than once per file.
            pSrc = pSrc.Replace(pReplaceStr
                 , pNewSrc);
            return pSrc;
        }

        /// <summary>
        /// Функция создания XML-документа для переменных группы Manual_Manage
        /// </summary>
        /// <returns>XML-документ с описанием всех переменных для группы ручного управления</returns>
        public string CreateAllVariables_ManualManage()
        {
            // Builds the ManualManage group at AllVariables.ManualManage with six fixed items.
            // Unlike the record groups it takes no path or flag, and each of its items is
            // non-archived.
            string pSrc;
            pSrc = "";

            //Создаем описание для шаблонов
            string pBaseSrc;
            pBaseSrc = "AllVariables";

            //Записываем описание группы ручного управления
            string grElementCommon;
            grElementCommon = "<Element category=\"Group\" "
             +"kind=\"Group___###PATH###.ManualManage\" "
             +"displayName=\"Ручное управление\">\r\n";
            grElementCommon = grElementCommon.Replace("###PATH###", pBaseSrc);
            pSrc = pSrc + grElementCommon;

            //Создаем переменные для ручного управления      

            int i;
            // The loop runs from 0 to 5, one pass per switch case; the switch supplies the key,
            // display name, data type and writability for each item.
            for (i = 0; i < 6; i++)
            {
                string varType;
                varType = "";

                string varTypeRu;
                varTypeRu = "";

                string varDataType;
                varDataType = "";

                string isWriteable;
                isWriteable = "";

                // Cases 0 to 4 (MechType, MechNo, Cmd, Tout, Exe) are writable, and case 5,
                // Result, is read-only. Tout is the only System.Single and Result the only
                // System.String.
                switch (i)
                {
                    case 0:
                        varType = "MechType";
                        varTypeRu = "Тип механизма";
                        varDataType = "System.UInt32";
                        isWriteable = "true";
                        break;
                    case 1:
                        varType = "MechNo";
                        varTypeRu = "№ механизма";
                        varDataType = "System.UInt32";
                        isWriteable = "true";
                        break;
                    case 2:
                        varType = "Cmd";
                        varTypeRu = "Тип команды";
                        varDataType = "System.UInt32";
                        isWriteable = "true";
                        break;
                    case 3:
                        varType = "Tout";
                        varTypeRu = "Время вкл.(сек.)";
                        varDataType = "System.Single";
                        isWriteable = "true";
                        break;
                    case 4:
                        varType = "Exe";
                        varTypeRu = "Выполнить";
                        varDataType = "System.UInt32";
                        isWriteable = "true";
                        break;
                    case 5:
                        varType = "Result";
                        varTypeRu = "Результат";
                        varDataType = "System.String";
                        isWriteable = "false";
                        break;
                    default:
                        continue;
                }

                // This template differs from all others here: the IsWriteable property takes
                // ###IS_WRITEBLE### instead of a fixed false, which is how the writable items are
                // marked.
                string pElementTemp =
                    "\t\t\t\t\t\t   <Element category=\"DriverItem\" "
                    +"kind=\"DriverItem___###PATH###.ManualManage.###VAR###\" "
                    +"displayName=\"###DISP_NAME###\" "
                    +"isArchive=\"###IS_ARCH###\">\r\n"
                    + "\t\t\t\t\t\t   <Property name=\"Interval\" displayName=\"Период подписки\" defaultValue=\"00:00:00\">\r\n"
                    + "\t\t\t\t\t\t   <Type valueType=\"System.TimeSpan\" />\r\n"
                    + "\t\t\t\t\t\t   </Property>\r\n"
                    + "\t\t\t\t\t\t   <Property standartKind=\"IsWriteable\" displayName=\"Запись разреш.\" defaultValue=\"###IS_WRITEBLE###\" isReadOnly=\"true\" isRuntime=\"false\">\r\n"
                    + "\t\t\t\t\t\t   <Type valueType=\"System.Boolean\" />\r\n"
                    + "\t\t\t\t\t\t   </Property>\r\n"
                    + "\t\t\t\t\t\t   <Property standartKind=\"ValueType\" displayName=\"Тип данных\" defaultValue=\"###SYS_VALUE_TYPE###\" isReadOnly=\"true\" isRuntime=\"false\">\r\n"
                    + "\t\t\t\t\t\t   <Type valueType=\"System.String\" />\r\n"
                    + "\t\t\t\t\t\t   </Property>\t\r\n"
                    + "\t\t\t\t\t\t   </Element>\r\n";
                // This literal repeats pBaseSrc, and the two must stay equal so the items sit
                // under the group header built above.
                pElementTemp = pElementTemp.Replace("###PATH###", "AllVariables");
                pElementTemp = pElementTemp.Replace("###VAR###", varType);
                pElementTemp = pElementTemp.Replace("###DISP_NAME###", varTypeRu);
                pElementTemp = pElementTemp.Replace("###SYS_VALUE_TYPE###", varDataType);
                pElementTemp = pElementTemp.Replace("###IS_WRITEBLE###", isWriteable);
                // Manual-management items are always written with isArchive="false", whatever
                // section flags the caller set.
                pElementTemp = pElementTemp.Replace("###IS_ARCH###", "false");

                //Добавляем к уже существующему XML
                pSrc = pSrc + pElementTemp;
            }

            //Записываем окончание XML-документа
            pSrc = pSrc + "</Element>\r\n";

            return pSrc;
        }
        #endregion

        /// <summary>
        /// Форматирование строки (С-параметр)
        /// </summary>
        /// <param name="ptrStr">C - строка</param>
        /// <param name="Num">Передаваемый парамет для отображения</param>
        public unsafe void FormStrNameNs(sbyte* ptrStr, UInt16 Num)
        {
            // Forwards the pointer and number unchanged to the native FormStrNameNs_321. No length
            // travels with ptrStr, so the buffer's size is not checked here, and a null pointer is
            // passed on as it is.
            FormStrNameNs_321(ptrStr, Num);
        }

        /// <summary>
        /// The entry point is bound with the cdecl convention and ExactSpelling, so
        /// SKWriteExecutors.dll must export exactly the name FormStrNameNs_321. The library is
        /// resolved on the first call; if it or the entry point is missing, that call throws
        /// DllNotFoundException or EntryPointNotFoundException. Num is marshalled as an unsigned
        /// 16-bit value.
        /// </summary>
        [DllImport("SKWriteExecutors.dll", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
        private static unsafe extern void FormStrNameNs_321(sbyte* ptrStr,
                [MarshalAs(UnmanagedType.U2)]UInt16 Num);
    } // end class
}
