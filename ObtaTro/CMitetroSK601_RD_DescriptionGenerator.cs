/*
 * Builds an XML device description by swapping marker comments in a template string for generated
 * group and item elements. CreateAllVariables first lets the base class fill its own markers, then
 * fills the manual, start/stop and parameter groups, then adds each record section whose Enable
 * argument is non-zero. Each record section is a wrapper of opening tag, inner marker and closing
 * tag, whose marker is then replaced by CreateAllVariables_CurrentRecord,
 * CreateAllVariables_ArchiveNs or a single-text-item method. The section builders fill an inline
 * element template by replacing its ### placeholders with path, names, value type and flags. No
 * fields are shared: every method works only on the strings it is given or builds itself.
 */
using System;
using System.Linq;
using System.Text;
using Insat.Opc;
using SpeconDevice;

namespace ObtaTro
{
    /// <summary>
    /// This generator fills the markers of an XML template with the variable tree of this
    /// controller type. Each item carries its kind path, display name, value type, write flag and
    /// archive flag. Each group it builds appends its own closing tag.
    /// </summary>
    public class CMitetroSK601_RD_DescriptionGenerator : CMitetroCommonDescriptionGenerator, IFormStrNameNs
    {
        /// <summary>
        /// Each Enable argument is zero to leave its marker untouched. For the current, archive,
        /// register and NS sections, a non-zero value also acts as a level, because the value minus
        /// 1 switches on the per-bit alarm items. The manual, start/stop and parameter groups are
        /// always filled.
        /// </summary>
        public string CreateAllVariables(string pSrc, int EnableCurrent, int EnableCurrentArchive, int EnableArchiveRegister,
                                       int EnableArchiveEvents, int EnableArchiveAdmin, int EnableArchiveNs)
        {
            // These locals are scratch space for assembling each section's wrapper of group tag,
            // inner marker and closing tag, before the inner marker is replaced by the generated
            // items.
            string strCurrentRecord;
            string strArchiveCurrent;
            string strArchiveRegister;
            string strArchiveChangeBD;
            string strArchiveAdminEvent;
            string strArchiveNs;

            // strRet holds the fragment just generated. strRep gathers the wrapper text for the
            // archive sections.
            string strRet, strRep;

            // The base class fills its own placeholders first. Every later Replace only finds
            // markers that are still in the template after that step.
            pSrc = base.CreateAllVariables(pSrc);

            // This group has no enable flag. If the template lacks its marker, Replace leaves pSrc
            // as it is and the generated text is simply dropped.
            strRet = CreateAllVariables_ManualManage();
            pSrc = pSrc.Replace("<!--***IF_MANUAL_MANAGE***-->", strRet);


            // The start/stop group is filled the same way, with no flag, and is dropped if its
            // marker is absent.
            strRet = CreateAllVariables_PuskOstanovManage();
            pSrc = pSrc.Replace("<!--***IF_PUSK_OSTANOV_MANAGE***-->", strRet);

            // The parameter group is unconditional as well, and it is the last of the three fixed
            // groups.
            strRet = CreateAllVariables_AbstractParams();
            pSrc = pSrc.Replace("<!--***IF_ABSTRACT_PARAMS***-->", strRet);

            // A negative value also counts as enabled here. It gives EnableCurrent - 1 below zero,
            // so the group comes out without per-bit alarm items, just as with 1. A skipped
            // section's marker stays in the output as an XML comment.
            if (EnableCurrent != 0)
            {

                // Both strings are rebuilt from empty, so nothing from an earlier section leaks
                // into this one.
                strRet = "";
                strCurrentRecord = "";

                // The wrapper's kind ends in CurrentRecord, but the record type passed below is
                // "Current". The items therefore get kinds under AllVariables.Record.Current, for
                // example DriverItem___AllVariables.Record.Current.Chrono.1.
                strRet = "<Element category=\"Group\" kind=\"Group___AllVariables.Record.CurrentRecord\" displayName=\"Текущие\">\r\n";
                strCurrentRecord = strCurrentRecord + strRet;

                // This inner marker must equal the pReplaceStr passed below. Otherwise the wrapper
                // comes back with the marker still inside and no items.
                strRet = "<!--***AllVariables_CurrentRecord***-->\r\n";
                strCurrentRecord = strCurrentRecord + strRet;

                // The closing tag is appended after the marker, so the generated record ends up
                // nested inside this group.
                strRet = "</Element>\r\n";
                strCurrentRecord = strCurrentRecord + strRet;

                // EnableCurrent doubles as a level. 1 emits the group without the per-bit alarm
                // items, and 2 or more adds them, because EnableCurrent - 1 becomes EnableNsBits
                // and only values above 0 emit the 1321 bits.
                strCurrentRecord = CreateAllVariables_CurrentRecord(strCurrentRecord, "Current", 0, "<!--***AllVariables_CurrentRecord***-->", EnableCurrent - 1);

                // Replace swaps every occurrence, so a template that holds this marker twice gets
                // the whole section twice.
                pSrc = pSrc.Replace("<!--***IF_ENABLE_CURRENT_RECORD***-->", strCurrentRecord);
            }


            // The archive record reuses the current-record layout under a different path and with
            // isArchive set. Here too, a value of 1 means no per-bit alarm items.
            if (EnableCurrentArchive != 0)
            {

                // Both strings start empty again, so the wrapper text from the current-record
                // section is not reused.
                strArchiveCurrent = "";
                strRep = "";

                // Unlike the current record, this wrapper's kind segment ArchiveCurrent matches
                // the record type passed below, so group and items share one path.
                strArchiveCurrent = "<Element category=\"Group\" kind=\"Group___AllVariables.Record.ArchiveCurrent\" displayName=\"Архив\">\r\n";
                strRep = strRep + strArchiveCurrent;

                strArchiveCurrent = "<!--***AllVariables_ArchiveCurrent***-->\r\n";
                strRep = strRep + strArchiveCurrent;

                strArchiveCurrent = "</Element>\r\n";
                strRep = strRep + strArchiveCurrent;

                // isArchive is 1, so every item in this record is marked isArchive="true". For
                // example, EnableCurrentArchive 1 gives EnableNsBits 0 and only the 43 packed
                // words in the alarm group, while 2 adds the 1321 single bits.
                strRep = CreateAllVariables_CurrentRecord(strRep, "ArchiveCurrent", 1, "<!--***AllVariables_ArchiveCurrent***-->", EnableCurrentArchive - 1);

                // This marker is replaced only when the flag is non-zero. Otherwise it stays in
                // the output as a comment.
                pSrc = pSrc.Replace("<!--***IF_ENABLE_ARCHIVE_CURRENT***-->", strRep);

            }


            if (EnableArchiveRegister != 0)
            {

                strArchiveRegister = "";
                strRep = "";

                // The kind segment ArchiveRegister matches the record type passed below, so items
                // sit directly under this group's path.
                strArchiveRegister = "<Element category=\"Group\" kind=\"Group___AllVariables.Record.ArchiveRegister\" displayName=\"Регистратор\">\r\n";
                strRep = strRep + strArchiveRegister;

                strArchiveRegister = "<!--***AllVariables_ArchiveRegister***-->\r\n";
                strRep = strRep + strArchiveRegister;

                strArchiveRegister = "</Element>\r\n";
                strRep = strRep + strArchiveRegister;

                // The register archive is built the same way: its level minus 1 controls the
                // per-bit alarm items.
                strRep = CreateAllVariables_CurrentRecord(strRep, "ArchiveRegister", 1, "<!--***AllVariables_ArchiveRegister***-->", EnableArchiveRegister - 1);

                // The finished register archive replaces its own template marker, and no other
                // section reads it.
                pSrc = pSrc.Replace("<!--***IF_ENABLE_ARCHIVE_REGISTER***-->", strRep);

            }


            // The change-log archive holds a single text item, so its flag is only tested for
            // zero.
            if (EnableArchiveEvents != 0)
            {

                strArchiveChangeBD = "";
                strRep = "";

                // This wrapper's inner marker must match the literal that
                // CreateAllVariables_ArchiveChangeBDRecord searches for. That method hard-codes it
                // rather than taking it as an argument.
                strArchiveChangeBD = "<Element category=\"Group\" kind=\"Group___AllVariables.Record.ArchiveChangeBD\" displayName=\"Архив изменений БД\">\r\n";
                strRep = strRep + strArchiveChangeBD;

                strArchiveChangeBD = "<!--***AllVariables_ArchiveChangeBD***-->\r\n";
                strRep = strRep + strArchiveChangeBD;

                strArchiveChangeBD = "</Element>\r\n";
                strRep = strRep + strArchiveChangeBD;

                // The item's kind path is hard-coded inside the called method, so the wrapper's
                // kind and the item's kind are kept in step by hand.
                strRep = CreateAllVariables_ArchiveChangeBDRecord(strRep);

                // Like the others, this marker is replaced only when its flag is non-zero.
                pSrc = pSrc.Replace("<!--***IF_ENABLE_ARCHIVE_CHANGE_BD***-->", strRep);

            }


            if (EnableArchiveAdmin != 0)
            {

                strArchiveAdminEvent = "";
                strRep = "";

                // The inner marker here must match the literal that
                // CreateAllVariables_ArchiveAdminEventRecord searches for.
                strArchiveAdminEvent = "<Element category=\"Group\" kind=\"Group___AllVariables.Record.ArchiveAdminEvent\" displayName=\"Архив адм. событий\">\r\n";
                strRep = strRep + strArchiveAdminEvent;

                strArchiveAdminEvent = "<!--***AllVariables_ArchiveAdminEvent***-->\r\n";
                strRep = strRep + strArchiveAdminEvent;

                strArchiveAdminEvent = "</Element>\r\n";
                strRep = strRep + strArchiveAdminEvent;

                // The admin-event archive also holds a single text item, under its own fixed path.
                strRep = CreateAllVariables_ArchiveAdminEventRecord(strRep);

                // This replaces the admin-event marker. Later replacements cannot match inside the
                // inserted text, because it holds no IF_ENABLE marker.
                pSrc = pSrc.Replace("<!--***IF_ENABLE_ARCHIVE_ADMIN_EVENTS***-->", strRep);

            }

            // This emits ten file groups, each holding a full record. Its level minus 1 is passed
            // down to every file as the alarm-bit switch.
            if (EnableArchiveNs != 0)
            {

                strArchiveNs = "";
                strRep = "";

                // The wrapper holds the ten file groups that CreateAllVariables_ArchiveNs puts in
                // place of the inner marker.
                strArchiveNs = "<Element category=\"Group\" kind=\"Group___AllVariables.Record.ArchiveNs\" displayName=\"Архив НС\">\r\n";
                strRep = strRep + strArchiveNs;

                strArchiveNs = "<!--***AllVariables_ArchiveNs***-->\r\n";
                strRep = strRep + strArchiveNs;

                strArchiveNs = "</Element>\r\n";
                strRep = strRep + strArchiveNs;

                // For example, EnableArchiveNs = 3 gives EnableNsBits = 2, so each of the ten file
                // records carries the 1321 Boolean bits. With 1, none of them do.
                strRep = CreateAllVariables_ArchiveNs(strRep, "<!--***AllVariables_ArchiveNs***-->", EnableArchiveNs - 1);

                pSrc = pSrc.Replace("<!--***IF_ENABLE_ARCHIVE_NS***-->", strRep);

            }

            // The result is the template after every replacement, carrying any markers that were
            // not replaced.
            string ret = pSrc;
            return ret;
        }

        /// <summary>
        /// This builds one full record under AllVariables.Record.&lt;pRecordType&gt; and
        /// substitutes it for pReplaceStr in pSrc. Replace swaps every occurrence of the marker and
        /// leaves pSrc unchanged when the marker is absent. The sections are concatenated in a
        /// fixed order, and that order is the order shown in the tree. isArchive is treated as a
        /// flag: any non-zero value gives isArchive="true" on every item.
        /// </summary>
        public string CreateAllVariables_CurrentRecord(string pSrc, string pRecordType, int isArchive,
                                                              string pReplaceStr, int EnableNsBits)
        {
            // Each local receives one complete, self-closed group string from its builder. They
            // are kept separate until the final concatenation.
            string strRet = null;
            string pPath = null;
            string strChrono;
            string strAnalogParams;
            string strAvarPredSit;
            string strSysSost;
            string strDiscreteInputs;
            string strDiscreteOutputs;
            string strSostReg;
            string strSostMech;
            string strCommon;
            strCommon = null;
            strSostMech = null;
            strSostReg = null;
            strDiscreteOutputs = null;
            strDiscreteInputs = null;
            strSysSost = null;
            strAvarPredSit = null;
            strAnalogParams = null;
            strChrono = null;
            strRet = "";
            // ###RECORD_TYPE### is the only placeholder in this path. It is filled once, and every
            // section builder then receives the finished path.
            pPath = "AllVariables.Record.###RECORD_TYPE###";

            // pRecordType becomes a segment of every kind below it. Two records with the same type
            // would produce duplicate kinds.
            pPath = pPath.Replace("###RECORD_TYPE###", pRecordType);

            // The date/time group is built first, and concatenation below puts it at the top of
            // the record.
            strChrono = CreateAllVariables_CurrentRecord_Chrono(pPath, isArchive);

            // The analog group gets only the path and the archive flag. Its size is fixed at 32
            // items.
            strAnalogParams = CreateAllVariables_CurrentRecord_AnalogParams(pPath, isArchive);

            // Only the alarm group receives EnableNsBits. All the other sections have a fixed size
            // for a given path.
            strAvarPredSit = CreateAllVariables_CurrentRecord_AvarPredSit(pPath, isArchive, EnableNsBits);

            // The system-state group has a fixed pair of items, one text and one number.
            strSysSost = CreateAllVariables_CurrentRecord_SysSost(pPath, isArchive);
            // Both discrete groups get the constant 2 and not a caller setting. The per-bit input
            // and output items are therefore always emitted, in every record type.
            strDiscreteInputs = CreateAllVariables_CurrentRecord_DiscreteInputs(pPath, isArchive, 2);
            strDiscreteOutputs = CreateAllVariables_CurrentRecord_DiscreteOutputs(pPath, isArchive, 2);

            // These three take only the path and the archive flag, so their content is the same in
            // every record type apart from the path and the isArchive value.
            strCommon = CreateAllVariables_CurrentRecord_Common(pPath, isArchive);
            strSostReg = CreateAllVariables_CurrentRecord_SostReg(pPath, isArchive);
            strSostMech = CreateAllVariables_CurrentRecord_SostMech(pPath, isArchive);

            // Each section string opens and closes its own groups, so plain concatenation keeps
            // the nesting balanced.
            strRet = strRet + strChrono;
            strRet = strRet + strAnalogParams;
            strRet = strRet + strAvarPredSit;

            strRet = strRet + strSysSost;
            strRet = strRet + strDiscreteInputs;
            strRet = strRet + strDiscreteOutputs;
            strRet = strRet + strCommon;
            strRet = strRet + strSostReg;
            strRet = strRet + strSostMech;

            // When called from CreateAllVariables_ArchiveNs, pSrc is just the marker, so the
            // returned string is the record alone.
            pSrc = pSrc.Replace(pReplaceStr, strRet);

            string ret = pSrc;
            return ret;
        }

        /// <summary>
        /// This emits one DateTime item, with kind &lt;path&gt;.Chrono.1, inside its own group.
        /// </summary>
        public string CreateAllVariables_CurrentRecord_Chrono(string pPath, int isArchive)
        {
            string strRet;
            string strRep = null;
            string pTmpl = null;
            strRet = null;

            strRet = "";
            // This group's kind is Group___<path>.Chrono, and the single item below sits one level
            // deeper.
            pTmpl = "<Element category=\"Group\" kind=\"Group___###PATH###.Chrono\" displayName=\"Дата/Время\">\r\n";
            pTmpl = pTmpl.Replace("###PATH###", pPath);
            strRet = strRet + pTmpl;

            // In this template, as in all record items, IsWriteable is the literal "false". Only
            // the manual, start/stop and parameter groups substitute a write flag. The tabs affect
            // indentation only.
            strRep = "\t\t\t\t\t   <Element category=\"DriverItem\" kind=\"DriverItem___###PATH###.Chrono.1\" displayName=\"Дата/Время\" isArchive=\"###IS_ARCH###\">\r\n\t\t\t\t\t   <Property name=\"Interval\" displayName=\"Период подписки\" defaultValue=\"00:00:00\">\r\n\t\t\t\t\t   <Type valueType=\"System.TimeSpan\" />\r\n\t\t\t\t\t   </Property>\r\n\t\t\t\t\t   <Property standartKind=\"IsWriteable\" displayName=\"Запись разреш.\" defaultValue=\"false\" isReadOnly=\"true\" isRuntime=\"false\">\r\n\t\t\t\t\t   <Type valueType=\"System.Boolean\" />\r\n\t\t\t\t\t   </Property>\r\n\t\t\t\t\t   <Property standartKind=\"ValueType\" displayName=\"Тип данных\" defaultValue=\"###SYS_VALUE_TYPE###\" isReadOnly=\"true\" isRuntime=\"false\">\r\n\t\t\t\t\t   <Type valueType=\"System.String\" />\r\n\t\t\t\t\t   </Property>\t\r\n\t\t\t\t\t   </Element>\r\n";
            strRep = strRep.Replace("###PATH###", pPath);
            // Any non-zero isArchive counts as true. For example, both 1 and -1 give
            // isArchive="true".
            if (isArchive != 0)
            {
                strRep = strRep.Replace("###IS_ARCH###", "true");
            }
            else
            {
                strRep = strRep.Replace("###IS_ARCH###", "false");
            }

            // The date/time item is the only DateTime item in the record.
            strRep = strRep.Replace("###SYS_VALUE_TYPE###", "System.DateTime");

            strRet = strRet + strRep;

            // This closes the group opened at the start of the method.
            strRet = strRet + "</Element>\r\n";

            string ret = strRet;
            return ret;
        }

        /// <summary>
        /// Builds the AnalogParams group of 32 read-only Single items numbered 1..32. For example,
        /// with path AllVariables.Record.Current, the fifth item has kind
        /// DriverItem___AllVariables.Record.Current.AnalogParams.5 and display name "5".
        /// </summary>
        public string CreateAllVariables_CurrentRecord_AnalogParams(string pPath, int isArchive)
        {
            string strRep;
            string strRet = null;
            int i;
            string i_str;
            string pGroupType = null;
            string pGroupName = null;
            string isArch;
            string pTmpl = null;
            string pItemTmpl = null;
            isArch = null;
            pTmpl = null;
            strRep = null;
            i_str = null;

            i = 0;
            strRet = "";

            pGroupType = "AnalogParams";
            pGroupName = "Аналоговые параметры";
            // The flag is turned into its attribute text once, before the loop, and reused for
            // every item.
            if (isArchive != 0)
            {
                isArch = "true";
            }
            else
            {
                isArch = "false";
            }

            // The group template is filled once, and its closing tag is appended after the loop.
            pTmpl = "<Element category=\"Group\" kind=\"Group___###PATH###.###GROUP_TYPE###\" displayName=\"###GROUP_NAME###\">\r\n";
            pTmpl = pTmpl.Replace("###PATH###", pPath);
            pTmpl = pTmpl.Replace("###GROUP_TYPE###", pGroupType);
            pTmpl = pTmpl.Replace("###GROUP_NAME###", pGroupName);

            strRet = strRet + pTmpl;


            // There are 32 float analog values with kinds 1..32, and the display name is the
            // number itself.
            for (i = 0; i < 32; i++)
            {
                pItemTmpl = "\t\t\t\t\t\t   <Element category=\"DriverItem\" kind=\"DriverItem___###PATH###.###GROUP_TYPE###.###ITEM_TYPE###\" displayName=\"###ITEM_NAME###\" isArchive=\"###IS_ARCH###\">\r\n\t\t\t\t\t\t   <Property name=\"Interval\" displayName=\"Период подписки\" defaultValue=\"00:00:00\">\r\n\t\t\t\t\t\t   <Type valueType=\"System.TimeSpan\" />\r\n\t\t\t\t\t\t   </Property>\r\n\t\t\t\t\t\t   <Property standartKind=\"IsWriteable\" displayName=\"Запись разреш.\" defaultValue=\"false\" isReadOnly=\"true\" isRuntime=\"false\">\r\n\t\t\t\t\t\t   <Type valueType=\"System.Boolean\" />\r\n\t\t\t\t\t\t   </Property>\r\n\t\t\t\t\t\t   <Property standartKind=\"ValueType\" displayName=\"Тип данных\" defaultValue=\"###SYS_VALUE_TYPE###\" isReadOnly=\"true\" isRuntime=\"false\">\r\n\t\t\t\t\t\t   <Type valueType=\"System.String\" />\r\n\t\t\t\t\t\t   </Property>\t\r\n\t\t\t\t\t\t   </Element>\r\n";
                // The loop index is zero-based, and the text is one-based, so the kinds run from 1
                // to 32.
                i_str = string.Format("{0}", i + 1);

                pItemTmpl = pItemTmpl.Replace("###PATH###", pPath);
                pItemTmpl = pItemTmpl.Replace("###GROUP_TYPE###", pGroupType);
                // The same number text serves as both the kind segment and the display name.
                pItemTmpl = pItemTmpl.Replace("###ITEM_TYPE###", i_str);
                pItemTmpl = pItemTmpl.Replace("###ITEM_NAME###", i_str);
                pItemTmpl = pItemTmpl.Replace("###IS_ARCH###", isArch);

                // Every analog item has the same value type, so it is written into each item's
                // template in turn.
                pItemTmpl = pItemTmpl.Replace("###SYS_VALUE_TYPE###", "System.Single");

                strRet = strRet + pItemTmpl;
            }

            // This closes the AnalogParams group after all 32 items.
            strRet = strRet + "</Element>\r\n";

            string ret = strRet;
            return ret;
        }

        /// <summary>
        /// Builds the AvarPredSit group, with the optional named Boolean bits first and then 43
        /// UInt32 packed words. The group is assembled in a StringBuilder, so the up to 1364 items
        /// are appended rather than copied on each concatenation.
        /// </summary>
        public string CreateAllVariables_CurrentRecord_AvarPredSit(string pPath, int isArchive,
                                                        int EnableNsBits)
        {
            string pTmpl;
            int i;
            string strTmplItem;
            System.Text.StringBuilder strRet = new System.Text.StringBuilder("");
            string pGroupType = null;
            string pGroupName = null;
            string strBegItemName;
            int iErr;
            int iRes;
            string itemTmpl = null;
            string isArch = null;
            string i_str;
            string curBitArray = null;
            string curBitArrayName = null;
            i_str = null;
            curBitArray = null;
            pTmpl = null;
            strBegItemName = null;
            curBitArrayName = null;
            itemTmpl = null;
            i = 0;
            // The error and reserve counters start at 0 on every call. Each record, including each
            // of the ten NS file records, therefore numbers its "ERROR NS" and "Резерв" names from
            // the start.
            iErr = 0;
            iRes = 0;
            strRet = new System.Text.StringBuilder("");

            pGroupType = "AvarPredSit";
            pGroupName = "Авар.-пред. ситуации";
            // The archive flag text is computed once and shared by both item loops.
            if (isArchive != 0)
            {
                isArch = "true";
            }
            else
            {
                isArch = "false";
            }

            // The group opening tag is appended before either loop. The matching closing tag is
            // appended after the packed words.
            strTmplItem = "<Element category=\"Group\" kind=\"Group___###PATH###.###GROUP_TYPE###\" displayName=\"###GROUP_NAME###\">\r\n";
            strTmplItem = strTmplItem.Replace("###PATH###", pPath);
            strTmplItem = strTmplItem.Replace("###GROUP_TYPE###", pGroupType);
            strTmplItem = strTmplItem.Replace("###GROUP_NAME###", pGroupName);
            strRet.Append(strTmplItem);

            // This test is strictly greater than zero. A negative EnableNsBits skips the bits,
            // just as zero does.
            if (EnableNsBits > 0)
            {
                // This emits 1321 Boolean alarm items. Names are looked up with the zero-based
                // index i, but the kind uses i + 1, so kinds run 1..1321. A maintainer changing
                // either side must keep this offset.
                for (i = 0; i < 1321; i++)
                {
                    // The item template is reloaded on every pass, because the Replace calls below
                    // consume its placeholders.
                    pTmpl = "\t\t\t\t\t\t\t\t   <Element category=\"DriverItem\" kind=\"DriverItem___###PATH###.###GROUP_TYPE###.###ITEM_TYPE###\" displayName=\"###ITEM_NAME###\" isArchive=\"###IS_ARCH###\">\r\n\t\t\t\t\t\t\t\t   <Property name=\"Interval\" displayName=\"Период подписки\" defaultValue=\"00:00:00\">\r\n\t\t\t\t\t\t\t\t   <Type valueType=\"System.TimeSpan\" />\r\n\t\t\t\t\t\t\t\t   </Property>\r\n\t\t\t\t\t\t\t\t   <Property standartKind=\"IsWriteable\" displayName=\"Запись разреш.\" defaultValue=\"false\" isReadOnly=\"true\" isRuntime=\"false\">\r\n\t\t\t\t\t\t\t\t   <Type valueType=\"System.Boolean\" />\r\n\t\t\t\t\t\t\t\t   </Property>\r\n\t\t\t\t\t\t\t\t   <Property standartKind=\"ValueType\" displayName=\"Тип данных\" defaultValue=\"###SYS_VALUE_TYPE###\" isReadOnly=\"true\" isRuntime=\"false\">\r\n\t\t\t\t\t\t\t\t   <Type valueType=\"System.String\" />\r\n\t\t\t\t\t\t\t\t   </Property>\t\r\n\t\t\t\t\t\t\t\t   </Element>\r\n";
                    i_str = string.Format("{0}", i + 1);

                    // strBegItemName is cleared before the lookup. If the call throws, only the
                    // catch branch sets it.
                    strBegItemName = null;
                    try
                    {
                        // The looked-up name goes into the displayName attribute as it is, with no
                        // escaping. A name holding a quote, < or & would break the XML.
                        strBegItemName = GetStrAvarPredSitName(i);
                    }
                    catch (Exception)
                    {
                        // When the name lookup throws, the item still gets emitted, so the count
                        // and kinds stay fixed. Errors are numbered by their own counter, starting
                        // at 0.
                        strBegItemName = string.Format("ERROR NS {0}", iErr);
                        // The counter advances after it is used, so the first failed lookup in a
                        // record is named "ERROR NS 0" and the second "ERROR NS 1".
                        iErr++;
                    }
                    // Empty names become numbered reserve entries. That counter only advances on
                    // empty names, so it is independent of i. For example, if indexes 3 and 9 are
                    // the first two empty ones, they show as "4 Резерв 1" and "10 Резерв 2".
                    if (string.Compare(strBegItemName, "") == 0)
                    {
                        strBegItemName = string.Format("Резерв {0}", iRes + 1);
                        iRes++;
                    }
                    // Every display name is prefixed with its one-based number, for example "17 "
                    // followed by the looked-up text.
                    itemTmpl = string.Format("{0} ", i + 1);
                    strBegItemName = itemTmpl + strBegItemName;

                    pTmpl = pTmpl.Replace("###PATH###", pPath);
                    pTmpl = pTmpl.Replace("###GROUP_TYPE###", pGroupType);
                    // The kind segment is just the one-based number, without the prefix, so the
                    // kind stays stable when the looked-up name changes.
                    pTmpl = pTmpl.Replace("###ITEM_TYPE###", i_str);
                    pTmpl = pTmpl.Replace("###ITEM_NAME###", strBegItemName);
                    pTmpl = pTmpl.Replace("###IS_ARCH###", isArch);

                    // Each single bit is typed System.Boolean, unlike the packed words below,
                    // which are UInt32.
                    pTmpl = pTmpl.Replace("###SYS_VALUE_TYPE###", "System.Boolean");

                    strRet.Append(pTmpl);
                }
            }

            // These 43 packed 32-bit words are emitted even when the per-bit items are disabled.
            // Only the individual Boolean bits depend on EnableNsBits.
            for (i = 0; i < 43; i++)
            {
                // This template has shallower indentation than the bit template. Only the layout
                // of the output differs.
                pTmpl = "\t\t\t\t\t\t   <Element category=\"DriverItem\" kind=\"DriverItem___###PATH###.###GROUP_TYPE###.###ITEM_TYPE###\" displayName=\"###ITEM_NAME###\" isArchive=\"###IS_ARCH###\">\r\n\t\t\t\t\t\t   <Property name=\"Interval\" displayName=\"Период подписки\" defaultValue=\"00:00:00\">\r\n\t\t\t\t\t\t   <Type valueType=\"System.TimeSpan\" />\r\n\t\t\t\t\t\t   </Property>\r\n\t\t\t\t\t\t   <Property standartKind=\"IsWriteable\" displayName=\"Запись разреш.\" defaultValue=\"false\" isReadOnly=\"true\" isRuntime=\"false\">\r\n\t\t\t\t\t\t   <Type valueType=\"System.Boolean\" />\r\n\t\t\t\t\t\t   </Property>\r\n\t\t\t\t\t\t   <Property standartKind=\"ValueType\" displayName=\"Тип данных\" defaultValue=\"###SYS_VALUE_TYPE###\" isReadOnly=\"true\" isRuntime=\"false\">\r\n\t\t\t\t\t\t   <Type valueType=\"System.String\" />\r\n\t\t\t\t\t\t   </Property>\t\r\n\t\t\t\t\t\t   </Element>\r\n";
                // Word kinds run from BitArray_1322 to BitArray_1364, just past the last bit kind
                // 1321. Raising the bit count above 1321 would make the two sets of names collide.
                curBitArray = string.Format("BitArray_{0}", i + (1322));
                // The display part number runs 1..43 and is independent of the kind number. For
                // example, part 1 has kind BitArray_1322.
                curBitArrayName = string.Format("Битовый массив (32 бита, часть {0})", i + 1);

                pTmpl = pTmpl.Replace("###PATH###", pPath);
                pTmpl = pTmpl.Replace("###GROUP_TYPE###", pGroupType);
                pTmpl = pTmpl.Replace("###ITEM_TYPE###", curBitArray);
                pTmpl = pTmpl.Replace("###ITEM_NAME###", curBitArrayName);
                pTmpl = pTmpl.Replace("###IS_ARCH###", isArch);

                // Each packed word is typed UInt32, which matches the "32 бита" in its display
                // name.
                pTmpl = pTmpl.Replace("###SYS_VALUE_TYPE###", "System.UInt32");

                strRet.Append(pTmpl);
            }


            // This closes the AvarPredSit group. Both loops are inside it, whether or not the bits
            // were emitted.
            strRet.Append("</Element>\r\n");

            string ret = strRet.ToString();
            return ret;
        }

        /// <summary>
        /// Builds the SysSost group with two read-only items, String (a System.String) and Number
        /// (a System.UInt32), under &lt;path&gt;.SysSost.
        /// </summary>
        public string CreateAllVariables_CurrentRecord_SysSost(string pPath, int isArchive)
        {
            string strRep;
            string strRet = null;
            int i;
            string pGroupType = null;
            string pGroupName = null;
            string isArch;
            string pTmpl = null;
            string pItemTmpl = null;
            string strTypeName = null;
            string strSysValType = null;
            string strDisplTypeName;
            isArch = null;
            pTmpl = null;
            strRep = null;
            pItemTmpl = null;
            strDisplTypeName = null;
            strTypeName = null;
            strSysValType = null;

            i = 0;
            strRet = "";

            pGroupType = "SysSost";
            pGroupName = "Сост. системы";
            // The flag text is chosen once. Both items share it.
            if (isArchive != 0)
            {
                isArch = "true";
            }
            else
            {
                isArch = "false";
            }

            pTmpl = "<Element category=\"Group\" kind=\"Group___###PATH###.###GROUP_TYPE###\" displayName=\"###GROUP_NAME###\">\r\n";
            pTmpl = pTmpl.Replace("###PATH###", pPath);
            pTmpl = pTmpl.Replace("###GROUP_TYPE###", pGroupType);
            pTmpl = pTmpl.Replace("###GROUP_NAME###", pGroupName);

            strRet = strRet + pTmpl;

            // The fixed pair is index 0, which becomes the String item, and index 1, which becomes
            // the UInt32 Number item.
            for (i = 0; i < 2; i++)
            {
                // The template is reloaded on every pass, so the placeholders of the second item
                // are not already consumed.
                pItemTmpl = "\t\t\t\t\t\t   <Element category=\"DriverItem\" kind=\"DriverItem___###PATH###.###GROUP_TYPE###.###ITEM_TYPE###\" displayName=\"###ITEM_NAME###\" isArchive=\"###IS_ARCH###\">\r\n\t\t\t\t\t\t   <Property name=\"Interval\" displayName=\"Период подписки\" defaultValue=\"00:00:00\">\r\n\t\t\t\t\t\t   <Type valueType=\"System.TimeSpan\" />\r\n\t\t\t\t\t\t   </Property>\r\n\t\t\t\t\t\t   <Property standartKind=\"IsWriteable\" displayName=\"Запись разреш.\" defaultValue=\"false\" isReadOnly=\"true\" isRuntime=\"false\">\r\n\t\t\t\t\t\t   <Type valueType=\"System.Boolean\" />\r\n\t\t\t\t\t\t   </Property>\r\n\t\t\t\t\t\t   <Property standartKind=\"ValueType\" displayName=\"Тип данных\" defaultValue=\"###SYS_VALUE_TYPE###\" isReadOnly=\"true\" isRuntime=\"false\">\r\n\t\t\t\t\t\t   <Type valueType=\"System.String\" />\r\n\t\t\t\t\t\t   </Property>\t\r\n\t\t\t\t\t\t   </Element>\r\n";

                // The three names are cleared on every pass. The if/else below then sets all of
                // them for both indexes.
                strTypeName = "";
                strDisplTypeName = "";
                strSysValType = "";

                // Any index other than 0 takes the Number branch. With a loop bound of 2, that is
                // index 1 only.
                if (i == 0)
                {
                    strTypeName = "String";
                    strDisplTypeName = "Строка";
                    strSysValType = "System.String";
                }
                else
                {
                    strTypeName = "Number";
                    strDisplTypeName = "Число";
                    strSysValType = "System.UInt32";
                }
                pItemTmpl = pItemTmpl.Replace("###PATH###", pPath);
                pItemTmpl = pItemTmpl.Replace("###GROUP_TYPE###", pGroupType);
                // The kind segment is the English type name, and the display name is its Russian
                // label.
                pItemTmpl = pItemTmpl.Replace("###ITEM_TYPE###", strTypeName);
                pItemTmpl = pItemTmpl.Replace("###ITEM_NAME###", strDisplTypeName);
                pItemTmpl = pItemTmpl.Replace("###IS_ARCH###", isArch);

                pItemTmpl = pItemTmpl.Replace("###SYS_VALUE_TYPE###", strSysValType);

                strRet = strRet + pItemTmpl;
            }

            // This closes the SysSost group after both items.
            strRet = strRet + "</Element>\r\n";

            string ret = strRet;
            return ret;
        }

        /// <summary>
        /// Maps the inputs section to the shared in/out builder, with group type SostInputs.
        /// EnableBits is passed through unchanged.
        /// </summary>
        public string CreateAllVariables_CurrentRecord_DiscreteInputs(string pPath, int isArchive, int EnableBits)
        {
            string pItemTmpl = CreateAllVariables_CurrentRecord_DiscreteInOuts(pPath, isArchive, "SostInputs", "Состояние входов", EnableBits);
            return pItemTmpl;
        }

        /// <summary>
        /// Maps the outputs section to the same builder, with group type SostOutputs. The result
        /// differs from the inputs only in kind segment and display name.
        /// </summary>
        public string CreateAllVariables_CurrentRecord_DiscreteOutputs(string pPath, int isArchive, int EnableBits)
        {
            string pItemTmpl = CreateAllVariables_CurrentRecord_DiscreteInOuts(pPath, isArchive, "SostOutputs", "Состояние выходов", EnableBits);
            return pItemTmpl;
        }

        /// <summary>
        /// Builds one outer group holding ten module groups. Each module has optional 36 Boolean
        /// bits followed by two UInt32 packed words, for example
        /// DriverItem___&lt;path&gt;.SostInputs.3.BitArray_37. With bits enabled, that is 380 items
        /// per call.
        /// </summary>
        public string CreateAllVariables_CurrentRecord_DiscreteInOuts(string pPath, int isArchive, string pGroupType, string pGroupName, int EnableBits)
        {
            string strRep;
            string strRet = null;
            int i;
            int j;
            string isArch;
            string pTmpl = null;
            string pItemTmpl = null;
            string i_str;
            string j_str;
            string pCurBitArray = null;
            string pCurBitArrayName = null;
            string strModuleName;
            strModuleName = null;
            isArch = null;
            pItemTmpl = null;
            pTmpl = null;
            i_str = null;
            strRep = null;
            pCurBitArray = null;
            j_str = null;
            pCurBitArrayName = null;

            strRet = null;
            i = 0;
            j = 0;
            strRet = "";

            // The flag text is computed once and used for every item of all ten modules.
            if (isArchive != 0)
            {
                isArch = "true";
            }
            else
            {
                isArch = "false";
            }

            // This outer group takes its kind segment and display name from the caller, so inputs
            // and outputs use the same code.
            pTmpl = "<Element category=\"Group\" kind=\"Group___###PATH###.###GROUP_TYPE###\" displayName=\"###GROUP_NAME###\">\r\n";
            pTmpl = pTmpl.Replace("###PATH###", pPath);
            pTmpl = pTmpl.Replace("###GROUP_TYPE###", pGroupType);
            pTmpl = pTmpl.Replace("###GROUP_NAME###", pGroupName);

            strRet = strRet + pTmpl;


            // There are ten modules. Each opens its own nested group, which is closed after its
            // words, and the outer group is closed once after the loop. Moving either closing tag
            // would misnest the tree.
            for (i = 0; i < 10; i++)
            {
                // The module group kind adds the module number as a segment, for example
                // Group___<path>.SostOutputs.7.
                pTmpl = "<Element category=\"Group\" kind=\"Group___###PATH###.###GROUP_TYPE###.###MODULE###\" displayName=\"###MODULE_NAME###\">\r\n";
                // The same one-based number is used in the module kind and in every item kind
                // inside that module.
                i_str = string.Format("{0}", i + 1);
                strModuleName = string.Format("Модуль № {0}", i + 1);

                pTmpl = pTmpl.Replace("###PATH###", pPath);
                pTmpl = pTmpl.Replace("###GROUP_TYPE###", pGroupType);
                pTmpl = pTmpl.Replace("###MODULE###", i_str);
                pTmpl = pTmpl.Replace("###MODULE_NAME###", strModuleName);
                strRet = strRet + pTmpl;

                // Any non-zero EnableBits turns the bits on, including negative values. This
                // differs from the strictly positive test in the alarm group.
                if (EnableBits != 0)
                {
                    // There are 36 Boolean items per module, with kinds 1..36.
                    for (j = 0; j < 36; j++)
                    {
                        pItemTmpl = "\t\t\t\t\t\t\t\t\t   <Element category=\"DriverItem\" kind=\"DriverItem___###PATH###.###GROUP_TYPE###.###MODULE###.###ITEM_TYPE###\" displayName=\"###ITEM_NAME###\" isArchive=\"###IS_ARCH###\">\r\n\t\t\t\t\t\t\t\t\t   <Property name=\"Interval\" displayName=\"Период подписки\" defaultValue=\"00:00:00\">\r\n\t\t\t\t\t\t\t\t\t   <Type valueType=\"System.TimeSpan\" />\r\n\t\t\t\t\t\t\t\t\t   </Property>\r\n\t\t\t\t\t\t\t\t\t   <Property standartKind=\"IsWriteable\" displayName=\"Запись разреш.\" defaultValue=\"false\" isReadOnly=\"true\" isRuntime=\"false\">\r\n\t\t\t\t\t\t\t\t\t   <Type valueType=\"System.Boolean\" />\r\n\t\t\t\t\t\t\t\t\t   </Property>\r\n\t\t\t\t\t\t\t\t\t   <Property standartKind=\"ValueType\" displayName=\"Тип данных\" defaultValue=\"###SYS_VALUE_TYPE###\" isReadOnly=\"true\" isRuntime=\"false\">\r\n\t\t\t\t\t\t\t\t\t   <Type valueType=\"System.String\" />\r\n\t\t\t\t\t\t\t\t\t   </Property>\t\r\n\t\t\t\t\t\t\t\t\t   </Element>\r\n";
                        // Bit numbers restart at 1 in each module, so a kind is unique only
                        // together with its module segment.
                        j_str = string.Format("{0}", j + 1);

                        pItemTmpl = pItemTmpl.Replace("###PATH###", pPath);
                        pItemTmpl = pItemTmpl.Replace("###GROUP_TYPE###", pGroupType);
                        pItemTmpl = pItemTmpl.Replace("###MODULE###", i_str);
                        pItemTmpl = pItemTmpl.Replace("###ITEM_TYPE###", j_str);
                        pItemTmpl = pItemTmpl.Replace("###ITEM_NAME###", j_str);
                        pItemTmpl = pItemTmpl.Replace("###IS_ARCH###", isArch);

                        pItemTmpl = pItemTmpl.Replace("###SYS_VALUE_TYPE###", "System.Boolean");

                        strRet = strRet + pItemTmpl;
                    }
                }

                // The two packed words are emitted whether or not the bits are enabled.
                for (j = 0; j < 2; j++)
                {
                    pItemTmpl = "\t\t\t\t\t\t\t\t   <Element category=\"DriverItem\" kind=\"DriverItem___###PATH###.###GROUP_TYPE###.###MODULE###.###ITEM_TYPE###\" displayName=\"###ITEM_NAME###\" isArchive=\"###IS_ARCH###\">\r\n\t\t\t\t\t\t\t\t   <Property name=\"Interval\" displayName=\"Период подписки\" defaultValue=\"00:00:00\">\r\n\t\t\t\t\t\t\t\t   <Type valueType=\"System.TimeSpan\" />\r\n\t\t\t\t\t\t\t\t   </Property>\r\n\t\t\t\t\t\t\t\t   <Property standartKind=\"IsWriteable\" displayName=\"Запись разреш.\" defaultValue=\"false\" isReadOnly=\"true\" isRuntime=\"false\">\r\n\t\t\t\t\t\t\t\t   <Type valueType=\"System.Boolean\" />\r\n\t\t\t\t\t\t\t\t   </Property>\r\n\t\t\t\t\t\t\t\t   <Property standartKind=\"ValueType\" displayName=\"Тип данных\" defaultValue=\"###SYS_VALUE_TYPE###\" isReadOnly=\"true\" isRuntime=\"false\">\r\n\t\t\t\t\t\t\t\t   <Type valueType=\"System.String\" />\r\n\t\t\t\t\t\t\t\t   </Property>\t\r\n\t\t\t\t\t\t\t\t   </Element>\r\n";
                    // The packed words of a module are named BitArray_37 and BitArray_38, which
                    // continue right after the 36 bit kinds. Their display parts are still
                    // numbered 1 and 2.
                    pCurBitArray = string.Format("BitArray_{0}", j + 37);
                    pCurBitArrayName = string.Format("Битовый массив (32 бита, часть {0})", j + 1);

                    pItemTmpl = pItemTmpl.Replace("###PATH###", pPath);
                    pItemTmpl = pItemTmpl.Replace("###GROUP_TYPE###", pGroupType);
                    pItemTmpl = pItemTmpl.Replace("###MODULE###", i_str);
                    pItemTmpl = pItemTmpl.Replace("###ITEM_TYPE###", pCurBitArray);
                    pItemTmpl = pItemTmpl.Replace("###ITEM_NAME###", pCurBitArrayName);
                    pItemTmpl = pItemTmpl.Replace("###IS_ARCH###", isArch);

                    pItemTmpl = pItemTmpl.Replace("###SYS_VALUE_TYPE###", "System.UInt32");

                    strRet = strRet + pItemTmpl;
                }

                // This closes the module group. It has to come after both inner loops and before
                // the next module opens.
                strRet = strRet + "</Element>\r\n";
            }
            // This closes the outer SostInputs or SostOutputs group after all ten modules.
            strRet = strRet + "</Element>\r\n";

            string ret = strRet;
            return ret;
        }

        /// <summary>
        /// Builds the Common group of three read-only String items named from three parallel
        /// arrays: CauseOfAvar, BlockedZno and CurrentOper.
        /// </summary>
        public string CreateAllVariables_CurrentRecord_Common(string pPath, int isArchive)
        {
            string strRet;
            string pTmpl = null;
            int i;
            string pGroupType;
            string[] pArrTypeName;
            string[] pArrDisplTypeName = null;
            string isArch;
            string[] strArrSysType = null;
            string itemTmpl = null;
            pGroupType = null;
            pArrTypeName = null;
            isArch = null;
            pArrDisplTypeName = null;
            strArrSysType = null;
            itemTmpl = null;

            strRet = "";

            pGroupType = "Common";
            if (isArchive != 0)
            {
                isArch = "true";
            }
            else
            {
                isArch = "false";
            }

            // This template has no ###GROUP_NAME### placeholder. The display name "Общие" is fixed
            // in the literal.
            pTmpl = "<Element category=\"Group\" kind=\"Group___###PATH###.###GROUP_TYPE###\" displayName=\"Общие\">\r\n";
            pTmpl = pTmpl.Replace("###PATH###", pPath);
            pTmpl = pTmpl.Replace("###GROUP_TYPE###", pGroupType);

            strRet = strRet + pTmpl;

            // These three arrays are parallel and must stay the same length as the loop bound of
            // 3.
            pArrTypeName = new string[3];
            pArrTypeName[0] = "CauseOfAvar";
            pArrTypeName[1] = "BlockedZno";
            pArrTypeName[2] = "CurrentOper";

            pArrDisplTypeName = new string[3];
            pArrDisplTypeName[0] = "Причина аварии";
            pArrDisplTypeName[1] = "Заблокированная защита";
            pArrDisplTypeName[2] = "Оператор";

            strArrSysType = new string[3];
            strArrSysType[0] = "System.String";
            strArrSysType[1] = "System.String";
            strArrSysType[2] = "System.String";

            // Index i selects the same position in all three arrays, so each item's kind, label
            // and type stay paired.
            for (i = 0; i < 3; i++)
            {
                itemTmpl = "\t\t\t\t\t\t   <Element category=\"DriverItem\" kind=\"DriverItem___###PATH###.###GROUP_TYPE###.###ITEM_TYPE###\" displayName=\"###ITEM_NAME###\" isArchive=\"###IS_ARCH###\">\r\n\t\t\t\t\t\t   <Property name=\"Interval\" displayName=\"Период подписки\" defaultValue=\"00:00:00\">\r\n\t\t\t\t\t\t   <Type valueType=\"System.TimeSpan\" />\r\n\t\t\t\t\t\t   </Property>\r\n\t\t\t\t\t\t   <Property standartKind=\"IsWriteable\" displayName=\"Запись разреш.\" defaultValue=\"false\" isReadOnly=\"true\" isRuntime=\"false\">\r\n\t\t\t\t\t\t   <Type valueType=\"System.Boolean\" />\r\n\t\t\t\t\t\t   </Property>\r\n\t\t\t\t\t\t   <Property standartKind=\"ValueType\" displayName=\"Тип данных\" defaultValue=\"###SYS_VALUE_TYPE###\" isReadOnly=\"true\" isRuntime=\"false\">\r\n\t\t\t\t\t\t   <Type valueType=\"System.String\" />\r\n\t\t\t\t\t\t   </Property>\t\r\n\t\t\t\t\t\t   </Element>\r\n";

                itemTmpl = itemTmpl.Replace("###PATH###", pPath);
                itemTmpl = itemTmpl.Replace("###GROUP_TYPE###", pGroupType);
                // The kind segment comes from the English name array, while the display name comes
                // from the Russian array at the same index.
                itemTmpl = itemTmpl.Replace("###ITEM_TYPE###", pArrTypeName[i]);
                itemTmpl = itemTmpl.Replace("###ITEM_NAME###", pArrDisplTypeName[i]);
                itemTmpl = itemTmpl.Replace("###IS_ARCH###", isArch);

                itemTmpl = itemTmpl.Replace("###SYS_VALUE_TYPE###", strArrSysType[i]);

                strRet = strRet + itemTmpl;
            }

            // This closes the Common group after the three items.
            strRet = strRet + "</Element>\r\n";

            string ret = strRet;
            return ret;
        }

        /// <summary>
        /// Builds the SostReg group of four read-only UInt32 items, numbered 1..4 in both kind and
        /// display name.
        /// </summary>
        public string CreateAllVariables_CurrentRecord_SostReg(string pPath, int isArchive)
        {

            string strRep;
            string strRet = null;
            int i;
            string pGroupType = null;
            string pGroupName = null;
            string isArch;
            string pTmpl = null;
            string pItemTmpl = null;
            string strTypeName;
            isArch = null;
            pTmpl = null;
            strRep = null;
            pItemTmpl = null;
            strTypeName = null;

            i = 0;
            strRet = "";

            pGroupType = "SostReg";
            pGroupName = "Состояние рег-ов";
            // The flag text is computed once for all four items.
            if (isArchive != 0)
            {
                isArch = "true";
            }
            else
            {
                isArch = "false";
            }

            pTmpl = "<Element category=\"Group\" kind=\"Group___###PATH###.###GROUP_TYPE###\" displayName=\"###GROUP_NAME###\">\r\n";
            pTmpl = pTmpl.Replace("###PATH###", pPath);
            pTmpl = pTmpl.Replace("###GROUP_TYPE###", pGroupType);
            pTmpl = pTmpl.Replace("###GROUP_NAME###", pGroupName);
            strRet = strRet + pTmpl;

            // There are four UInt32 regulator states, with kinds 1..4.
            for (i = 0; i < 4; i++)
            {
                pItemTmpl = "\t\t\t\t\t\t   <Element category=\"DriverItem\" kind=\"DriverItem___###PATH###.###GROUP_TYPE###.###ITEM_TYPE###\" displayName=\"###ITEM_NAME###\" isArchive=\"###IS_ARCH###\">\r\n\t\t\t\t\t\t   <Property name=\"Interval\" displayName=\"Период подписки\" defaultValue=\"00:00:00\">\r\n\t\t\t\t\t\t   <Type valueType=\"System.TimeSpan\" />\r\n\t\t\t\t\t\t   </Property>\r\n\t\t\t\t\t\t   <Property standartKind=\"IsWriteable\" displayName=\"Запись разреш.\" defaultValue=\"false\" isReadOnly=\"true\" isRuntime=\"false\">\r\n\t\t\t\t\t\t   <Type valueType=\"System.Boolean\" />\r\n\t\t\t\t\t\t   </Property>\r\n\t\t\t\t\t\t   <Property standartKind=\"ValueType\" displayName=\"Тип данных\" defaultValue=\"###SYS_VALUE_TYPE###\" isReadOnly=\"true\" isRuntime=\"false\">\r\n\t\t\t\t\t\t   <Type valueType=\"System.String\" />\r\n\t\t\t\t\t\t   </Property>\t\r\n\t\t\t\t\t\t   </Element>\r\n";
                // The index is made one-based, so i = 0 gives kind segment "1".
                strTypeName = string.Format("{0}", i + 1);

                pItemTmpl = pItemTmpl.Replace("###PATH###", pPath);
                pItemTmpl = pItemTmpl.Replace("###GROUP_TYPE###", pGroupType);
                pItemTmpl = pItemTmpl.Replace("###ITEM_TYPE###", strTypeName);
                pItemTmpl = pItemTmpl.Replace("###ITEM_NAME###", strTypeName);
                pItemTmpl = pItemTmpl.Replace("###IS_ARCH###", isArch);

                // All four regulator items are typed UInt32.
                pItemTmpl = pItemTmpl.Replace("###SYS_VALUE_TYPE###", "System.UInt32");

                strRet = strRet + pItemTmpl;
            }

            // This closes the SostReg group.
            strRet = strRet + "</Element>\r\n";

            string ret = strRet;
            return ret;
        }

        /// <summary>
        /// Builds five sibling groups, Fun, Noria, Transport, Valve and Clapper, with no enclosing
        /// group. They sit directly under the record path. Together they hold 8 + 3 + 9 + 22 + 11 =
        /// 53 read-only UInt32 items.
        /// </summary>
        public string CreateAllVariables_CurrentRecord_SostMech(string pPath, int isArchive)
        {
            string strRet = null;
            string strRep;
            int EnableBits;
            int i;
            int j;
            string pGroupType = null;
            string pGroupName = null;
            string isArch = null;
            string pTmpl;
            string pItemTmpl = null;
            string strTypeName = null;
            pGroupType = null;
            pGroupName = null;
            pTmpl = null;
            strRep = null;
            pItemTmpl = null;
            strTypeName = null;

            // Here EnableBits is an item count set per group by the switch, not an on/off flag as
            // elsewhere in this class.
            EnableBits = 0;
            strRet = "";

            // There are five mechanism groups, each holding that many UInt32 items with kinds
            // 1..N. For example, the valve group gets 22 items. The default case cannot be reached
            // with this loop bound.
            for (i = 0; i < 5; i++)
            {
                // The count and names are reset at the start of every pass. Each case of the
                // switch then sets all three.
                EnableBits = 0;
                pGroupType = "";
                pGroupName = "";
                switch (i)
                {
                    case 0:
                        EnableBits = 8;
                        pGroupType = "Fun";
                        pGroupName = "Вентиляторы";
                        break;
                    case 1:
                        EnableBits = 3;
                        pGroupType = "Noria";
                        pGroupName = "Нории";
                        break;
                    case 2:
                        EnableBits = 9;
                        pGroupType = "Transport";
                        pGroupName = "Транспортеры";
                        break;
                    case 3:
                        EnableBits = 22;
                        pGroupType = "Valve";
                        pGroupName = "Задвижки";
                        break;
                    case 4:
                        EnableBits = 11;
                        pGroupType = "Clapper";
                        pGroupName = "Клапана, Механизмы";
                        break;
                    default:
                        EnableBits = 0;
                        pGroupType = "Error";
                        pGroupName = "Ошибка";
                        break;
                }

                // The flag text is recomputed on every pass, but it depends only on isArchive, so
                // all five groups get the same value.
                if (isArchive != 0)
                {
                    isArch = "true";
                }
                else
                {
                    isArch = "false";
                }

                // Each mechanism group is opened here and closed after its own item loop, so the
                // five groups end up siblings.
                pTmpl = "<Element category=\"Group\" kind=\"Group___###PATH###.###GROUP_TYPE###\" displayName=\"###GROUP_NAME###\">\r\n";
                pTmpl = pTmpl.Replace("###PATH###", pPath);
                pTmpl = pTmpl.Replace("###GROUP_TYPE###", pGroupType);
                pTmpl = pTmpl.Replace("###GROUP_NAME###", pGroupName);
                strRet = strRet + pTmpl;

                // The item count comes from the switch. For example, the Noria pass emits kinds
                // <path>.Noria.1 to <path>.Noria.3.
                for (j = 0; j < EnableBits; j++)
                {
                    pItemTmpl = "\t\t\t\t\t\t\t\t   <Element category=\"DriverItem\" kind=\"DriverItem___###PATH###.###GROUP_TYPE###.###ITEM_TYPE###\" displayName=\"###ITEM_NAME###\" isArchive=\"###IS_ARCH###\">\r\n\t\t\t\t\t\t\t\t   <Property name=\"Interval\" displayName=\"Период подписки\" defaultValue=\"00:00:00\">\r\n\t\t\t\t\t\t\t\t   <Type valueType=\"System.TimeSpan\" />\r\n\t\t\t\t\t\t\t\t   </Property>\r\n\t\t\t\t\t\t\t\t   <Property standartKind=\"IsWriteable\" displayName=\"Запись разреш.\" defaultValue=\"false\" isReadOnly=\"true\" isRuntime=\"false\">\r\n\t\t\t\t\t\t\t\t   <Type valueType=\"System.Boolean\" />\r\n\t\t\t\t\t\t\t\t   </Property>\r\n\t\t\t\t\t\t\t\t   <Property standartKind=\"ValueType\" displayName=\"Тип данных\" defaultValue=\"###SYS_VALUE_TYPE###\" isReadOnly=\"true\" isRuntime=\"false\">\r\n\t\t\t\t\t\t\t\t   <Type valueType=\"System.String\" />\r\n\t\t\t\t\t\t\t\t   </Property>\t\r\n\t\t\t\t\t\t\t\t   </Element>\r\n";
                    // Numbering restarts at 1 in each mechanism group.
                    strTypeName = string.Format("{0}", j + 1);

                    pItemTmpl = pItemTmpl.Replace("###PATH###", pPath);
                    pItemTmpl = pItemTmpl.Replace("###GROUP_TYPE###", pGroupType);
                    pItemTmpl = pItemTmpl.Replace("###ITEM_TYPE###", strTypeName);
                    pItemTmpl = pItemTmpl.Replace("###ITEM_NAME###", strTypeName);
                    pItemTmpl = pItemTmpl.Replace("###IS_ARCH###", isArch);

                    pItemTmpl = pItemTmpl.Replace("###SYS_VALUE_TYPE###", "System.UInt32");

                    strRet = strRet + pItemTmpl;
                }

                // This closes the current mechanism group before the next pass opens another.
                strRet = strRet + "</Element>\r\n";
            }

            string ret = strRet;
            return ret;
        }

        /// <summary>
        /// Replaces the ChangeBD inner marker with a single String item of kind
        /// DriverItem___AllVariables.Record.ArchiveChangeBD.Text. It adds no group of its own, so
        /// it relies on the wrapper that CreateAllVariables built.
        /// </summary>
        public string CreateAllVariables_ArchiveChangeBDRecord(string pSrc)
        {
            string pTmpl;
            string strRet = null;
            string strRep = null;
            pTmpl = null;
            string ret;
            // The archive flag is fixed at 1, so this item is always marked as archived.
            int isArchive = 1;
            strRet = "";
            // The path is fixed here. It is not derived from the wrapper group.
            strRep = "AllVariables.Record.ArchiveChangeBD";

            pTmpl = "\t\t\t\t\t   <Element category=\"DriverItem\" kind=\"DriverItem___###PATH###.Text\" displayName=\"Запись\" isArchive=\"###IS_ARCH###\">\r\n\t\t\t\t\t   <Property name=\"Interval\" displayName=\"Период подписки\" defaultValue=\"00:00:00\">\r\n\t\t\t\t\t   <Type valueType=\"System.TimeSpan\" />\r\n\t\t\t\t\t   </Property>\r\n\t\t\t\t\t   <Property standartKind=\"IsWriteable\" displayName=\"Запись разреш.\" defaultValue=\"false\" isReadOnly=\"true\" isRuntime=\"false\">\r\n\t\t\t\t\t   <Type valueType=\"System.Boolean\" />\r\n\t\t\t\t\t   </Property>\r\n\t\t\t\t\t   <Property standartKind=\"ValueType\" displayName=\"Тип данных\" defaultValue=\"###SYS_VALUE_TYPE###\" isReadOnly=\"true\" isRuntime=\"false\">\r\n\t\t\t\t\t   <Type valueType=\"System.String\" />\r\n\t\t\t\t\t   </Property>\t\r\n\t\t\t\t\t   </Element>\r\n";
            pTmpl = pTmpl.Replace("###PATH###", strRep);
            if (isArchive != 0)
            {
                pTmpl = pTmpl.Replace("###IS_ARCH###", "true");
            }
            else
            {
                pTmpl = pTmpl.Replace("###IS_ARCH###", "false");
            }

            // The only item in this archive is typed String.
            pTmpl = pTmpl.Replace("###SYS_VALUE_TYPE###", "System.String");

            strRet = strRet + pTmpl;

            // This literal has to match the inner marker that CreateAllVariables writes into the
            // ChangeBD wrapper.
            pSrc = pSrc.Replace("<!--***AllVariables_ArchiveChangeBD***-->", strRet);

            ret = pSrc;
            return ret;
        }

        /// <summary>
        /// Replaces the admin-event inner marker with a single archived String item of kind
        /// DriverItem___AllVariables.Record.ArchiveAdminEvent.Text. Like the ChangeBD method, it
        /// emits no group tag of its own.
        /// </summary>
        public string CreateAllVariables_ArchiveAdminEventRecord(string pSrc)
        {
            string pTmpl;
            string strRet = null;
            string strRep = null;
            pTmpl = null;
            string ret;
            // The archive flag is fixed at 1 here as well.
            int isArchive = 1;
            strRet = "";
            // The path is hard-coded and has to stay in step with the wrapper kind
            // ArchiveAdminEvent.
            strRep = "AllVariables.Record.ArchiveAdminEvent";

            pTmpl = "\t\t\t\t\t   <Element category=\"DriverItem\" kind=\"DriverItem___###PATH###.Text\" displayName=\"Запись\" isArchive=\"###IS_ARCH###\">\r\n\t\t\t\t\t   <Property name=\"Interval\" displayName=\"Период подписки\" defaultValue=\"00:00:00\">\r\n\t\t\t\t\t   <Type valueType=\"System.TimeSpan\" />\r\n\t\t\t\t\t   </Property>\r\n\t\t\t\t\t   <Property standartKind=\"IsWriteable\" displayName=\"Запись разреш.\" defaultValue=\"false\" isReadOnly=\"true\" isRuntime=\"false\">\r\n\t\t\t\t\t   <Type valueType=\"System.Boolean\" />\r\n\t\t\t\t\t   </Property>\r\n\t\t\t\t\t   <Property standartKind=\"ValueType\" displayName=\"Тип данных\" defaultValue=\"###SYS_VALUE_TYPE###\" isReadOnly=\"true\" isRuntime=\"false\">\r\n\t\t\t\t\t   <Type valueType=\"System.String\" />\r\n\t\t\t\t\t   </Property>\t\r\n\t\t\t\t\t   </Element>\r\n";
            pTmpl = pTmpl.Replace("###PATH###", strRep);
            if (isArchive != 0)
            {
                pTmpl = pTmpl.Replace("###IS_ARCH###", "true");
            }
            else
            {
                pTmpl = pTmpl.Replace("###IS_ARCH###", "false");
            }

            pTmpl = pTmpl.Replace("###SYS_VALUE_TYPE###", "System.String");

            strRet = strRet + pTmpl;

            // This literal has to match the inner marker that CreateAllVariables writes into the
            // admin-event wrapper.
            pSrc = pSrc.Replace("<!--***AllVariables_ArchiveAdminEvent***-->", strRet);

            ret = pSrc;
            return ret;
        }

        /// <summary>
        /// Builds ten file groups, "Файл 1" to "Файл 10", each wrapping a full archived record, and
        /// puts them all in place of pReplaceStr. Per file, that is 1 + 32 + 1364 + 2 + 760 + 3 + 4
        /// + 53 = 2219 items with bits enabled, or 898 without.
        /// </summary>
        public string CreateAllVariables_ArchiveNs(string pSrc, string pReplaceStr, int EnableNsBits)
        {
            string strRet = null;
            int i;
            string strRep = null;
            string strRepName;
            string pTmpl;
            strRep = null;
            strRepName = null;
            pTmpl = null;

            i = 0;
            strRet = "";

            // Each file N gets path AllVariables.Record.ArchiveNs.N, and its record kinds sit
            // under that path.
            for (i = 0; i < 10; i++)
            {
                // The group template is reloaded on every pass, because its placeholders are
                // consumed by the replacements.
                strRep = "<Element category=\"Group\" kind=\"Group___###PATH###\" displayName=\"###NAME###\">\r\n";
                // For example, i = 2 gives the group path AllVariables.Record.ArchiveNs.3.
                strRepName = string.Format("AllVariables.Record.ArchiveNs.{0}", i + 1);
                pTmpl = string.Format("Файл {0}", i + 1);

                strRep = strRep.Replace("###PATH###", strRepName);
                strRep = strRep.Replace("###NAME###", pTmpl);
                strRet = strRet + strRep;

                // This record type gives the same path as the group above, so the items of file 3
                // get kinds under AllVariables.Record.ArchiveNs.3.
                pTmpl = string.Format("ArchiveNs.{0}", i + 1);

                // The marker alone is the source string, so the call returns only the generated
                // record. That record is then wrapped in the file group.
                strRep = "###ARCH###";
                // isArchive is fixed at 1, so every item in every file is marked as archived.
                // EnableNsBits is passed through unchanged to all ten records.
                strRep = CreateAllVariables_CurrentRecord(strRep, pTmpl, 1, "###ARCH###", EnableNsBits);
                strRet = strRet + strRep;
                // This closes the file group after its record, so each record sits inside its own
                // file.
                strRet = strRet + "</Element>\r\n";
            }

            // All ten files replace the caller's marker in one step. pSrc is left unchanged if the
            // marker is absent.
            pSrc = pSrc.Replace(pReplaceStr, strRet);

            string ret = pSrc;
            return ret;
        }

        /// <summary>
        /// The manual control group holds five writable command inputs and a read-only Result item.
        /// None of them is archived.
        /// </summary>
        public string CreateAllVariables_ManualManage()
        {
            string pTmpl;
            string strRet = null;
            int i;
            string pPath;
            string strRep = null;
            string i_str = null;
            string pVar = null;
            string pName = null;
            string pElementType = null;
            string pTypeColumn = null;
            string is_writeble = null;
            // This flag stays 0, so the archive branch below always writes "false".
            int isArchive = 0;
            string strRetRet;
            strRep = null;
            i_str = null;
            pPath = null;
            pTmpl = null;
            pVar = null;
            pName = null;
            pElementType = null;
            pTypeColumn = null;
            is_writeble = null;

            i = 0;
            strRet = "";

            // The path is plain AllVariables, not under Record, so these kinds look like
            // AllVariables.ManualManage.Cmd.
            pPath = "AllVariables";
            pTmpl = "<Element category=\"Group\" kind=\"Group___###PATH###.ManualManage\" displayName=\"Ручное управление\">\r\n";
            pTmpl = pTmpl.Replace("###PATH###", pPath);
            strRet = strRet + pTmpl;


            // The loop bound must match the number of switch cases. An extra iteration would emit
            // an item with empty names and types.
            for (i = 0; i < 6; i++)
            {
                // The item fields are cleared on every pass. Any index without a case would keep
                // these empty strings.
                pVar = "";
                pName = "";
                pElementType = "";
                is_writeble = "";

                switch (i)
                {
                    case 0:
                        pVar = "MechType";
                        pName = "Тип механизма";
                        pElementType = "System.UInt32";
                        // The write flag is text placed straight into the IsWriteable defaultValue
                        // attribute.
                        is_writeble = "true";
                        break;
                    case 1:
                        pVar = "MechNo";
                        pName = "№ механизма";
                        pElementType = "System.UInt32";
                        is_writeble = "true";
                        break;
                    case 2:
                        pVar = "Cmd";
                        pName = "Тип команды";
                        pElementType = "System.UInt32";
                        is_writeble = "true";
                        break;
                    case 3:
                        pVar = "Tout";
                        pName = "Время вкл.(сек.)";
                        pElementType = "System.Single";
                        is_writeble = "true";
                        break;
                    case 4:
                        pVar = "Exe";
                        pName = "Выполнить";
                        pElementType = "System.UInt32";
                        is_writeble = "true";
                        break;
                    case 5:
                        // Result is the only read-only item in this group, and the only one typed
                        // String.
                        pVar = "Result";
                        pName = "Результат";
                        pElementType = "System.String";
                        is_writeble = "false";
                        break;
                    default:
                        break;
                }

                // Unlike the record templates, this one has a ###IS_WRITEBLE### placeholder, so
                // the write flag varies per item.
                pTmpl = "\t\t\t\t\t\t   <Element category=\"DriverItem\" kind=\"DriverItem___###PATH###.ManualManage.###VAR###\" displayName=\"###DISP_NAME###\" isArchive=\"###IS_ARCH###\">\r\n\t\t\t\t\t\t   <Property name=\"Interval\" displayName=\"Период подписки\" defaultValue=\"00:00:00\">\r\n\t\t\t\t\t\t   <Type valueType=\"System.TimeSpan\" />\r\n\t\t\t\t\t\t   </Property>\r\n\t\t\t\t\t\t   <Property standartKind=\"IsWriteable\" displayName=\"Запись разреш.\" defaultValue=\"###IS_WRITEBLE###\" isReadOnly=\"true\" isRuntime=\"false\">\r\n\t\t\t\t\t\t   <Type valueType=\"System.Boolean\" />\r\n\t\t\t\t\t\t   </Property>\r\n\t\t\t\t\t\t   <Property standartKind=\"ValueType\" displayName=\"Тип данных\" defaultValue=\"###SYS_VALUE_TYPE###\" isReadOnly=\"true\" isRuntime=\"false\">\r\n\t\t\t\t\t\t   <Type valueType=\"System.String\" />\r\n\t\t\t\t\t\t   </Property>\t\r\n\t\t\t\t\t\t   </Element>\r\n";
                pTmpl = pTmpl.Replace("###PATH###", pPath);
                pTmpl = pTmpl.Replace("###VAR###", pVar);
                pTmpl = pTmpl.Replace("###DISP_NAME###", pName);
                pTmpl = pTmpl.Replace("###SYS_VALUE_TYPE###", pElementType);
                // Every placeholder except IS_ARCH is filled here. IS_ARCH is filled just below
                // from the fixed flag.
                pTmpl = pTmpl.Replace("###IS_WRITEBLE###", is_writeble);

                if (isArchive != 0)
                    pTmpl = pTmpl.Replace("###IS_ARCH###", "true");
                else
                    pTmpl = pTmpl.Replace("###IS_ARCH###", "false");

                strRet = strRet + pTmpl;
            }
            // This closes the ManualManage group after all six items.
            strRet = strRet + "</Element>\r\n";
            strRetRet = strRet;
            return strRetRet;
        }

        /// <summary>
        /// The start/stop group holds a writable password and command, plus a read-only Result
        /// item. None of them is archived.
        /// </summary>
        public string CreateAllVariables_PuskOstanovManage()
        {
            string pTmpl;
            string strRet = null;
            int i;
            string pPath;
            string strRep = null;
            string i_str = null;
            string pVar = null;
            string pName = null;
            string pElementType = null;
            string pTypeColumn = null;
            string is_writeble;
            // This flag stays 0, so every item here gets isArchive="false".
            int isArchive = 0;
            string strRetRet;
            strRep = null;
            i_str = null;
            pPath = null;
            pVar = null;
            pName = null;
            pElementType = null;
            pTypeColumn = null;
            pTmpl = null;

            i = 0;
            strRet = "";


            // These kinds sit directly under AllVariables, for example
            // AllVariables.PuskOstanovManage.Password.
            pPath = "AllVariables";
            pTmpl = "<Element category=\"Group\" kind=\"Group___###PATH###.PuskOstanovManage\" displayName=\"ПУСК/СТОП\">\r\n";
            pTmpl = pTmpl.Replace("###PATH###", pPath);
            strRet = strRet + pTmpl;


            // The bound 3 matches the cases 0..2 of the switch below.
            for (i = 0; i < 3; i++)
            {
                pVar = "";
                pName = "";
                pElementType = "";
                is_writeble = "";

                switch (i)
                {
                    case 0:
                        pVar = "Password";
                        pName = "Пароль";
                        pElementType = "System.String";
                        is_writeble = "true";
                        break;
                    case 1:
                        pVar = "Cmd";
                        pName = "Команда";
                        pElementType = "System.UInt32";
                        is_writeble = "true";
                        break;
                    case 2:
                        pVar = "Result";
                        pName = "Результат";
                        pElementType = "System.String";
                        is_writeble = "false";
                        break;
                    default:
                        break;
                }

                // The template is reloaded on every pass, because its placeholders are replaced in
                // place.
                pTmpl = "\t\t\t\t\t\t   <Element category=\"DriverItem\" kind=\"DriverItem___###PATH###.PuskOstanovManage.###VAR###\" displayName=\"###DISP_NAME###\" isArchive=\"###IS_ARCH###\">\r\n\t\t\t\t\t\t   <Property name=\"Interval\" displayName=\"Период подписки\" defaultValue=\"00:00:00\">\r\n\t\t\t\t\t\t   <Type valueType=\"System.TimeSpan\" />\r\n\t\t\t\t\t\t   </Property>\r\n\t\t\t\t\t\t   <Property standartKind=\"IsWriteable\" displayName=\"Запись разреш.\" defaultValue=\"###IS_WRITEBLE###\" isReadOnly=\"true\" isRuntime=\"false\">\r\n\t\t\t\t\t\t   <Type valueType=\"System.Boolean\" />\r\n\t\t\t\t\t\t   </Property>\r\n\t\t\t\t\t\t   <Property standartKind=\"ValueType\" displayName=\"Тип данных\" defaultValue=\"###SYS_VALUE_TYPE###\" isReadOnly=\"true\" isRuntime=\"false\">\r\n\t\t\t\t\t\t   <Type valueType=\"System.String\" />\r\n\t\t\t\t\t\t   </Property>\t\r\n\t\t\t\t\t\t   </Element>\r\n";
                pTmpl = pTmpl.Replace("###PATH###", pPath);
                pTmpl = pTmpl.Replace("###VAR###", pVar);
                pTmpl = pTmpl.Replace("###DISP_NAME###", pName);
                pTmpl = pTmpl.Replace("###SYS_VALUE_TYPE###", pElementType);
                pTmpl = pTmpl.Replace("###IS_WRITEBLE###", is_writeble);

                if (isArchive != 0)
                    pTmpl = pTmpl.Replace("###IS_ARCH###", "true");
                else
                    pTmpl = pTmpl.Replace("###IS_ARCH###", "false");

                strRet = strRet + pTmpl;
            }
            // This closes the PuskOstanovManage group after its three items.
            strRet = strRet + "</Element>\r\n";
            strRetRet = strRet;
            return strRetRet;
        }

        /// <summary>
        /// The parameter change group holds the number, value, 16-bit extra value, password and
        /// execute inputs, all writable, plus a read-only Result item.
        /// </summary>
        public string CreateAllVariables_AbstractParams()
        {
            string pTmpl;
            string strRet = null;
            int i;
            string pPath;
            string strRep = null;
            string i_str = null;
            string pVar = null;
            string pName = null;
            string pElementType = null;
            string pTypeColumn = null;
            string is_writeble;
            // This flag stays 0, so no parameter item is marked as archived.
            int isArchive = 0;
            string strRetRet;
            strRep = null;
            i_str = null;
            pPath = null;
            pVar = null;
            pName = null;
            pElementType = null;
            pTypeColumn = null;
            pTmpl = null;


            i = 0;
            strRet = "";


            // These kinds sit directly under AllVariables, for example
            // AllVariables.AbstractParams.ParNo.
            pPath = "AllVariables";
            pTmpl = "<Element category=\"Group\" kind=\"Group___###PATH###.AbstractParams\" displayName=\"Изм. параметров\">\r\n";
            pTmpl = pTmpl.Replace("###PATH###", pPath);
            strRet = strRet + pTmpl;


            // The bound 6 matches the cases 0..5 of the switch.
            for (i = 0; i < 6; i++)
            {
                pVar = "";
                pName = "";
                pElementType = "";
                is_writeble = "";

                switch (i)
                {
                    case 0:
                        pVar = "ParNo";
                        pName = "№ пар-ра";
                        pElementType = "System.UInt32";
                        is_writeble = "true";
                        break;
                    case 1:
                        pVar = "Value";
                        pName = "Значение";
                        pElementType = "System.Single";
                        is_writeble = "true";
                        break;
                    case 2:
                        pVar = "ExtValue";
                        pName = "Доп.значение";
                        // ExtValue is the only UInt16 item this class emits. All other numeric
                        // items are UInt32 or Single.
                        pElementType = "System.UInt16";
                        is_writeble = "true";
                        break;
                    case 3:
                        pVar = "Password";
                        pName = "Пароль";
                        pElementType = "System.String";
                        is_writeble = "true";
                        break;
                    case 4:
                        pVar = "Exe";
                        pName = "Выполнить";
                        pElementType = "System.UInt32";
                        is_writeble = "true";
                        break;
                    case 5:
                        pVar = "Result";
                        pName = "Результат";
                        pElementType = "System.String";
                        is_writeble = "false";
                        break;
                    default:
                        break;
                }

                // The template is reloaded on every pass, because the replacements consume its
                // placeholders.
                pTmpl = "\t\t\t\t\t\t   <Element category=\"DriverItem\" kind=\"DriverItem___###PATH###.AbstractParams.###VAR###\" displayName=\"###DISP_NAME###\" isArchive=\"###IS_ARCH###\">\r\n\t\t\t\t\t\t   <Property name=\"Interval\" displayName=\"Период подписки\" defaultValue=\"00:00:00\">\r\n\t\t\t\t\t\t   <Type valueType=\"System.TimeSpan\" />\r\n\t\t\t\t\t\t   </Property>\r\n\t\t\t\t\t\t   <Property standartKind=\"IsWriteable\" displayName=\"Запись разреш.\" defaultValue=\"###IS_WRITEBLE###\" isReadOnly=\"true\" isRuntime=\"false\">\r\n\t\t\t\t\t\t   <Type valueType=\"System.Boolean\" />\r\n\t\t\t\t\t\t   </Property>\r\n\t\t\t\t\t\t   <Property standartKind=\"ValueType\" displayName=\"Тип данных\" defaultValue=\"###SYS_VALUE_TYPE###\" isReadOnly=\"true\" isRuntime=\"false\">\r\n\t\t\t\t\t\t   <Type valueType=\"System.String\" />\r\n\t\t\t\t\t\t   </Property>\t\r\n\t\t\t\t\t\t   </Element>\r\n";
                pTmpl = pTmpl.Replace("###PATH###", pPath);
                pTmpl = pTmpl.Replace("###VAR###", pVar);
                pTmpl = pTmpl.Replace("###DISP_NAME###", pName);
                pTmpl = pTmpl.Replace("###SYS_VALUE_TYPE###", pElementType);
                pTmpl = pTmpl.Replace("###IS_WRITEBLE###", is_writeble);

                if (isArchive != 0)
                    pTmpl = pTmpl.Replace("###IS_ARCH###", "true");
                else
                    pTmpl = pTmpl.Replace("###IS_ARCH###", "false");

                strRet = strRet + pTmpl;
            }
            // This closes the AbstractParams group after its six items.
            strRet = strRet + "</Element>\r\n";
            strRetRet = strRet;
            return strRetRet;
        }

        /// <summary>
        /// The caller supplies the buffer. This method only forwards it and Num.
        /// </summary>
        public unsafe void FormStrNameNs(sbyte* ptrStr, ushort Num)
        {
            // The pointer and Num are passed on unchanged, and nothing is returned to the caller.
            Module1.FormStrNameNs_601(ptrStr, Num);
        }
    }
}
