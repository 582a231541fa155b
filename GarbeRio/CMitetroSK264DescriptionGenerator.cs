/*
 * Generates the SK264 variable description as XML text by filling comment markers in a template
 * that the base class returns. CreateAllVariables takes the base output. For each nonzero Enable
 * flag it builds a wrapper group holding an inner marker, hands the wrapper to a record or log
 * builder, and swaps the section's IF_ENABLE marker for the result. A record is assembled by
 * CreateAllVariables_CurrentRecord from twelve group builder calls. Each call returns a closed
 * Group element whose DriverItem children come from one placeholder template filled by Replace
 * calls. The NS archive repeats that record for ten files, and no fields are kept: every method
 * works on locals and returns new text.
 */
using System;
using System.Text;
using Opc_Server_Cs;

namespace GarbeRio
{
    /// <summary>
    /// Describes the variables of the SK264 controller. The base class supplies the common part of
    /// the template, and this class adds the record, archive and event-log groups in place of the
    /// markers.
    /// </summary>
    public class CMitetroSK264DescriptionGenerator : SpeconDevice.CMitetroCommonDescriptionGenerator, SpeconDevice.IFormStrNameNs
    {
        /// <summary>
        /// Fills the base template one section at a time. Each Enable argument is a flag where zero
        /// skips the section and leaves its IF_ENABLE marker untouched in the output, and any
        /// nonzero value includes the section. For the current, archive, register and NS sections
        /// the value minus one is passed on as the NS-bit switch. A value of 1 therefore adds the
        /// group without the 1680 per-situation bits, and 2 or more adds the bits too.
        /// </summary>
        public string CreateAllVariables(string pSrc, int EnableCurrent, int EnableCurrentArchive,
                                                      int EnableArchiveRegister, int EnableArchiveEvents,
                                                      int EnableArchiveAdmin, int EnableArchiveNs)
        {
            // Holds the base template first, then each version produced by a section's Replace.
            // Every enabled section therefore works on the text left by the sections before it.
            string result;
            // Each section uses a pair of strings. The name ending in an underscore holds the next
            // fragment, and the plain name collects the fragments in order into the wrapper.
            string strCreateAllVariables_CurrentRecord = null;
            string strCreateAllVariables_CurrentRecord_ = null;

            // These three pairs are declared at method scope but are only assigned and read inside
            // their own enable block, so a disabled section never touches them.
            string strCreateAllVariables_ArchiveChangeBDRecord;
            string strCreateAllVariables_ArchiveChangeBDRecord_ = null;
            string strCreateAllVariables_ArchiveAdminEventRecord;
            string strCreateAllVariables_ArchiveAdminEventRecord_ = null;
            string strCreateAllVariables_ArchiveNs;
            string strCreateAllVariables_ArchiveNs_ = null;

            // Every later step only swaps a marker in this text for finished XML, and none of the
            // inserted XML contains an IF_ENABLE marker. The enable blocks therefore do not depend
            // on each other or on their order.
            result = base.CreateAllVariables(pSrc);

            // The test is only against zero, so a negative flag also enables the section.
            // EnableCurrent = -1 then passes -2 on, which the AvarPredSit group treats like 0, so
            // no per-situation items are added.
            if (0 != EnableCurrent)
            {
                // Both strings start empty for this section. The wrapper is then built in three
                // appends: opening tag, inner marker, closing tag.
                strCreateAllVariables_CurrentRecord_ = "";
                strCreateAllVariables_CurrentRecord = "";

                // The wrapper group contains an inner marker that CreateAllVariables_CurrentRecord
                // replaces. The marker written here and the one passed in the call below must be
                // identical, or the group comes out empty.
                strCreateAllVariables_CurrentRecord_ = "<Element category=\"Group\" kind=\"Group___AllVariables.Record.CurrentRecord\" displayName=\"Текущие\">"
                                                     + "\r\n";

                // The opening Group tag goes in first. After the three appends the wrapper reads:
                // Group open line, marker line, closing line, each ending in CRLF.
                strCreateAllVariables_CurrentRecord = strCreateAllVariables_CurrentRecord + strCreateAllVariables_CurrentRecord_;

                // The inner marker differs from the outer IF_ENABLE_CURRENT_RECORD marker. The
                // later Replace on result therefore cannot hit it, and the record builder's
                // Replace cannot hit the outer one.
                strCreateAllVariables_CurrentRecord_ = "<!--***AllVariables_CurrentRecord***-->"
                                                     + "\r\n";

                strCreateAllVariables_CurrentRecord = strCreateAllVariables_CurrentRecord + strCreateAllVariables_CurrentRecord_;

                // Closes the Group opened for the current record, so the record tree lands between
                // the two tags, inside this group.
                strCreateAllVariables_CurrentRecord_ = "</Element>"
                                                     + "\r\n";

                // After this append the wrapper is complete and still holds the marker that the
                // next call replaces.
                strCreateAllVariables_CurrentRecord = strCreateAllVariables_CurrentRecord + strCreateAllVariables_CurrentRecord_;
                // With EnableCurrent = 1 this passes 0, and the AvarPredSit group then holds only
                // its 54 bit arrays. With EnableCurrent = 2 it passes 1 and all 1680 situation
                // items appear. isArchive 0 makes this the only record whose items carry
                // isArchive="false".
                strCreateAllVariables_CurrentRecord = CreateAllVariables_CurrentRecord(strCreateAllVariables_CurrentRecord, "Current", 0,
                                                                                      "<!--***AllVariables_CurrentRecord***-->", EnableCurrent - 1);
                // Replace changes every occurrence of the marker. If the base text lacks it, the
                // result stays unchanged and this section is silently left out.
                result = result.Replace("<!--***IF_ENABLE_CURRENT_RECORD***-->", strCreateAllVariables_CurrentRecord);
            }

            // As with the current record, zero skips the section and leaves
            // IF_ENABLE_ARCHIVE_CURRENT in place. A value of 1 adds the archive record with only
            // the 54 bit arrays in AvarPredSit, and 2 or more adds the 1680 situation items as
            // well.
            if (0 != EnableCurrentArchive)
            {
                // Declared inside the block, so these strings exist only while this section is
                // being built.
                string strCreateAllVariables_ArchiveCurrentRecord = null;
                string strCreateAllVariables_ArchiveCurrentRecord_ = null;

                strCreateAllVariables_ArchiveCurrentRecord_ = "";
                strCreateAllVariables_ArchiveCurrentRecord = "";

                // The wrapper kind ends in Record.ArchiveCurrent, the same path the record builder
                // derives from pRecordType "ArchiveCurrent". The wrapper and its child groups
                // therefore share one prefix.
                strCreateAllVariables_ArchiveCurrentRecord_ = "<Element category=\"Group\" kind=\"Group___AllVariables.Record.ArchiveCurrent\" displayName=\"Архив\">"
                                                            + "\r\n";

                strCreateAllVariables_ArchiveCurrentRecord = strCreateAllVariables_ArchiveCurrentRecord + strCreateAllVariables_ArchiveCurrentRecord_;

                // This marker text must match the fourth argument of the
                // CreateAllVariables_CurrentRecord call below. A mismatch leaves the marker in
                // place and drops the archive record.
                strCreateAllVariables_ArchiveCurrentRecord_ = "<!--***AllVariables_ArchiveCurrent***-->"
                                                            + "\r\n";

                strCreateAllVariables_ArchiveCurrentRecord = strCreateAllVariables_ArchiveCurrentRecord + strCreateAllVariables_ArchiveCurrentRecord_;

                strCreateAllVariables_ArchiveCurrentRecord_ = "</Element>"
                                                            + "\r\n";

                strCreateAllVariables_ArchiveCurrentRecord = strCreateAllVariables_ArchiveCurrentRecord + strCreateAllVariables_ArchiveCurrentRecord_;
                // This uses the same layout as the current record, under path
                // AllVariables.Record.ArchiveCurrent, with every item flagged as an archive item.
                strCreateAllVariables_ArchiveCurrentRecord = CreateAllVariables_CurrentRecord(strCreateAllVariables_ArchiveCurrentRecord, "ArchiveCurrent", 1,
                                                                                              "<!--***AllVariables_ArchiveCurrent***-->", EnableCurrentArchive - 1);
                // Each section looks for a marker name of its own, so this Replace does not touch
                // the current-record or register markers, whatever order the sections run in.
                result = result.Replace("<!--***IF_ENABLE_ARCHIVE_CURRENT***-->", strCreateAllVariables_ArchiveCurrentRecord);
            }

            // Zero skips the register section. As with the other record sections, the flag minus
            // one decides whether its AvarPredSit group gets the 1680 situation items.
            if (0 != EnableArchiveRegister)
            {
                // Declared without an initial value. The compiler accepts this because the string
                // is assigned before its first read inside this block.
                string strCreateAllVariables_ArchiveRegisterRecord;
                string strCreateAllVariables_ArchiveRegisterRecord_ = null;

                strCreateAllVariables_ArchiveRegisterRecord_ = "";
                strCreateAllVariables_ArchiveRegisterRecord = "";

                // The wrapper kind and the record path both end in Record.ArchiveRegister,
                // matching the "ArchiveRegister" type passed below.
                strCreateAllVariables_ArchiveRegisterRecord_ = "<Element category=\"Group\" kind=\"Group___AllVariables.Record.ArchiveRegister\" displayName=\"Регистратор\">"
                                                             + "\r\n";

                strCreateAllVariables_ArchiveRegisterRecord = strCreateAllVariables_ArchiveRegisterRecord + strCreateAllVariables_ArchiveRegisterRecord_;

                // Must equal the marker passed as the fourth argument of the record builder call
                // below, or the register record is dropped.
                strCreateAllVariables_ArchiveRegisterRecord_ = "<!--***AllVariables_ArchiveRegister***-->"
                                                             + "\r\n";

                strCreateAllVariables_ArchiveRegisterRecord = strCreateAllVariables_ArchiveRegisterRecord + strCreateAllVariables_ArchiveRegisterRecord_;

                strCreateAllVariables_ArchiveRegisterRecord_ = "</Element>"
                                                             + "\r\n";

                strCreateAllVariables_ArchiveRegisterRecord = strCreateAllVariables_ArchiveRegisterRecord + strCreateAllVariables_ArchiveRegisterRecord_;
                // The register uses the current-record layout too, under
                // AllVariables.Record.ArchiveRegister with the archive flag set.
                // EnableArchiveRegister minus one controls its situation bits on its own.
                strCreateAllVariables_ArchiveRegisterRecord = CreateAllVariables_CurrentRecord(strCreateAllVariables_ArchiveRegisterRecord, "ArchiveRegister", 1,
                                                                                               "<!--***AllVariables_ArchiveRegister***-->", EnableArchiveRegister - 1);
                // With EnableArchiveRegister = 2 this inserts a record of 2629 items. With 1 it
                // inserts 949 items.
                result = result.Replace("<!--***IF_ENABLE_ARCHIVE_REGISTER***-->", strCreateAllVariables_ArchiveRegisterRecord);
            }

            // The change-log section needs no record builder, and any nonzero flag, negative ones
            // included, gives the same output.
            if (0 != EnableArchiveEvents)
            {
                strCreateAllVariables_ArchiveChangeBDRecord_ = "";
                strCreateAllVariables_ArchiveChangeBDRecord = "";

                // The display name is shown as written. Only the kind ties the wrapper to the item
                // path used by CreateAllVariables_ArchiveChangeBDRecord.
                strCreateAllVariables_ArchiveChangeBDRecord_ = "<Element category=\"Group\" kind=\"Group___AllVariables.Record.ArchiveChangeBD\" displayName=\"Архив изменений БД\">"
                                                             + "\r\n";

                strCreateAllVariables_ArchiveChangeBDRecord = strCreateAllVariables_ArchiveChangeBDRecord + strCreateAllVariables_ArchiveChangeBDRecord_;

                // This is the marker text CreateAllVariables_ArchiveChangeBDRecord replaces. It is
                // not passed as an argument, so both spellings must be kept in step.
                strCreateAllVariables_ArchiveChangeBDRecord_ = "<!--***AllVariables_ArchiveChangeBD***-->"
                                                             + "\r\n";

                strCreateAllVariables_ArchiveChangeBDRecord = strCreateAllVariables_ArchiveChangeBDRecord + strCreateAllVariables_ArchiveChangeBDRecord_;

                strCreateAllVariables_ArchiveChangeBDRecord_ = "</Element>"
                                                             + "\r\n";

                strCreateAllVariables_ArchiveChangeBDRecord = strCreateAllVariables_ArchiveChangeBDRecord + strCreateAllVariables_ArchiveChangeBDRecord_;
                // The helper replaces its own fixed marker in this wrapper. No enable value is
                // passed on, so every nonzero EnableArchiveEvents gives the same single item.
                strCreateAllVariables_ArchiveChangeBDRecord = CreateAllVariables_ArchiveChangeBDRecord(strCreateAllVariables_ArchiveChangeBDRecord);
                // After this Replace the change-log section holds the wrapper with exactly one
                // Text item inside it.
                result = result.Replace("<!--***IF_ENABLE_ARCHIVE_CHANGE_BD***-->", strCreateAllVariables_ArchiveChangeBDRecord);
            }

            // Zero skips the section and leaves IF_ENABLE_ARCHIVE_ADMIN_EVENTS in the output. Any
            // other value, negative included, adds the single-item admin group.
            if (0 != EnableArchiveAdmin)
            {
                strCreateAllVariables_ArchiveAdminEventRecord_ = "";
                strCreateAllVariables_ArchiveAdminEventRecord = "";

                // The kind ends in Record.ArchiveAdminEvent, the same path
                // CreateAllVariables_ArchiveAdminEventRecord writes into its item kind.
                strCreateAllVariables_ArchiveAdminEventRecord_ = "<Element category=\"Group\" kind=\"Group___AllVariables.Record.ArchiveAdminEvent\" displayName=\"Архив адм. событий\">"
                                                               + "\r\n";

                strCreateAllVariables_ArchiveAdminEventRecord = strCreateAllVariables_ArchiveAdminEventRecord + strCreateAllVariables_ArchiveAdminEventRecord_;

                // Must equal the marker written out inside
                // CreateAllVariables_ArchiveAdminEventRecord, or the admin item is never inserted.
                strCreateAllVariables_ArchiveAdminEventRecord_ = "<!--***AllVariables_ArchiveAdminEvent***-->"
                                                               + "\r\n";

                strCreateAllVariables_ArchiveAdminEventRecord = strCreateAllVariables_ArchiveAdminEventRecord + strCreateAllVariables_ArchiveAdminEventRecord_;

                strCreateAllVariables_ArchiveAdminEventRecord_ = "</Element>"
                                                               + "\r\n";

                strCreateAllVariables_ArchiveAdminEventRecord = strCreateAllVariables_ArchiveAdminEventRecord + strCreateAllVariables_ArchiveAdminEventRecord_;
                // The admin log works the same way: one item, and the exact value of
                // EnableArchiveAdmin has no effect beyond turning the section on.
                strCreateAllVariables_ArchiveAdminEventRecord = CreateAllVariables_ArchiveAdminEventRecord(strCreateAllVariables_ArchiveAdminEventRecord);
                // The admin group is independent of the change-log group because each uses its own
                // outer and inner markers.
                result = result.Replace("<!--***IF_ENABLE_ARCHIVE_ADMIN_EVENTS***-->", strCreateAllVariables_ArchiveAdminEventRecord);
            }

            // Zero skips the NS archive. A value of 1 gives ten file records without situation
            // items, and 2 or more gives them with the items. A negative flag also enables the
            // section and passes on a negative value, which behaves like 0.
            if (0 != EnableArchiveNs)
            {
                strCreateAllVariables_ArchiveNs_ = "";
                strCreateAllVariables_ArchiveNs = "";

                // The outer wrapper kind ends in Record.ArchiveNs, and the ten file groups
                // inserted inside it extend that path with .1 to .10.
                strCreateAllVariables_ArchiveNs_ = "<Element category=\"Group\" kind=\"Group___AllVariables.Record.ArchiveNs\" displayName=\"Архив НС\">"
                                                 + "\r\n";

                strCreateAllVariables_ArchiveNs = strCreateAllVariables_ArchiveNs + strCreateAllVariables_ArchiveNs_;

                // Must equal the second argument passed to CreateAllVariables_ArchiveNs below,
                // which uses it as its replace marker.
                strCreateAllVariables_ArchiveNs_ = "<!--***AllVariables_ArchiveNs***-->"
                                                 + "\r\n";

                strCreateAllVariables_ArchiveNs = strCreateAllVariables_ArchiveNs + strCreateAllVariables_ArchiveNs_;

                strCreateAllVariables_ArchiveNs_ = "</Element>"
                                                 + "\r\n";

                strCreateAllVariables_ArchiveNs = strCreateAllVariables_ArchiveNs + strCreateAllVariables_ArchiveNs_;
                // The NS archive builds a full record for each of its ten files. With bits enabled
                // this section alone emits 10 × 2629 = 26290 driver items. Without bits it emits
                // 10 × 949 = 9490.
                strCreateAllVariables_ArchiveNs = CreateAllVariables_ArchiveNs(strCreateAllVariables_ArchiveNs,
                                                                               "<!--***AllVariables_ArchiveNs***-->", EnableArchiveNs - 1);
                // This is the largest insertion: up to 26290 items, against at most 2629 for each
                // of the other record sections.
                result = result.Replace("<!--***IF_ENABLE_ARCHIVE_NS***-->", strCreateAllVariables_ArchiveNs);
            }


            // With every flag at 2 or more, the inserted items total 3 × 2629 + 1 + 1 + 26290 =
            // 34179. The markers are XML comments, so any left behind for disabled sections remain
            // comments in the returned text.
            return result;
        }

        /// <summary>
        /// Builds one record tree under AllVariables.Record.&lt;pRecordType&gt; and puts it in
        /// place of every occurrence of pReplaceStr in pSrc. String.Replace throws on a null or
        /// empty pReplaceStr, and returns pSrc unchanged when the marker is absent, in which case
        /// the tree is dropped. A record holds 949 items without the situation bits and 2629 with
        /// them.
        /// </summary>
        public string CreateAllVariables_CurrentRecord(string pSrc, string pRecordType, int isArchive,
                                                       string pReplaceStr, int EnableNsBits)
        {
            // Holds pSrc after the marker has been swapped for the record tree.
            string result;
            // Collects the twelve group fragments into the record tree.
            string strCreateAllVariables_CurrentRecord;
            // Holds the record path, which is shared by every group builder call below.
            string strCreateAllVariables_CurrentRecord_ = null;

            // Each of these twelve strings receives one closed Group element. They are kept
            // separate so the concatenation below alone sets the order.
            string strCreateAllVariables_CurrentRecord_Chrono;
            string strCreateAllVariables_CurrentRecord_AnalogParams;
            string strCreateAllVariables_CurrentRecord_AvarPredSit;
            string strCreateAllVariables_CurrentRecord_SysSost;
            string strCreateAllVariables_CurrentRecord_DiscreteInputs;
            string strCreateAllVariables_CurrentRecord_DiscreteOutputs;
            string strCreateAllVariables_CurrentRecord_Common;
            string strCreateAllVariables_CurrentRecord_SostK;
            string strCreateAllVariables_CurrentRecord_SostReg;
            string strCreateAllVariables_CurrentRecord_SostMech;
            string strCreateAllVariables_CurrentRecord_NasosSost;
            string strCreateAllVariables_CurrentRecord_NasosGrSost;



            // Starts empty so the first append yields the Chrono group alone.
            strCreateAllVariables_CurrentRecord = "";
            // The record type becomes the final path segment. "ArchiveNs.3" gives
            // "AllVariables.Record.ArchiveNs.3", which is how the NS archive nests its file
            // records without a separate path parameter.
            strCreateAllVariables_CurrentRecord_ = "AllVariables.Record.###RECORD_TYPE###";
            // For pRecordType "Current" the path becomes AllVariables.Record.Current, which
            // prefixes every group and item kind in this record.
            strCreateAllVariables_CurrentRecord_ = strCreateAllVariables_CurrentRecord_.Replace("###RECORD_TYPE###", pRecordType);

            // Each builder gets the same path and isArchive, so all items of the record share one
            // archive flag.
            strCreateAllVariables_CurrentRecord_Chrono = CreateAllVariables_CurrentRecord_Chrono(strCreateAllVariables_CurrentRecord_, isArchive);
            // Always 64 analog items, independent of EnableNsBits.
            strCreateAllVariables_CurrentRecord_AnalogParams = CreateAllVariables_CurrentRecord_AnalogParams(strCreateAllVariables_CurrentRecord_, isArchive);
            // The only builder whose size depends on EnableNsBits: 1734 items when the value is
            // positive, 54 otherwise.
            strCreateAllVariables_CurrentRecord_AvarPredSit = CreateAllVariables_CurrentRecord_AvarPredSit(strCreateAllVariables_CurrentRecord_, isArchive, EnableNsBits);
            // Always exactly two items, a string and a number.
            strCreateAllVariables_CurrentRecord_SysSost = CreateAllVariables_CurrentRecord_SysSost(strCreateAllVariables_CurrentRecord_, isArchive);
            // Discrete inputs and outputs always get 2 here, so their 36 per-module bit items
            // appear whatever EnableNsBits is. Only the AvarPredSit bits follow the caller.
            strCreateAllVariables_CurrentRecord_DiscreteInputs = CreateAllVariables_CurrentRecord_DiscreteInputs(strCreateAllVariables_CurrentRecord_, isArchive, 2);
            // Produces 380 items for the outputs, the same count as for the inputs.
            strCreateAllVariables_CurrentRecord_DiscreteOutputs = CreateAllVariables_CurrentRecord_DiscreteOutputs(strCreateAllVariables_CurrentRecord_, isArchive, 2);
            // The remaining six groups have fixed sizes of 3, 6, 20, 28, 10 and 1 items, 68 in
            // all.
            strCreateAllVariables_CurrentRecord_Common     = CreateAllVariables_CurrentRecord_Common    (strCreateAllVariables_CurrentRecord_, isArchive);
            strCreateAllVariables_CurrentRecord_SostK      = CreateAllVariables_CurrentRecord_SostK     (strCreateAllVariables_CurrentRecord_, isArchive);
            strCreateAllVariables_CurrentRecord_SostReg    = CreateAllVariables_CurrentRecord_SostReg   (strCreateAllVariables_CurrentRecord_, isArchive);
            strCreateAllVariables_CurrentRecord_SostMech   = CreateAllVariables_CurrentRecord_SostMech  (strCreateAllVariables_CurrentRecord_, isArchive);
            strCreateAllVariables_CurrentRecord_NasosSost  = CreateAllVariables_CurrentRecord_NasosSost (strCreateAllVariables_CurrentRecord_, isArchive);
            strCreateAllVariables_CurrentRecord_NasosGrSost= CreateAllVariables_CurrentRecord_NasosGrSost(strCreateAllVariables_CurrentRecord_, isArchive);

            // The concatenation order is the order of the groups in the resulting tree. Each
            // helper returns a fully closed Group element, so groups can be reordered here without
            // unbalancing the XML.
            strCreateAllVariables_CurrentRecord = strCreateAllVariables_CurrentRecord + strCreateAllVariables_CurrentRecord_Chrono;
            strCreateAllVariables_CurrentRecord = strCreateAllVariables_CurrentRecord + strCreateAllVariables_CurrentRecord_AnalogParams;
            // The AvarPredSit group comes third, right after the analog parameters, and is by far
            // the largest group of the record.
            strCreateAllVariables_CurrentRecord = strCreateAllVariables_CurrentRecord + strCreateAllVariables_CurrentRecord_AvarPredSit;
            strCreateAllVariables_CurrentRecord = strCreateAllVariables_CurrentRecord + strCreateAllVariables_CurrentRecord_SysSost;
            // Inputs are placed before outputs.
            strCreateAllVariables_CurrentRecord = strCreateAllVariables_CurrentRecord + strCreateAllVariables_CurrentRecord_DiscreteInputs;
            strCreateAllVariables_CurrentRecord = strCreateAllVariables_CurrentRecord + strCreateAllVariables_CurrentRecord_DiscreteOutputs;
            strCreateAllVariables_CurrentRecord = strCreateAllVariables_CurrentRecord + strCreateAllVariables_CurrentRecord_Common;
            strCreateAllVariables_CurrentRecord = strCreateAllVariables_CurrentRecord + strCreateAllVariables_CurrentRecord_SostK;
            strCreateAllVariables_CurrentRecord = strCreateAllVariables_CurrentRecord + strCreateAllVariables_CurrentRecord_SostReg;
            strCreateAllVariables_CurrentRecord = strCreateAllVariables_CurrentRecord + strCreateAllVariables_CurrentRecord_SostMech;
            strCreateAllVariables_CurrentRecord = strCreateAllVariables_CurrentRecord + strCreateAllVariables_CurrentRecord_NasosSost;
            // The pump-group state closes the record. The tree has no wrapper of its own, so the
            // caller's wrapper or file group encloses these twelve groups.
            strCreateAllVariables_CurrentRecord = strCreateAllVariables_CurrentRecord + strCreateAllVariables_CurrentRecord_NasosGrSost;


            // Every occurrence of pReplaceStr receives a copy of the same tree. The wrappers built
            // by the callers hold the marker once, so the tree appears once.
            result = pSrc.Replace(pReplaceStr, strCreateAllVariables_CurrentRecord);

            // Returns the whole of pSrc, not only the tree, so callers assign the result back to
            // the text they passed in.
            return result;
        }


        /// <summary>
        /// Emits a Chrono group with exactly one System.DateTime item, whose kind ends in
        /// ".Chrono.1". Any nonzero isArchive sets the archive flag.
        /// </summary>
        public string CreateAllVariables_CurrentRecord_Chrono(string pPath, int isArchive)
        {
            // Used twice: first for the filled item, then for the finished group.
            string result;
            // Collects the group text: opening tag, item, closing tag.
            string strCreateAllVariables_CurrentRecord_Chrono_ = null;
            // Holds the opening tag, and later the closing tag, before each is appended.
            string strCreateAllVariables_CurrentRecord_Chrono__ = null;

            result = null;

            // Starts empty so the opening tag is the first text of the group.
            strCreateAllVariables_CurrentRecord_Chrono_ = "";

            // The Group kind gets only the path. The display name "Дата/Время" is written into the
            // template.
            strCreateAllVariables_CurrentRecord_Chrono__ = "<Element category=\"Group\" kind=\"Group___###PATH###.Chrono\" displayName=\"Дата/Время\">" + "\r\n";
            // For pPath AllVariables.Record.Current the kind becomes
            // Group___AllVariables.Record.Current.Chrono.
            strCreateAllVariables_CurrentRecord_Chrono__ = strCreateAllVariables_CurrentRecord_Chrono__.Replace("###PATH###", pPath);
            strCreateAllVariables_CurrentRecord_Chrono_ = strCreateAllVariables_CurrentRecord_Chrono_ + strCreateAllVariables_CurrentRecord_Chrono__;
            // The item kind has a fixed last segment "1" rather than a loop index, and three
            // placeholders: path, archive flag and value type.
            result = "\t\t\t\t\t   <Element category=\"DriverItem\" kind=\"DriverItem___###PATH###.Chrono.1\" displayName=\"Дата/Время\" isArchive=\"###IS_ARCH###\">\r\n\t\t\t\t\t   <Property name=\"Interval\" displayName=\"Период подписки\" defaultValue=\"00:00:00\">\r\n\t\t\t\t\t   <Type valueType=\"System.TimeSpan\" />\r\n\t\t\t\t\t   </Property>\r\n\t\t\t\t\t   <Property standartKind=\"IsWriteable\" displayName=\"Запись разреш.\" defaultValue=\"false\" isReadOnly=\"true\" isRuntime=\"false\">\r\n\t\t\t\t\t   <Type valueType=\"System.Boolean\" />\r\n\t\t\t\t\t   </Property>\r\n\t\t\t\t\t   <Property standartKind=\"ValueType\" displayName=\"Тип данных\" defaultValue=\"###SYS_VALUE_TYPE###\" isReadOnly=\"true\" isRuntime=\"false\">\r\n\t\t\t\t\t   <Type valueType=\"System.String\" />\r\n\t\t\t\t\t   </Property>\t\r\n\t\t\t\t\t   </Element>\r\n";
            // The path goes in first and the archive flag and type afterwards. A value substituted
            // earlier must not contain a later placeholder token, or that token would be replaced
            // inside it as well.
            result = result.Replace("###PATH###", pPath);
            // isArchive is tested against zero only, so 1, 2 and -1 all give "true".
            if (0 != isArchive)
            {
                result = result.Replace("###IS_ARCH###", "true");
            }
            else
            {
                result = result.Replace("###IS_ARCH###", "false");
            }
            // The value type is fixed, and the Chrono item is the only DateTime item in the
            // record.
            result = result.Replace("###SYS_VALUE_TYPE###", "System.DateTime");
            // Appended after the opening tag, so the item sits inside the group.
            strCreateAllVariables_CurrentRecord_Chrono_ = strCreateAllVariables_CurrentRecord_Chrono_ + result;


            // Closes the Chrono group. Without it the next group in the record would nest inside
            // this one.
            strCreateAllVariables_CurrentRecord_Chrono__ = "</Element>"
                                         + "\r\n";
            strCreateAllVariables_CurrentRecord_Chrono_ = strCreateAllVariables_CurrentRecord_Chrono_ + strCreateAllVariables_CurrentRecord_Chrono__;

            // result now holds the whole group rather than the single item.
            result = strCreateAllVariables_CurrentRecord_Chrono_;

            return result;
        }


        /// <summary>
        /// Emits 64 System.Single items, where both kind and display name are the 1-based index.
        /// </summary>
        public string CreateAllVariables_CurrentRecord_AnalogParams(string pPath, int isArchive)
        {
            // Reused: it holds each filled item inside the loop and the finished group at the end.
            string result;
            // Holds the group's opening tag after substitution.
            string strCreateAllVariables_CurrentRecord_AnalogParams = null;
            // Collects the group: opening tag, 64 items, closing tag.
            string strCreateAllVariables_CurrentRecord_AnalogParams_ = null;
            int i;
            string str;
            string var_type;
            string var_name;
            string isArch;

            strCreateAllVariables_CurrentRecord_AnalogParams = null;
            result = null;
            str = null;
            i = 0;

            // The accumulator starts empty, so the opening tag becomes the first text of the
            // group.
            strCreateAllVariables_CurrentRecord_AnalogParams_ = "";
            // Serves both as the last segment of the Group kind and as the middle segment of each
            // item kind, so every item path sits under its group path.
            var_type = "AnalogParams";
            // Used only for the group's displayName. The items get their number as display name.
            var_name = "Аналоговые параметры";
            // Any nonzero value counts as an archive. Negative values give "true" as well.
            if (0 != isArchive)
            {
                isArch = "true";
            }
            else
            {
                isArch = "false";
            }

            // Group template with three placeholders, which the next three lines fill.
            strCreateAllVariables_CurrentRecord_AnalogParams = "<Element category=\"Group\" kind=\"Group___###PATH###.###GROUP_TYPE###\" displayName=\"###GROUP_NAME###\">"
                                                             + "\r\n";
            strCreateAllVariables_CurrentRecord_AnalogParams = strCreateAllVariables_CurrentRecord_AnalogParams.Replace("###PATH###", pPath);
            strCreateAllVariables_CurrentRecord_AnalogParams = strCreateAllVariables_CurrentRecord_AnalogParams.Replace("###GROUP_TYPE###", var_type);
            // For pPath AllVariables.Record.Current this gives the kind
            // Group___AllVariables.Record.Current.AnalogParams.
            strCreateAllVariables_CurrentRecord_AnalogParams = strCreateAllVariables_CurrentRecord_AnalogParams.Replace("###GROUP_NAME###", var_name);
            
            // Appended first, so the 64 items follow inside the group.
            strCreateAllVariables_CurrentRecord_AnalogParams_ = strCreateAllVariables_CurrentRecord_AnalogParams_ + strCreateAllVariables_CurrentRecord_AnalogParams;

            // Exactly 64 items, with i running from 0 to 63.
            for (i = 0; i < 64; i++)
            {
                // The template is assigned again on each pass because result was overwritten by
                // the filled item of the previous pass.
                result = "\t\t\t\t\t\t   <Element category=\"DriverItem\" kind=\"DriverItem___###PATH###.###GROUP_TYPE###.###ITEM_TYPE###\" displayName=\"###ITEM_NAME###\" isArchive=\"###IS_ARCH###\">\r\n\t\t\t\t\t\t   <Property name=\"Interval\" displayName=\"Период подписки\" defaultValue=\"00:00:00\">\r\n\t\t\t\t\t\t   <Type valueType=\"System.TimeSpan\" />\r\n\t\t\t\t\t\t   </Property>\r\n\t\t\t\t\t\t   <Property standartKind=\"IsWriteable\" displayName=\"Запись разреш.\" defaultValue=\"false\" isReadOnly=\"true\" isRuntime=\"false\">\r\n\t\t\t\t\t\t   <Type valueType=\"System.Boolean\" />\r\n\t\t\t\t\t\t   </Property>\r\n\t\t\t\t\t\t   <Property standartKind=\"ValueType\" displayName=\"Тип данных\" defaultValue=\"###SYS_VALUE_TYPE###\" isReadOnly=\"true\" isRuntime=\"false\">\r\n\t\t\t\t\t\t   <Type valueType=\"System.String\" />\r\n\t\t\t\t\t\t   </Property>\t\r\n\t\t\t\t\t\t   </Element>\r\n";
                // One-based numbering: i = 0 gives "1" and i = 63 gives "64". A full kind looks
                // like DriverItem___AllVariables.Record.Current.AnalogParams.64.
                str = String.Format("{0}", i + 1);
                // Placeholders are replaced one after another in the template. pPath and the other
                // values must not contain any "###...###" token.
                result = result.Replace("###PATH###", pPath);
                result = result.Replace("###GROUP_TYPE###", var_type);
                result = result.Replace("###ITEM_TYPE###", str);
                // Kind and displayName use the same number, so the tenth item shows as "10".
                result = result.Replace("###ITEM_NAME###", str);
                result = result.Replace("###IS_ARCH###", isArch);
                // All 64 items carry System.Single.
                result = result.Replace("###SYS_VALUE_TYPE###", "System.Single");

                // Items are appended in index order, 1 to 64, after the opening tag.
                strCreateAllVariables_CurrentRecord_AnalogParams_ = strCreateAllVariables_CurrentRecord_AnalogParams_ + result;
            }

            // Closes the AnalogParams group once, after the loop.
            strCreateAllVariables_CurrentRecord_AnalogParams_ = strCreateAllVariables_CurrentRecord_AnalogParams_ + "</Element>"
                                                              + "\r\n";
            // result now holds the whole group.
            result = strCreateAllVariables_CurrentRecord_AnalogParams_;

            return result;
        }


        /// <summary>
        /// Emits up to 1680 Boolean items, one per situation, and then always 54 UInt32 bit arrays.
        /// A StringBuilder collects the output because this group can reach 1734 items per record,
        /// and it is rebuilt for every record, including each of the ten NS files.
        /// </summary>
        public string CreateAllVariables_CurrentRecord_AvarPredSit(string pPath, int isArchive, int EnableNsBits)
        {
            // Holds each filled item template, then the final group text.
            string result;
            string var_type;
            string var_name;
            string isArch;
            // NoConfigurated counts failed name lookups and ResCounter counts empty names. Both
            // start at 0 on every call, so each record, including each NS file, numbers its "ERROR
            // NS" and "Резерв" names from the start again.
            int i, NoConfigurated, ResCounter;

            // Holds the opening tag first, then each item's kind segment.
            string strCreateAllVariables_CurrentRecord_AvarPredSit = null;
            // Holds each situation's display name while it is assembled.
            string strCreateAllVariables_CurrentRecord_AvarPredSit_ = null;

            // Collects the group. Append adds to one buffer instead of copying the whole text on
            // each of up to 1734 passes.
            System.Text.StringBuilder strCreateAllVariables_CurrentRecord_AvarPredSit__ = new System.Text.StringBuilder("");

            strCreateAllVariables_CurrentRecord_AvarPredSit = null;
            strCreateAllVariables_CurrentRecord_AvarPredSit_ = null;

            result = null;
            NoConfigurated = 0;
            ResCounter = 0;
            i = 0;
            strCreateAllVariables_CurrentRecord_AvarPredSit_ = null;

            // Used both in the Group kind and as the middle segment of each item kind.
            var_type = "AvarPredSit";
            var_name = "Авар.-пред. ситуации";
            if (0 != isArchive)
            {
                isArch = "true";
            }
            else
            {
                isArch = "false";
            }

            // Group template with path, type and name placeholders.
            strCreateAllVariables_CurrentRecord_AvarPredSit = "<Element category=\"Group\" kind=\"Group___###PATH###.###GROUP_TYPE###\" displayName=\"###GROUP_NAME###\">"
                                                            + "\r\n";
            strCreateAllVariables_CurrentRecord_AvarPredSit = strCreateAllVariables_CurrentRecord_AvarPredSit.Replace("###PATH###", pPath);
            strCreateAllVariables_CurrentRecord_AvarPredSit = strCreateAllVariables_CurrentRecord_AvarPredSit.Replace("###GROUP_TYPE###", var_type);
            // For pPath AllVariables.Record.Current the kind becomes
            // Group___AllVariables.Record.Current.AvarPredSit.
            strCreateAllVariables_CurrentRecord_AvarPredSit = strCreateAllVariables_CurrentRecord_AvarPredSit.Replace("###GROUP_NAME###", var_name);
            // Append returns the same StringBuilder, so assigning it back keeps the one buffer.
            // The opening tag goes in first.
            strCreateAllVariables_CurrentRecord_AvarPredSit__=strCreateAllVariables_CurrentRecord_AvarPredSit__.Append(strCreateAllVariables_CurrentRecord_AvarPredSit);

            // The check is strictly positive, so both zero and negative values skip the
            // per-situation items. Callers pass their Enable value minus one, so a flag value of 1
            // lands here as 0.
            if (0 < EnableNsBits)
            {
                // i runs from 0 to 1679, giving kinds 1 to 1680.
                for (i = 0; i < 1680; i++)
                {
                    // Reassigned on each pass because result holds the previous filled item.
                    result = "\t\t\t\t\t\t\t\t   <Element category=\"DriverItem\" kind=\"DriverItem___###PATH###.###GROUP_TYPE###.###ITEM_TYPE###\" displayName=\"###ITEM_NAME###\" isArchive=\"###IS_ARCH###\">\r\n\t\t\t\t\t\t\t\t   <Property name=\"Interval\" displayName=\"Период подписки\" defaultValue=\"00:00:00\">\r\n\t\t\t\t\t\t\t\t   <Type valueType=\"System.TimeSpan\" />\r\n\t\t\t\t\t\t\t\t   </Property>\r\n\t\t\t\t\t\t\t\t   <Property standartKind=\"IsWriteable\" displayName=\"Запись разреш.\" defaultValue=\"false\" isReadOnly=\"true\" isRuntime=\"false\">\r\n\t\t\t\t\t\t\t\t   <Type valueType=\"System.Boolean\" />\r\n\t\t\t\t\t\t\t\t   </Property>\r\n\t\t\t\t\t\t\t\t   <Property standartKind=\"ValueType\" displayName=\"Тип данных\" defaultValue=\"###SYS_VALUE_TYPE###\" isReadOnly=\"true\" isRuntime=\"false\">\r\n\t\t\t\t\t\t\t\t   <Type valueType=\"System.String\" />\r\n\t\t\t\t\t\t\t\t   </Property>\t\r\n\t\t\t\t\t\t\t\t   </Element>\r\n";
                    // The item kind is the 1-based index alone, so it stays unique and stable
                    // whatever name GetStrAvarPredSitName returns. The name goes only into
                    // displayName.
                    strCreateAllVariables_CurrentRecord_AvarPredSit = String.Format("{0}", i + 1);

                    // Cleared before the lookup so each pass starts without the previous
                    // situation's name.
                    strCreateAllVariables_CurrentRecord_AvarPredSit_ = null;
                    try
                    {
                        // The index passed here is zero-based, while the kind and the displayed
                        // prefix are one-based. Any exception is caught, so a single situation
                        // without a name cannot stop the whole description from being generated.
                        strCreateAllVariables_CurrentRecord_AvarPredSit_ = GetStrAvarPredSitName(i);
                    }
                    catch (System.Exception)
                    {
                        // Failed lookups get their own counter, which starts at 0 and does not
                        // depend on the index or the reserve counter. The third failing situation
                        // reads "ERROR NS 2" whatever its position. Such a name is not empty, so
                        // it is never also counted as a reserve.
                        strCreateAllVariables_CurrentRecord_AvarPredSit_ = String.Format("ERROR NS {0}", NoConfigurated);
                        NoConfigurated++;
                    }

                    // An empty name becomes "Резерв k", where k counts empty names from 1.
                    // String.Compare(null, "") is nonzero, so a null name is not treated as a
                    // reserve and ends up as the bare number prefix.
                    if (0 == String.Compare(strCreateAllVariables_CurrentRecord_AvarPredSit_, ""))
                    {
                        // The first empty name gives "Резерв 1", and ResCounter then becomes 1, so
                        // the next empty name gives "Резерв 2".
                        strCreateAllVariables_CurrentRecord_AvarPredSit_ = String.Format("Резерв {0}", ResCounter + 1);
                        ResCounter++;
                    }

                    // The index and a space go in front of every display name. For example, i = 4
                    // with an empty name that is the third empty one gives "5 Резерв 3".
                    string nums = String.Format("{0} ", i + 1);
                    // For i = 0 and a looked-up name "X", the displayName becomes "1 X".
                    strCreateAllVariables_CurrentRecord_AvarPredSit_ = nums + strCreateAllVariables_CurrentRecord_AvarPredSit_;
                    // Same substitution order as the other groups, with the name substituted after
                    // the kind.
                    result = result.Replace("###PATH###", pPath);
                    result = result.Replace("###GROUP_TYPE###", var_type);
                    result = result.Replace("###ITEM_TYPE###", strCreateAllVariables_CurrentRecord_AvarPredSit);
                    result = result.Replace("###ITEM_NAME###", strCreateAllVariables_CurrentRecord_AvarPredSit_);
                    // isArch was fixed once before the loop, so all situations share one flag.
                    result = result.Replace("###IS_ARCH###", isArch);
                    // Each situation item is a Boolean.
                    result = result.Replace("###SYS_VALUE_TYPE###", "System.Boolean");

                    // Items are appended in index order after the opening tag.
                    strCreateAllVariables_CurrentRecord_AvarPredSit__ = strCreateAllVariables_CurrentRecord_AvarPredSit__.Append(result);
                }
            }

            // 54 parts of 32 bits hold 1728 bits, enough for the 1680 situations. The arrays are
            // emitted even when the per-situation items are off, so every record always has them.
            const int MAX_PARTS = 54;

            // Runs whatever EnableNsBits is: 54 passes, with i from 0 to 53.
            for (i = 0; i < MAX_PARTS; i++)
            {
                // Same template with fewer leading tabs. The indentation does not affect kind or
                // name.
                result = "\t\t\t\t\t\t   <Element category=\"DriverItem\" kind=\"DriverItem___###PATH###.###GROUP_TYPE###.###ITEM_TYPE###\" displayName=\"###ITEM_NAME###\" isArchive=\"###IS_ARCH###\">\r\n\t\t\t\t\t\t   <Property name=\"Interval\" displayName=\"Период подписки\" defaultValue=\"00:00:00\">\r\n\t\t\t\t\t\t   <Type valueType=\"System.TimeSpan\" />\r\n\t\t\t\t\t\t   </Property>\r\n\t\t\t\t\t\t   <Property standartKind=\"IsWriteable\" displayName=\"Запись разреш.\" defaultValue=\"false\" isReadOnly=\"true\" isRuntime=\"false\">\r\n\t\t\t\t\t\t   <Type valueType=\"System.Boolean\" />\r\n\t\t\t\t\t\t   </Property>\r\n\t\t\t\t\t\t   <Property standartKind=\"ValueType\" displayName=\"Тип данных\" defaultValue=\"###SYS_VALUE_TYPE###\" isReadOnly=\"true\" isRuntime=\"false\">\r\n\t\t\t\t\t\t   <Type valueType=\"System.String\" />\r\n\t\t\t\t\t\t   </Property>\t\r\n\t\t\t\t\t\t   </Element>\r\n";
                // Array numbering continues after the situation indices, so array kinds never
                // collide with kinds 1 to 1680. i = 0 gives BitArray_1681 "часть 1", and i = 53
                // gives BitArray_1734 "часть 54". If the 1680 in the bit loop changes, this offset
                // has to change with it.
                strCreateAllVariables_CurrentRecord_AvarPredSit = String.Format("BitArray_{0}", i + 1680 + 1);
                // Display names count the parts from 1, while the kinds continue from 1681.
                strCreateAllVariables_CurrentRecord_AvarPredSit_ = String.Format("Битовый массив (32 бита, часть {0})", i + 1);
                result = result.Replace("###PATH###", pPath);
                result = result.Replace("###GROUP_TYPE###", var_type);
                result = result.Replace("###ITEM_TYPE###", strCreateAllVariables_CurrentRecord_AvarPredSit);
                result = result.Replace("###ITEM_NAME###", strCreateAllVariables_CurrentRecord_AvarPredSit_);
                result = result.Replace("###IS_ARCH###", isArch);
                // Each part is a 32-bit unsigned value.
                result = result.Replace("###SYS_VALUE_TYPE###", "System.UInt32");

                // The arrays are appended after all situation items, so with bits on the group
                // lists 1680 Booleans and then 54 arrays.
                strCreateAllVariables_CurrentRecord_AvarPredSit__ = strCreateAllVariables_CurrentRecord_AvarPredSit__.Append(result);
            }

            // This closes the group opened above, after both loops, so the per-situation items and
            // the bit arrays both sit inside it.
            strCreateAllVariables_CurrentRecord_AvarPredSit__ = (System.Text.StringBuilder)strCreateAllVariables_CurrentRecord_AvarPredSit__.Append("</Element>"
                                                              + "\r\n");
            // ToString produces the whole group once, after all appends.
            result = strCreateAllVariables_CurrentRecord_AvarPredSit__.ToString();

            // Returns the closed group: 1734 items with bits, 54 without.
            return result;
        }



        /// <summary>
        /// Emits exactly two items: String, a System.String shown as "Строка", and Number, a
        /// System.UInt32 shown as "Число".
        /// </summary>
        public string CreateAllVariables_CurrentRecord_SysSost(string pPath, int isArchive)
        {
            // Holds each filled item, then the finished group.
            string result;
            string var_type;
            string var_name;
            string isArch;
            // Loop index that selects which of the two items is built.
            int i;
            // Holds the item kind segment, "String" or "Number".
            string strCreateAllVariables_CurrentRecord_SysSost = null;

            // Collects the group text.
            string strCreateAllVariables_CurrentRecord_SysSost_ = null;
            // Holds the opening tag first, then the value type of each item.
            string strCreateAllVariables_CurrentRecord_SysSost__ = null;
            // Holds the item's displayName.
            string itemName = null;

            strCreateAllVariables_CurrentRecord_SysSost__ = null;
            result = null;
            itemName = null;
            strCreateAllVariables_CurrentRecord_SysSost = null;
            i = 0;

            // Starts empty so the opening tag comes first.
            strCreateAllVariables_CurrentRecord_SysSost_ = "";
            // Serves as both the group kind suffix and the middle segment of each item kind.
            var_type = "SysSost";
            var_name = "Сост. системы";
            if (0 != isArchive)
            {
                isArch = "true";
            }
            else
            {
                isArch = "false";
            }

            // Group template. Path, type and name are substituted next.
            strCreateAllVariables_CurrentRecord_SysSost__ = "<Element category=\"Group\" kind=\"Group___###PATH###.###GROUP_TYPE###\" displayName=\"###GROUP_NAME###\">"
                                                          + "\r\n";
            strCreateAllVariables_CurrentRecord_SysSost__ = strCreateAllVariables_CurrentRecord_SysSost__.Replace("###PATH###", pPath);
            strCreateAllVariables_CurrentRecord_SysSost__ = strCreateAllVariables_CurrentRecord_SysSost__.Replace("###GROUP_TYPE###", var_type);
            // For pPath AllVariables.Record.Current the kind becomes
            // Group___AllVariables.Record.Current.SysSost.
            strCreateAllVariables_CurrentRecord_SysSost__ = strCreateAllVariables_CurrentRecord_SysSost__.Replace("###GROUP_NAME###", var_name);
            // Appended before the items so they sit inside the group.
            strCreateAllVariables_CurrentRecord_SysSost_ = strCreateAllVariables_CurrentRecord_SysSost_ + strCreateAllVariables_CurrentRecord_SysSost__;

            // Two passes, i = 0 and i = 1.
            for (i = 0; i < 2; i++)
            {
                result = "\t\t\t\t\t\t   <Element category=\"DriverItem\" kind=\"DriverItem___###PATH###.###GROUP_TYPE###.###ITEM_TYPE###\" displayName=\"###ITEM_NAME###\" isArchive=\"###IS_ARCH###\">\r\n\t\t\t\t\t\t   <Property name=\"Interval\" displayName=\"Период подписки\" defaultValue=\"00:00:00\">\r\n\t\t\t\t\t\t   <Type valueType=\"System.TimeSpan\" />\r\n\t\t\t\t\t\t   </Property>\r\n\t\t\t\t\t\t   <Property standartKind=\"IsWriteable\" displayName=\"Запись разреш.\" defaultValue=\"false\" isReadOnly=\"true\" isRuntime=\"false\">\r\n\t\t\t\t\t\t   <Type valueType=\"System.Boolean\" />\r\n\t\t\t\t\t\t   </Property>\r\n\t\t\t\t\t\t   <Property standartKind=\"ValueType\" displayName=\"Тип данных\" defaultValue=\"###SYS_VALUE_TYPE###\" isReadOnly=\"true\" isRuntime=\"false\">\r\n\t\t\t\t\t\t   <Type valueType=\"System.String\" />\r\n\t\t\t\t\t\t   </Property>\t\r\n\t\t\t\t\t\t   </Element>\r\n";
                // All three per-item values are reset on each pass and set again by the branch
                // below.
                strCreateAllVariables_CurrentRecord_SysSost = "";
                itemName = "";
                strCreateAllVariables_CurrentRecord_SysSost__ = "";
                // Index 0 is the string item and every other index is the number. If the loop ran
                // three times, it would emit a second item with the same kind, Number.
                if (0 == i)
                {
                    strCreateAllVariables_CurrentRecord_SysSost = "String";
                    itemName = "Строка";
                    // The string item uses System.String as its value type.
                    strCreateAllVariables_CurrentRecord_SysSost__ = "System.String";
                }
                else
                {
                    strCreateAllVariables_CurrentRecord_SysSost = "Number";
                    itemName = "Число";
                    // The number item uses System.UInt32.
                    strCreateAllVariables_CurrentRecord_SysSost__ = "System.UInt32";
                }
                result = result.Replace("###PATH###", pPath);
                result = result.Replace("###GROUP_TYPE###", var_type);
                result = result.Replace("###ITEM_TYPE###", strCreateAllVariables_CurrentRecord_SysSost);
                result = result.Replace("###ITEM_NAME###", itemName);
                result = result.Replace("###IS_ARCH###", isArch);
                // Unlike most groups, the value type comes from the branch, so the two items
                // differ in type.
                result = result.Replace("###SYS_VALUE_TYPE###", strCreateAllVariables_CurrentRecord_SysSost__);

                // Items are appended in index order: String, then Number.
                strCreateAllVariables_CurrentRecord_SysSost_ = strCreateAllVariables_CurrentRecord_SysSost_ + result;
            }
            // Closes the SysSost group after both items.
            strCreateAllVariables_CurrentRecord_SysSost_ = strCreateAllVariables_CurrentRecord_SysSost_ + "</Element>"
                                                         + "\r\n";
            // result now holds the full group.
            result = strCreateAllVariables_CurrentRecord_SysSost_;

            return result;
        }


        /// <summary>
        /// Thin wrapper that gives the shared module layout the group type SostInputs.
        /// </summary>
        public string CreateAllVariables_CurrentRecord_DiscreteInputs(string pPath, int isArchive, int EnableBits)
        {
            // Passes EnableBits through unchanged. The record builder passes 2 here, so the 36
            // per-module Boolean items are always included.
            string result = 
                CreateAllVariables_CurrentRecord_DiscreteInOuts(pPath, isArchive, "SostInputs", "Состояние входов", EnableBits);
            return result;
        }
        /// <summary>
        /// Same layout as the inputs. Only the group type SostOutputs and the display name differ.
        /// </summary>
        public string CreateAllVariables_CurrentRecord_DiscreteOutputs(string pPath, int isArchive, int EnableBits)
        {
            // The record builder also always calls this with 2, giving 380 items.
            string result = 
                CreateAllVariables_CurrentRecord_DiscreteInOuts(pPath, isArchive, "SostOutputs", "Состояние выходов", EnableBits);
            return result;
        }



        /// <summary>
        /// Builds a group with ten module subgroups, "1" to "10". Each module has 36 Boolean items
        /// when EnableBits is nonzero, and always two UInt32 bit arrays. That makes 38 items per
        /// module and 380 per group when bits are on, and 20 when they are off.
        /// </summary>
        public string CreateAllVariables_CurrentRecord_DiscreteInOuts(string pPath, int isArchive, 
                                                                       string pGroupType, string pGroupName, int EnableBits)
        {
            // Holds each filled bit item, then the finished group.
            string result;
            string isArch;
            // i counts modules, and j counts bits or parts within a module.
            int i, j;
            // Holds each module's opening tag, then each bit array's kind segment.
            string strCreateAllVariables_CurrentRecord_DiscreteInOuts;

            // Holds the 1-based bit number used as both kind and name of each bit item.
            string strCreateAllVariables_CurrentRecord_AvarPredSit_;
            // Collects the whole group: outer opening tag, ten modules, outer closing tag.
            string strCreateAllVariables_CurrentRecord_DiscreteInOuts_ = null;
            // Holds each filled bit-array item.
            string bitArrayItem = null;
            // Module number text used in the kinds.
            string moduleNo = null;
            // Holds the outer opening tag, then each bit array's display name.
            string strCreateAllVariables_CurrentRecord_DiscreteInOuts__ = null;
            // Module display name.
            string moduleName = null;

            strCreateAllVariables_CurrentRecord_AvarPredSit_ = null;
            moduleName = null;
            result = null;
            bitArrayItem = null;
            strCreateAllVariables_CurrentRecord_DiscreteInOuts__ = null;
            moduleNo = null;
            strCreateAllVariables_CurrentRecord_DiscreteInOuts = null;
            i = 0;
            j = 0;

            // Starts empty so the outer opening tag comes first.
            strCreateAllVariables_CurrentRecord_DiscreteInOuts_ = "";
            if (0 != isArchive)
            {
                isArch = "true";
            }
            else
            {
                isArch = "false";
            }

            // Outer group template, filled with the caller's path, group type and name.
            strCreateAllVariables_CurrentRecord_DiscreteInOuts__ = "<Element category=\"Group\" kind=\"Group___###PATH###.###GROUP_TYPE###\" displayName=\"###GROUP_NAME###\">"
                                                                 + "\r\n";
            strCreateAllVariables_CurrentRecord_DiscreteInOuts__ = strCreateAllVariables_CurrentRecord_DiscreteInOuts__.Replace("###PATH###", pPath);
            strCreateAllVariables_CurrentRecord_DiscreteInOuts__ = strCreateAllVariables_CurrentRecord_DiscreteInOuts__.Replace("###GROUP_TYPE###", pGroupType);
            // For pGroupType SostInputs and path AllVariables.Record.Current the kind becomes
            // Group___AllVariables.Record.Current.SostInputs.
            strCreateAllVariables_CurrentRecord_DiscreteInOuts__ = strCreateAllVariables_CurrentRecord_DiscreteInOuts__.Replace("###GROUP_NAME###", pGroupName);
            // The outer tag opens before any module group.
            strCreateAllVariables_CurrentRecord_DiscreteInOuts_ = strCreateAllVariables_CurrentRecord_DiscreteInOuts_ + strCreateAllVariables_CurrentRecord_DiscreteInOuts__;

            // Ten modules, with i running from 0 to 9.
            for (i = 0; i < 10; i++)
            {
                // The module group kind adds the module number as a further path segment.
                strCreateAllVariables_CurrentRecord_DiscreteInOuts = "<Element category=\"Group\" kind=\"Group___###PATH###.###GROUP_TYPE###.###MODULE###\" displayName=\"###MODULE_NAME###\">"
                                                                   + "\r\n";
                moduleNo = String.Format("{0}", i + 1);
                // For i = 2 the kind segment is "3" and the displayName is "Модуль № 3".
                moduleName = String.Format("Модуль № {0}", i + 1);
                strCreateAllVariables_CurrentRecord_DiscreteInOuts = strCreateAllVariables_CurrentRecord_DiscreteInOuts.Replace("###PATH###", pPath);
                strCreateAllVariables_CurrentRecord_DiscreteInOuts = strCreateAllVariables_CurrentRecord_DiscreteInOuts.Replace("###GROUP_TYPE###", pGroupType);
                strCreateAllVariables_CurrentRecord_DiscreteInOuts = strCreateAllVariables_CurrentRecord_DiscreteInOuts.Replace("###MODULE###", moduleNo);
                // This gives the full module kind, for example
                // Group___AllVariables.Record.Current.SostOutputs.3.
                strCreateAllVariables_CurrentRecord_DiscreteInOuts = strCreateAllVariables_CurrentRecord_DiscreteInOuts.Replace("###MODULE_NAME###", moduleName);
                // The module group opens before its items.
                strCreateAllVariables_CurrentRecord_DiscreteInOuts_ = strCreateAllVariables_CurrentRecord_DiscreteInOuts_ + strCreateAllVariables_CurrentRecord_DiscreteInOuts;

                // Any nonzero value, including a negative one, turns the bits on here. The
                // AvarPredSit group instead requires a positive value.
                if (0 != EnableBits)
                {

                    // j from 0 to 35 gives bit items 1 to 36 in each module.
                    for (j = 0; j < 36; j++)
                    {
                        // The item kind has one more segment than in other groups: path, group
                        // type, module, item.
                        result = "\t\t\t\t\t\t\t\t\t   <Element category=\"DriverItem\" kind=\"DriverItem___###PATH###.###GROUP_TYPE###.###MODULE###.###ITEM_TYPE###\" displayName=\"###ITEM_NAME###\" isArchive=\"###IS_ARCH###\">\r\n\t\t\t\t\t\t\t\t\t   <Property name=\"Interval\" displayName=\"Период подписки\" defaultValue=\"00:00:00\">\r\n\t\t\t\t\t\t\t\t\t   <Type valueType=\"System.TimeSpan\" />\r\n\t\t\t\t\t\t\t\t\t   </Property>\r\n\t\t\t\t\t\t\t\t\t   <Property standartKind=\"IsWriteable\" displayName=\"Запись разреш.\" defaultValue=\"false\" isReadOnly=\"true\" isRuntime=\"false\">\r\n\t\t\t\t\t\t\t\t\t   <Type valueType=\"System.Boolean\" />\r\n\t\t\t\t\t\t\t\t\t   </Property>\r\n\t\t\t\t\t\t\t\t\t   <Property standartKind=\"ValueType\" displayName=\"Тип данных\" defaultValue=\"###SYS_VALUE_TYPE###\" isReadOnly=\"true\" isRuntime=\"false\">\r\n\t\t\t\t\t\t\t\t\t   <Type valueType=\"System.String\" />\r\n\t\t\t\t\t\t\t\t\t   </Property>\t\r\n\t\t\t\t\t\t\t\t\t   </Element>\r\n";
                        // Bit number text, for example "36" on the last pass.
                        strCreateAllVariables_CurrentRecord_AvarPredSit_ = String.Format("{0}", j + 1);
                        result = result.Replace("###PATH###", pPath);
                        result = result.Replace("###GROUP_TYPE###", pGroupType);
                        // Same module number as the enclosing module group, so item kinds extend
                        // the module kind.
                        result = result.Replace("###MODULE###", moduleNo);
                        result = result.Replace("###ITEM_TYPE###", strCreateAllVariables_CurrentRecord_AvarPredSit_);
                        result = result.Replace("###ITEM_NAME###", strCreateAllVariables_CurrentRecord_AvarPredSit_);
                        result = result.Replace("###IS_ARCH###", isArch);
                        // Each bit item is a Boolean.
                        result = result.Replace("###SYS_VALUE_TYPE###", "System.Boolean");

                        // Appended inside the module group, before its bit arrays.
                        strCreateAllVariables_CurrentRecord_DiscreteInOuts_ = strCreateAllVariables_CurrentRecord_DiscreteInOuts_ + result;
                    }
                }

                // Two parts of 32 bits hold 64 bits, enough for the 36 per-module items.
                const int MAX_PARTS = 2;

                // Two passes, j = 0 and j = 1, whatever EnableBits is.
                for (j = 0; j < MAX_PARTS; j++)
                {
                    // Held in a separate variable, so the bit-array template does not depend on
                    // result.
                    bitArrayItem = "\t\t\t\t\t\t\t\t   <Element category=\"DriverItem\" kind=\"DriverItem___###PATH###.###GROUP_TYPE###.###MODULE###.###ITEM_TYPE###\" displayName=\"###ITEM_NAME###\" isArchive=\"###IS_ARCH###\">\r\n\t\t\t\t\t\t\t\t   <Property name=\"Interval\" displayName=\"Период подписки\" defaultValue=\"00:00:00\">\r\n\t\t\t\t\t\t\t\t   <Type valueType=\"System.TimeSpan\" />\r\n\t\t\t\t\t\t\t\t   </Property>\r\n\t\t\t\t\t\t\t\t   <Property standartKind=\"IsWriteable\" displayName=\"Запись разреш.\" defaultValue=\"false\" isReadOnly=\"true\" isRuntime=\"false\">\r\n\t\t\t\t\t\t\t\t   <Type valueType=\"System.Boolean\" />\r\n\t\t\t\t\t\t\t\t   </Property>\r\n\t\t\t\t\t\t\t\t   <Property standartKind=\"ValueType\" displayName=\"Тип данных\" defaultValue=\"###SYS_VALUE_TYPE###\" isReadOnly=\"true\" isRuntime=\"false\">\r\n\t\t\t\t\t\t\t\t   <Type valueType=\"System.String\" />\r\n\t\t\t\t\t\t\t\t   </Property>\t\r\n\t\t\t\t\t\t\t\t   </Element>\r\n";
                    // Offset 36 puts the array kinds after the bit kinds: j = 0 gives BitArray_37
                    // and j = 1 gives BitArray_38. A full kind looks like
                    // DriverItem___AllVariables.Record.Current.SostInputs.3.BitArray_37. The
                    // offset must follow the 36 in the bit loop.
                    strCreateAllVariables_CurrentRecord_DiscreteInOuts = String.Format("BitArray_{0}", j + 36 + 1);
                    // Part numbers run from 1 to 2, while the kind numbers are 37 and 38.
                    strCreateAllVariables_CurrentRecord_DiscreteInOuts__ = String.Format("Битовый массив (32 бита, часть {0})", j + 1);
                    bitArrayItem = bitArrayItem.Replace("###PATH###", pPath);
                    bitArrayItem = bitArrayItem.Replace("###GROUP_TYPE###", pGroupType);
                    bitArrayItem = bitArrayItem.Replace("###MODULE###", moduleNo);
                    bitArrayItem = bitArrayItem.Replace("###ITEM_TYPE###", strCreateAllVariables_CurrentRecord_DiscreteInOuts);
                    bitArrayItem = bitArrayItem.Replace("###ITEM_NAME###", strCreateAllVariables_CurrentRecord_DiscreteInOuts__);
                    bitArrayItem = bitArrayItem.Replace("###IS_ARCH###", isArch);
                    // Each array part is a 32-bit unsigned value.
                    bitArrayItem = bitArrayItem.Replace("###SYS_VALUE_TYPE###", "System.UInt32");

                    // The arrays follow the bit items inside the same module group.
                    strCreateAllVariables_CurrentRecord_DiscreteInOuts_ = strCreateAllVariables_CurrentRecord_DiscreteInOuts_ + bitArrayItem;
                }
                
                // Each module group is closed inside the loop, and the outer group is closed once
                // after it. Dropping either tag leaves the XML unbalanced.
                strCreateAllVariables_CurrentRecord_DiscreteInOuts_ = strCreateAllVariables_CurrentRecord_DiscreteInOuts_ + "</Element>"
                                                                    + "\r\n";
            }

            // Closes the outer group after the ten modules.
            strCreateAllVariables_CurrentRecord_DiscreteInOuts_ = strCreateAllVariables_CurrentRecord_DiscreteInOuts_ + "</Element>"
                                                                + "\r\n";
            // Returns the group: 380 items with bits on, 20 with bits off.
            result = strCreateAllVariables_CurrentRecord_DiscreteInOuts_;

            return result;
        }


        /// <summary>
        /// Emits three System.String items: CauseOfAvar, BlockedZno and CurrentOper.
        /// </summary>
        public string CreateAllVariables_CurrentRecord_Common(string pPath, int isArchive)
        {
            // Holds each filled item, then the finished group.
            string result;
            string var_type;
            // Collects the whole group text.
            string strCreateAllVariables_CurrentRecord_Common;
            // Holds the isArchive flag text for this group.
            string strCreateAllVariables_CurrentRecord_Common_ = null;
            // Holds the opening tag after substitution.
            string strCreateAllVariables_CurrentRecord_Common__ = null;
            string[] ItemTypeList = null;

            string[] ItemTypeArray = null;
            string strCreateAllVariables_CurrentRecord_Common_____ = null;

            strCreateAllVariables_CurrentRecord_Common_ = null;
            strCreateAllVariables_CurrentRecord_Common__ = null;
            ItemTypeArray = null;
            ItemTypeList = null;
            result = null;
            strCreateAllVariables_CurrentRecord_Common = null;

            strCreateAllVariables_CurrentRecord_Common_____ = null;
            // Loop index shared by the three parallel arrays.
            int i = 0;

            // Starts empty so the opening tag comes first.
            strCreateAllVariables_CurrentRecord_Common = "";
            // Serves as the group kind suffix and the middle segment of each item kind.
            var_type = "Common";
            // The flag text lives in a differently named variable here, but the rule is the same:
            // any nonzero value gives "true".
            if (0 != isArchive)
            {
                strCreateAllVariables_CurrentRecord_Common_ = "true";
            }
            else
            {
                strCreateAllVariables_CurrentRecord_Common_ = "false";
            }

            // The display name "Общие" is written directly into the template, so only the path and
            // type placeholders are filled.
            strCreateAllVariables_CurrentRecord_Common__ = "<Element category=\"Group\" kind=\"Group___###PATH###.###GROUP_TYPE###\" displayName=\"Общие\">"
                                                         + "\r\n";
            strCreateAllVariables_CurrentRecord_Common__ = strCreateAllVariables_CurrentRecord_Common__.Replace("###PATH###", pPath);
            strCreateAllVariables_CurrentRecord_Common__ = strCreateAllVariables_CurrentRecord_Common__.Replace("###GROUP_TYPE###", var_type);
            // For pPath AllVariables.Record.Current the kind becomes
            // Group___AllVariables.Record.Current.Common.
            strCreateAllVariables_CurrentRecord_Common = strCreateAllVariables_CurrentRecord_Common + strCreateAllVariables_CurrentRecord_Common__;

            // The three arrays below are read with the same index, so entries at the same position
            // describe one item. MAX_PARTS must not exceed their length, or the loop goes out of
            // range.
            const int MAX_PARTS = 3;
            
            // Item kind segments, in output order.
            ItemTypeArray = new string[3];
            ItemTypeArray[0] = "CauseOfAvar";
            ItemTypeArray[1] = "BlockedZno";
            ItemTypeArray[2] = "CurrentOper";
            // ItemTypeList refers to the same array, and the loop reads through it.
            ItemTypeList = ItemTypeArray;
            
            // Display names, matched by index to the kinds above.
            string[] HandleNameList = new string[3];
            HandleNameList[0] = "Причина аварии";
            HandleNameList[1] = "Заблокированная защита";
            HandleNameList[2] = "Оператор";

            // Value types by index. All three items are strings.
            string[] var_valuetypeList = new string[3];
            var_valuetypeList[0] = "System.String";
            var_valuetypeList[1] = "System.String";
            var_valuetypeList[2] = "System.String";

            // i runs from 0 to 2, one item per array entry.
            for (i = 0; i < MAX_PARTS; i++)
            {
                result = "\t\t\t\t\t\t   <Element category=\"DriverItem\" kind=\"DriverItem___###PATH###.###GROUP_TYPE###.###ITEM_TYPE###\" displayName=\"###ITEM_NAME###\" isArchive=\"###IS_ARCH###\">\r\n\t\t\t\t\t\t   <Property name=\"Interval\" displayName=\"Период подписки\" defaultValue=\"00:00:00\">\r\n\t\t\t\t\t\t   <Type valueType=\"System.TimeSpan\" />\r\n\t\t\t\t\t\t   </Property>\r\n\t\t\t\t\t\t   <Property standartKind=\"IsWriteable\" displayName=\"Запись разреш.\" defaultValue=\"false\" isReadOnly=\"true\" isRuntime=\"false\">\r\n\t\t\t\t\t\t   <Type valueType=\"System.Boolean\" />\r\n\t\t\t\t\t\t   </Property>\r\n\t\t\t\t\t\t   <Property standartKind=\"ValueType\" displayName=\"Тип данных\" defaultValue=\"###SYS_VALUE_TYPE###\" isReadOnly=\"true\" isRuntime=\"false\">\r\n\t\t\t\t\t\t   <Type valueType=\"System.String\" />\r\n\t\t\t\t\t\t   </Property>\t\r\n\t\t\t\t\t\t   </Element>\r\n";
                result = result.Replace("###PATH###", pPath);
                result = result.Replace("###GROUP_TYPE###", var_type);
                // For i = 1 the item kind ends in Common.BlockedZno and its displayName is
                // "Заблокированная защита".
                result = result.Replace("###ITEM_TYPE###", ItemTypeList[i]);
                result = result.Replace("###ITEM_NAME###", HandleNameList[i]);
                result = result.Replace("###IS_ARCH###", strCreateAllVariables_CurrentRecord_Common_);
                result = result.Replace("###SYS_VALUE_TYPE###", var_valuetypeList[i]);
                // Items are appended in array order.
                strCreateAllVariables_CurrentRecord_Common = strCreateAllVariables_CurrentRecord_Common + result;
            }

            // Closes the Common group after the three items.
            strCreateAllVariables_CurrentRecord_Common = strCreateAllVariables_CurrentRecord_Common + "</Element>"
                                                       + "\r\n";

            // The finished group is copied through a further local into result.
            strCreateAllVariables_CurrentRecord_Common_____ = strCreateAllVariables_CurrentRecord_Common;
            result = strCreateAllVariables_CurrentRecord_Common_____;

            return result;
        }


        /// <summary>
        /// Emits 6 System.UInt32 items, with kinds and names 1 to 6.
        /// </summary>
        public string CreateAllVariables_CurrentRecord_SostK(string pPath, int isArchive)
        {
            // Holds each filled item, then the finished group.
            string result;
            string var_type;
            string var_name;
            string isArch;
            int i;
            // Holds the 1-based number used as both kind segment and display name.
            string strCreateAllVariables_CurrentRecord_SostK = null;

            // Collects the group.
            string strCreateAllVariables_CurrentRecord_SostK_ = null;
            // Holds the opening tag.
            string strCreateAllVariables_CurrentRecord_SostK__ = null;

            strCreateAllVariables_CurrentRecord_SostK__ = null;
            result = null;
            strCreateAllVariables_CurrentRecord_SostK = null;
            i = 0;

            // Starts empty so the opening tag comes first.
            strCreateAllVariables_CurrentRecord_SostK_ = "";
            // Serves as the group kind suffix and the middle segment of each item kind.
            var_type = "SostK";
            var_name = "Состояние горелок";
            if (0 != isArchive)
            {
                isArch = "true";
            }
            else
            {
                isArch = "false";
            }

            // Group template, filled with path, type and name below.
            strCreateAllVariables_CurrentRecord_SostK__ = "<Element category=\"Group\" kind=\"Group___###PATH###.###GROUP_TYPE###\" displayName=\"###GROUP_NAME###\">"
                                                        + "\r\n";
            strCreateAllVariables_CurrentRecord_SostK__ = strCreateAllVariables_CurrentRecord_SostK__.Replace("###PATH###", pPath);
            strCreateAllVariables_CurrentRecord_SostK__ = strCreateAllVariables_CurrentRecord_SostK__.Replace("###GROUP_TYPE###", var_type);
            // For pPath AllVariables.Record.Current the kind becomes
            // Group___AllVariables.Record.Current.SostK.
            strCreateAllVariables_CurrentRecord_SostK__ = strCreateAllVariables_CurrentRecord_SostK__.Replace("###GROUP_NAME###", var_name);
            strCreateAllVariables_CurrentRecord_SostK_ = strCreateAllVariables_CurrentRecord_SostK_ + strCreateAllVariables_CurrentRecord_SostK__;

            // Six passes, i from 0 to 5, giving items 1 to 6.
            for (i = 0; i < 6; i++)
            {
                result = "\t\t\t\t\t\t   <Element category=\"DriverItem\" kind=\"DriverItem___###PATH###.###GROUP_TYPE###.###ITEM_TYPE###\" displayName=\"###ITEM_NAME###\" isArchive=\"###IS_ARCH###\">\r\n\t\t\t\t\t\t   <Property name=\"Interval\" displayName=\"Период подписки\" defaultValue=\"00:00:00\">\r\n\t\t\t\t\t\t   <Type valueType=\"System.TimeSpan\" />\r\n\t\t\t\t\t\t   </Property>\r\n\t\t\t\t\t\t   <Property standartKind=\"IsWriteable\" displayName=\"Запись разреш.\" defaultValue=\"false\" isReadOnly=\"true\" isRuntime=\"false\">\r\n\t\t\t\t\t\t   <Type valueType=\"System.Boolean\" />\r\n\t\t\t\t\t\t   </Property>\r\n\t\t\t\t\t\t   <Property standartKind=\"ValueType\" displayName=\"Тип данных\" defaultValue=\"###SYS_VALUE_TYPE###\" isReadOnly=\"true\" isRuntime=\"false\">\r\n\t\t\t\t\t\t   <Type valueType=\"System.String\" />\r\n\t\t\t\t\t\t   </Property>\t\r\n\t\t\t\t\t\t   </Element>\r\n";
                // For i = 5 the number text is "6", the last item.
                strCreateAllVariables_CurrentRecord_SostK = String.Format("{0}", i + 1);
                result = result.Replace("###PATH###", pPath);
                result = result.Replace("###GROUP_TYPE###", var_type);
                result = result.Replace("###ITEM_TYPE###", strCreateAllVariables_CurrentRecord_SostK);
                result = result.Replace("###ITEM_NAME###", strCreateAllVariables_CurrentRecord_SostK);
                result = result.Replace("###IS_ARCH###", isArch);
                // Every SostK item is a UInt32.
                result = result.Replace("###SYS_VALUE_TYPE###", "System.UInt32");

                // Items are appended in order after the opening tag.
                strCreateAllVariables_CurrentRecord_SostK_ = strCreateAllVariables_CurrentRecord_SostK_ + result;
            }
            // Closes the SostK group after the six items.
            strCreateAllVariables_CurrentRecord_SostK_ = strCreateAllVariables_CurrentRecord_SostK_ + "</Element>"
                                                       + "\r\n";
            result = strCreateAllVariables_CurrentRecord_SostK_;

            return result;
        }


        /// <summary>
        /// Emits 20 System.UInt32 items, with kinds and names 1 to 20.
        /// </summary>
        public string CreateAllVariables_CurrentRecord_SostReg(string pPath, int isArchive)
        {
            string result;
            string var_type;
            string var_name;
            string isArch;
            int i;
            // Holds the 1-based number used as both kind segment and display name.
            string strCreateAllVariables_CurrentRecord_SostReg = null;

            string strCreateAllVariables_CurrentRecord_SostReg_ = null;
            string strCreateAllVariables_CurrentRecord_SostReg__ = null;

            strCreateAllVariables_CurrentRecord_SostReg__ = null;
            result = null;
            strCreateAllVariables_CurrentRecord_SostReg = null;
            i = 0;

            // Starts empty so the opening tag comes first.
            strCreateAllVariables_CurrentRecord_SostReg_ = "";
            // Serves as the group kind suffix and the middle segment of each item kind.
            var_type = "SostReg";
            var_name = "Состояние рег-ов";
            if (0 != isArchive)
            {
                isArch = "true";
            }
            else
            {
                isArch = "false";
            }

            // Group template, filled with path, type and name below.
            strCreateAllVariables_CurrentRecord_SostReg__ = "<Element category=\"Group\" kind=\"Group___###PATH###.###GROUP_TYPE###\" displayName=\"###GROUP_NAME###\">"
                                                          + "\r\n";
            strCreateAllVariables_CurrentRecord_SostReg__ = strCreateAllVariables_CurrentRecord_SostReg__.Replace("###PATH###", pPath);
            strCreateAllVariables_CurrentRecord_SostReg__ = strCreateAllVariables_CurrentRecord_SostReg__.Replace("###GROUP_TYPE###", var_type);
            // For pPath AllVariables.Record.Current the kind becomes
            // Group___AllVariables.Record.Current.SostReg.
            strCreateAllVariables_CurrentRecord_SostReg__ = strCreateAllVariables_CurrentRecord_SostReg__.Replace("###GROUP_NAME###", var_name);
            strCreateAllVariables_CurrentRecord_SostReg_ = strCreateAllVariables_CurrentRecord_SostReg_ + strCreateAllVariables_CurrentRecord_SostReg__;

            // Twenty passes, i from 0 to 19, giving items 1 to 20.
            for (i = 0; i < 20; i++)
            {
                result = "\t\t\t\t\t\t   <Element category=\"DriverItem\" kind=\"DriverItem___###PATH###.###GROUP_TYPE###.###ITEM_TYPE###\" displayName=\"###ITEM_NAME###\" isArchive=\"###IS_ARCH###\">\r\n\t\t\t\t\t\t   <Property name=\"Interval\" displayName=\"Период подписки\" defaultValue=\"00:00:00\">\r\n\t\t\t\t\t\t   <Type valueType=\"System.TimeSpan\" />\r\n\t\t\t\t\t\t   </Property>\r\n\t\t\t\t\t\t   <Property standartKind=\"IsWriteable\" displayName=\"Запись разреш.\" defaultValue=\"false\" isReadOnly=\"true\" isRuntime=\"false\">\r\n\t\t\t\t\t\t   <Type valueType=\"System.Boolean\" />\r\n\t\t\t\t\t\t   </Property>\r\n\t\t\t\t\t\t   <Property standartKind=\"ValueType\" displayName=\"Тип данных\" defaultValue=\"###SYS_VALUE_TYPE###\" isReadOnly=\"true\" isRuntime=\"false\">\r\n\t\t\t\t\t\t   <Type valueType=\"System.String\" />\r\n\t\t\t\t\t\t   </Property>\t\r\n\t\t\t\t\t\t   </Element>\r\n";
                // For i = 19 the number text is "20", the last item.
                strCreateAllVariables_CurrentRecord_SostReg = String.Format("{0}", i + 1);
                result = result.Replace("###PATH###", pPath);
                result = result.Replace("###GROUP_TYPE###", var_type);
                result = result.Replace("###ITEM_TYPE###", strCreateAllVariables_CurrentRecord_SostReg);
                result = result.Replace("###ITEM_NAME###", strCreateAllVariables_CurrentRecord_SostReg);
                result = result.Replace("###IS_ARCH###", isArch);
                // Every SostReg item is a UInt32.
                result = result.Replace("###SYS_VALUE_TYPE###", "System.UInt32");

                // Items are appended in order after the opening tag.
                strCreateAllVariables_CurrentRecord_SostReg_ = strCreateAllVariables_CurrentRecord_SostReg_ + result;
            }
            // Closes the SostReg group after the twenty items.
            strCreateAllVariables_CurrentRecord_SostReg_ = strCreateAllVariables_CurrentRecord_SostReg_ + "</Element>"
                                                         + "\r\n";
            result = strCreateAllVariables_CurrentRecord_SostReg_;

            return result;
        }


        /// <summary>
        /// Emits 28 System.UInt32 items, with kinds and names 1 to 28.
        /// </summary>
        public string CreateAllVariables_CurrentRecord_SostMech(string pPath, int isArchive)
        {
            string result;
            string var_type;
            string var_name;
            string isArch;
            int i;
            // Holds the 1-based number used as both kind segment and display name.
            string strCreateAllVariables_CurrentRecord_SostMech = null;

            string strCreateAllVariables_CurrentRecord_SostMech_ = null;
            string strCreateAllVariables_CurrentRecord_SostMech__ = null;

            strCreateAllVariables_CurrentRecord_SostMech__ = null;
            result = null;
            strCreateAllVariables_CurrentRecord_SostMech = null;
            i = 0;

            // Starts empty so the opening tag comes first.
            strCreateAllVariables_CurrentRecord_SostMech_ = "";
            // Serves as the group kind suffix and the middle segment of each item kind.
            var_type = "SostMech";
            var_name = "Состояние ИМ";
            if (0 != isArchive)
            {
                isArch = "true";
            }
            else
            {
                isArch = "false";
            }

            // Group template, filled with path, type and name below.
            strCreateAllVariables_CurrentRecord_SostMech__ = "<Element category=\"Group\" kind=\"Group___###PATH###.###GROUP_TYPE###\" displayName=\"###GROUP_NAME###\">"
                                                           + "\r\n";
            strCreateAllVariables_CurrentRecord_SostMech__ = strCreateAllVariables_CurrentRecord_SostMech__.Replace("###PATH###", pPath);
            strCreateAllVariables_CurrentRecord_SostMech__ = strCreateAllVariables_CurrentRecord_SostMech__.Replace("###GROUP_TYPE###", var_type);
            // For pPath AllVariables.Record.Current the kind becomes
            // Group___AllVariables.Record.Current.SostMech.
            strCreateAllVariables_CurrentRecord_SostMech__ = strCreateAllVariables_CurrentRecord_SostMech__.Replace("###GROUP_NAME###", var_name);
            strCreateAllVariables_CurrentRecord_SostMech_ = strCreateAllVariables_CurrentRecord_SostMech_ + strCreateAllVariables_CurrentRecord_SostMech__;

            // Twenty-eight passes, i from 0 to 27, giving items 1 to 28.
            for (i = 0; i < 28; i++)
            {
                result = "\t\t\t\t\t\t   <Element category=\"DriverItem\" kind=\"DriverItem___###PATH###.###GROUP_TYPE###.###ITEM_TYPE###\" displayName=\"###ITEM_NAME###\" isArchive=\"###IS_ARCH###\">\r\n\t\t\t\t\t\t   <Property name=\"Interval\" displayName=\"Период подписки\" defaultValue=\"00:00:00\">\r\n\t\t\t\t\t\t   <Type valueType=\"System.TimeSpan\" />\r\n\t\t\t\t\t\t   </Property>\r\n\t\t\t\t\t\t   <Property standartKind=\"IsWriteable\" displayName=\"Запись разреш.\" defaultValue=\"false\" isReadOnly=\"true\" isRuntime=\"false\">\r\n\t\t\t\t\t\t   <Type valueType=\"System.Boolean\" />\r\n\t\t\t\t\t\t   </Property>\r\n\t\t\t\t\t\t   <Property standartKind=\"ValueType\" displayName=\"Тип данных\" defaultValue=\"###SYS_VALUE_TYPE###\" isReadOnly=\"true\" isRuntime=\"false\">\r\n\t\t\t\t\t\t   <Type valueType=\"System.String\" />\r\n\t\t\t\t\t\t   </Property>\t\r\n\t\t\t\t\t\t   </Element>\r\n";
                // For i = 27 the number text is "28", the last item.
                strCreateAllVariables_CurrentRecord_SostMech = String.Format("{0}", i + 1);
                result = result.Replace("###PATH###", pPath);
                result = result.Replace("###GROUP_TYPE###", var_type);
                result = result.Replace("###ITEM_TYPE###", strCreateAllVariables_CurrentRecord_SostMech);
                result = result.Replace("###ITEM_NAME###", strCreateAllVariables_CurrentRecord_SostMech);
                result = result.Replace("###IS_ARCH###", isArch);
                // Every SostMech item is a UInt32.
                result = result.Replace("###SYS_VALUE_TYPE###", "System.UInt32");

                // Items are appended in order after the opening tag.
                strCreateAllVariables_CurrentRecord_SostMech_ = strCreateAllVariables_CurrentRecord_SostMech_ + result;
            }
            // Closes the SostMech group after the 28 items.
            strCreateAllVariables_CurrentRecord_SostMech_ = strCreateAllVariables_CurrentRecord_SostMech_ + "</Element>"
                                                          + "\r\n";
            result = strCreateAllVariables_CurrentRecord_SostMech_;

            return result;
        }


        /// <summary>
        /// Emits two pump subgroups, "1" and "2". Each holds five System.UInt32 items in a fixed
        /// order: ToutResurs, ToutAvarNasos, Purpose, SostZadw and SostZadwAfter. That makes 10
        /// items in total.
        /// </summary>
        public string CreateAllVariables_CurrentRecord_NasosSost(string pPath, int isArchive)
        {
            // Holds the filled Purpose, SostZadw and SostZadwAfter items in turn.
            string strCreateAllVariables_CurrentRecord_NasosSost = null;
            // Collects the whole group: outer tag, two pump subgroups, outer closing tag.
            string strCreateAllVariables_CurrentRecord_NasosSost_ = null;
            // Holds each pump subgroup's opening tag.
            string strCreateAllVariables_CurrentRecord_NasosSost__ = null;
            // Holds the outer opening tag.
            string strCreateAllVariables_CurrentRecord_NasosSost___ = null;
            // Holds the filled ToutResurs item.
            string itemResurs = null;
            // Shared template for the five items of a pump.
            string itemTemplate = null;
            // Pump number text, "1" or "2".
            string nasosNo = null;
            // Receives the finished group before it is copied into result.
            string strCreateAllVariables_CurrentRecord_NasosSost______ = null;

            // Holds the filled ToutAvarNasos item, then the finished group.
            string result;
            string var_type;
            string var_name;
            string isArch;
            int i;
            

            strCreateAllVariables_CurrentRecord_NasosSost___ = null;
            itemResurs = null;
            result = null;
            itemTemplate = null;
            nasosNo = null;
            strCreateAllVariables_CurrentRecord_NasosSost = null;
            strCreateAllVariables_CurrentRecord_NasosSost______ = null;
            i = 0;

            // Starts empty so the outer opening tag comes first.
            strCreateAllVariables_CurrentRecord_NasosSost_ = "";
            // Used in the outer kind, in the pump kinds and in every item kind.
            var_type = "NasosSost";
            var_name = "Состояние насосов";
            if (0 != isArchive)
            {
                isArch = "true";
            }
            else
            {
                isArch = "false";
            }

            // Outer group template, filled with path, type and name below.
            strCreateAllVariables_CurrentRecord_NasosSost___ = "<Element category=\"Group\" kind=\"Group___###PATH###.###GROUP_TYPE###\" displayName=\"###GROUP_NAME###\">"
                                                          + "\r\n";
            strCreateAllVariables_CurrentRecord_NasosSost___ = strCreateAllVariables_CurrentRecord_NasosSost___.Replace("###PATH###", pPath);
            strCreateAllVariables_CurrentRecord_NasosSost___ = strCreateAllVariables_CurrentRecord_NasosSost___.Replace("###GROUP_TYPE###", var_type);
            // For pPath AllVariables.Record.Current the kind becomes
            // Group___AllVariables.Record.Current.NasosSost.
            strCreateAllVariables_CurrentRecord_NasosSost___ = strCreateAllVariables_CurrentRecord_NasosSost___.Replace("###GROUP_NAME###", var_name);
            strCreateAllVariables_CurrentRecord_NasosSost_ = strCreateAllVariables_CurrentRecord_NasosSost_ + strCreateAllVariables_CurrentRecord_NasosSost___;

            // Two pumps, i = 0 and i = 1.
            for (i = 0; i < 2; i++)
            {
                // ###NO### appears twice, and Replace changes every occurrence, so the number
                // fills both the kind and the displayName.
                strCreateAllVariables_CurrentRecord_NasosSost__ = "<Element category=\"Group\" kind=\"Group___###PATH###.###GROUP_TYPE###.###NO###\" displayName=\"###NO###\">"
                                                                + "\r\n";
                nasosNo = String.Format("{0}", i + 1);
                strCreateAllVariables_CurrentRecord_NasosSost__ = strCreateAllVariables_CurrentRecord_NasosSost__.Replace("###PATH###", pPath);
                strCreateAllVariables_CurrentRecord_NasosSost__ = strCreateAllVariables_CurrentRecord_NasosSost__.Replace("###GROUP_TYPE###", var_type);
                // For i = 1 the subgroup kind ends in NasosSost.2 and its displayName is "2".
                strCreateAllVariables_CurrentRecord_NasosSost__ = strCreateAllVariables_CurrentRecord_NasosSost__.Replace("###NO###", nasosNo);
                // The pump subgroup opens before its items.
                strCreateAllVariables_CurrentRecord_NasosSost_ = strCreateAllVariables_CurrentRecord_NasosSost_ + strCreateAllVariables_CurrentRecord_NasosSost__;
                
                // All five items share this template. Strings are immutable, so each chain of
                // Replace calls builds a new string and leaves the template intact for the next
                // item.
                itemTemplate = "\t\t\t\t\t\t   <Element category=\"DriverItem\" kind=\"DriverItem___###PATH###.###GROUP_TYPE###.###NO###.###ITEM_TYPE###\" displayName=\"###ITEM_NAME###\" isArchive=\"###IS_ARCH###\">\r\n\t\t\t\t\t\t   <Property name=\"Interval\" displayName=\"Период подписки\" defaultValue=\"00:00:00\">\r\n\t\t\t\t\t\t   <Type valueType=\"System.TimeSpan\" />\r\n\t\t\t\t\t\t   </Property>\r\n\t\t\t\t\t\t   <Property standartKind=\"IsWriteable\" displayName=\"Запись разреш.\" defaultValue=\"false\" isReadOnly=\"true\" isRuntime=\"false\">\r\n\t\t\t\t\t\t   <Type valueType=\"System.Boolean\" />\r\n\t\t\t\t\t\t   </Property>\r\n\t\t\t\t\t\t   <Property standartKind=\"ValueType\" displayName=\"Тип данных\" defaultValue=\"###SYS_VALUE_TYPE###\" isReadOnly=\"true\" isRuntime=\"false\">\r\n\t\t\t\t\t\t   <Type valueType=\"System.String\" />\r\n\t\t\t\t\t\t   </Property>\t\r\n\t\t\t\t\t\t   </Element>\r\n";
                // The format string is only "{0}", so the template text is taken as it is. Braces
                // inside the argument would not be parsed.
                itemResurs = String.Format("{0}", itemTemplate);
                itemResurs = itemResurs.Replace("###PATH###", pPath);
                itemResurs = itemResurs.Replace("###GROUP_TYPE###", var_type);
                itemResurs = itemResurs.Replace("###NO###", nasosNo);
                // Gives an item kind such as
                // DriverItem___AllVariables.Record.Current.NasosSost.1.ToutResurs.
                itemResurs = itemResurs.Replace("###ITEM_TYPE###", "ToutResurs");
                itemResurs = itemResurs.Replace("###ITEM_NAME###", "tресурс");
                itemResurs = itemResurs.Replace("###IS_ARCH###", isArch);
                itemResurs = itemResurs.Replace("###SYS_VALUE_TYPE###", "System.UInt32");
                // ToutResurs is the first item of each pump.
                strCreateAllVariables_CurrentRecord_NasosSost_ = strCreateAllVariables_CurrentRecord_NasosSost_ + itemResurs;

                result = String.Format("{0}", itemTemplate);
                result = result.Replace("###PATH###", pPath);
                result = result.Replace("###GROUP_TYPE###", var_type);
                result = result.Replace("###NO###", nasosNo);
                // The second item of each pump.
                result = result.Replace("###ITEM_TYPE###", "ToutAvarNasos");
                result = result.Replace("###ITEM_NAME###", "tавар");
                result = result.Replace("###IS_ARCH###", isArch);
                result = result.Replace("###SYS_VALUE_TYPE###", "System.UInt32");
                strCreateAllVariables_CurrentRecord_NasosSost_ = strCreateAllVariables_CurrentRecord_NasosSost_ + result;

                strCreateAllVariables_CurrentRecord_NasosSost = String.Format("{0}", itemTemplate);
                strCreateAllVariables_CurrentRecord_NasosSost = strCreateAllVariables_CurrentRecord_NasosSost.Replace("###PATH###", pPath);
                strCreateAllVariables_CurrentRecord_NasosSost = strCreateAllVariables_CurrentRecord_NasosSost.Replace("###GROUP_TYPE###", var_type);
                strCreateAllVariables_CurrentRecord_NasosSost = strCreateAllVariables_CurrentRecord_NasosSost.Replace("###NO###", nasosNo);
                // The third item of each pump.
                strCreateAllVariables_CurrentRecord_NasosSost = strCreateAllVariables_CurrentRecord_NasosSost.Replace("###ITEM_TYPE###", "Purpose");
                strCreateAllVariables_CurrentRecord_NasosSost = strCreateAllVariables_CurrentRecord_NasosSost.Replace("###ITEM_NAME###", "Назнач.");
                strCreateAllVariables_CurrentRecord_NasosSost = strCreateAllVariables_CurrentRecord_NasosSost.Replace("###IS_ARCH###", isArch);
                strCreateAllVariables_CurrentRecord_NasosSost = strCreateAllVariables_CurrentRecord_NasosSost.Replace("###SYS_VALUE_TYPE###", "System.UInt32");
                strCreateAllVariables_CurrentRecord_NasosSost_ = strCreateAllVariables_CurrentRecord_NasosSost_ + strCreateAllVariables_CurrentRecord_NasosSost;

                // Cleared and refilled from the template, so nothing from the Purpose item carries
                // over.
                strCreateAllVariables_CurrentRecord_NasosSost = null;
                strCreateAllVariables_CurrentRecord_NasosSost = String.Format("{0}", itemTemplate);
                strCreateAllVariables_CurrentRecord_NasosSost = strCreateAllVariables_CurrentRecord_NasosSost.Replace("###PATH###", pPath);
                strCreateAllVariables_CurrentRecord_NasosSost = strCreateAllVariables_CurrentRecord_NasosSost.Replace("###GROUP_TYPE###", var_type);
                strCreateAllVariables_CurrentRecord_NasosSost = strCreateAllVariables_CurrentRecord_NasosSost.Replace("###NO###", nasosNo);
                // The fourth item of each pump.
                strCreateAllVariables_CurrentRecord_NasosSost = strCreateAllVariables_CurrentRecord_NasosSost.Replace("###ITEM_TYPE###", "SostZadw");
                strCreateAllVariables_CurrentRecord_NasosSost = strCreateAllVariables_CurrentRecord_NasosSost.Replace("###ITEM_NAME###", "Сост.задв.");
                strCreateAllVariables_CurrentRecord_NasosSost = strCreateAllVariables_CurrentRecord_NasosSost.Replace("###IS_ARCH###", isArch);
                strCreateAllVariables_CurrentRecord_NasosSost = strCreateAllVariables_CurrentRecord_NasosSost.Replace("###SYS_VALUE_TYPE###", "System.UInt32");
                strCreateAllVariables_CurrentRecord_NasosSost_ = strCreateAllVariables_CurrentRecord_NasosSost_ + strCreateAllVariables_CurrentRecord_NasosSost;

                // Cleared again before the last item is built.
                strCreateAllVariables_CurrentRecord_NasosSost = null;
                strCreateAllVariables_CurrentRecord_NasosSost = String.Format("{0}", itemTemplate);
                strCreateAllVariables_CurrentRecord_NasosSost = strCreateAllVariables_CurrentRecord_NasosSost.Replace("###PATH###", pPath);
                strCreateAllVariables_CurrentRecord_NasosSost = strCreateAllVariables_CurrentRecord_NasosSost.Replace("###GROUP_TYPE###", var_type);
                strCreateAllVariables_CurrentRecord_NasosSost = strCreateAllVariables_CurrentRecord_NasosSost.Replace("###NO###", nasosNo);
                // The fifth and last item of the pump.
                strCreateAllVariables_CurrentRecord_NasosSost = strCreateAllVariables_CurrentRecord_NasosSost.Replace("###ITEM_TYPE###", "SostZadwAfter");
                strCreateAllVariables_CurrentRecord_NasosSost = strCreateAllVariables_CurrentRecord_NasosSost.Replace("###ITEM_NAME###", "Сост.задв.после");
                strCreateAllVariables_CurrentRecord_NasosSost = strCreateAllVariables_CurrentRecord_NasosSost.Replace("###IS_ARCH###", isArch);
                strCreateAllVariables_CurrentRecord_NasosSost = strCreateAllVariables_CurrentRecord_NasosSost.Replace("###SYS_VALUE_TYPE###", "System.UInt32");
                strCreateAllVariables_CurrentRecord_NasosSost_ = strCreateAllVariables_CurrentRecord_NasosSost_ + strCreateAllVariables_CurrentRecord_NasosSost;

                // Closes the pump subgroup on every pass. The outer group is closed once after the
                // loop.
                strCreateAllVariables_CurrentRecord_NasosSost_ = strCreateAllVariables_CurrentRecord_NasosSost_ + "</Element>"
                                                               + "\r\n";
            }
            // Closes the outer NasosSost group after both pumps.
            strCreateAllVariables_CurrentRecord_NasosSost_ = strCreateAllVariables_CurrentRecord_NasosSost_ + "</Element>"
                                                           + "\r\n";
            // The finished group is copied through a further local into result.
            strCreateAllVariables_CurrentRecord_NasosSost______ = strCreateAllVariables_CurrentRecord_NasosSost_;
            result = strCreateAllVariables_CurrentRecord_NasosSost______;

            return result;
        }


        /// <summary>
        /// Emits a single System.UInt32 item with kind and name "1". Raising the loop bound adds
        /// more items numbered from 1.
        /// </summary>
        public string CreateAllVariables_CurrentRecord_NasosGrSost(string pPath, int isArchive)
        {
            string result;
            string var_type;
            string var_name;
            string isArch;
            int i;
            // Holds the 1-based number used as both kind segment and display name.
            string strCreateAllVariables_CurrentRecord_NasosGrSost = null;

            string strCreateAllVariables_CurrentRecord_NasosGrSost_ = null;
            string strCreateAllVariables_CurrentRecord_NasosGrSost__ = null;

            strCreateAllVariables_CurrentRecord_NasosGrSost__ = null;
            result = null;
            strCreateAllVariables_CurrentRecord_NasosGrSost = null;
            i = 0;

            // Starts empty so the opening tag comes first.
            strCreateAllVariables_CurrentRecord_NasosGrSost_ = "";
            // Serves as the group kind suffix and the middle segment of the item kind.
            var_type = "NasosGrSost";
            var_name = "Сост.насосн.групп";
            if (0 != isArchive)
            {
                isArch = "true";
            }
            else
            {
                isArch = "false";
            }

            // Group template, filled with path, type and name below.
            strCreateAllVariables_CurrentRecord_NasosGrSost__ = "<Element category=\"Group\" kind=\"Group___###PATH###.###GROUP_TYPE###\" displayName=\"###GROUP_NAME###\">"
                                                              + "\r\n";
            strCreateAllVariables_CurrentRecord_NasosGrSost__ = strCreateAllVariables_CurrentRecord_NasosGrSost__.Replace("###PATH###", pPath);
            strCreateAllVariables_CurrentRecord_NasosGrSost__ = strCreateAllVariables_CurrentRecord_NasosGrSost__.Replace("###GROUP_TYPE###", var_type);
            // For pPath AllVariables.Record.Current the kind becomes
            // Group___AllVariables.Record.Current.NasosGrSost.
            strCreateAllVariables_CurrentRecord_NasosGrSost__ = strCreateAllVariables_CurrentRecord_NasosGrSost__.Replace("###GROUP_NAME###", var_name);
            strCreateAllVariables_CurrentRecord_NasosGrSost_ = strCreateAllVariables_CurrentRecord_NasosGrSost_ + strCreateAllVariables_CurrentRecord_NasosGrSost__;

            // One pass, i = 0.
            for (i = 0; i < 1; i++)
            {
                result = "\t\t\t\t\t\t   <Element category=\"DriverItem\" kind=\"DriverItem___###PATH###.###GROUP_TYPE###.###ITEM_TYPE###\" displayName=\"###ITEM_NAME###\" isArchive=\"###IS_ARCH###\">\r\n\t\t\t\t\t\t   <Property name=\"Interval\" displayName=\"Период подписки\" defaultValue=\"00:00:00\">\r\n\t\t\t\t\t\t   <Type valueType=\"System.TimeSpan\" />\r\n\t\t\t\t\t\t   </Property>\r\n\t\t\t\t\t\t   <Property standartKind=\"IsWriteable\" displayName=\"Запись разреш.\" defaultValue=\"false\" isReadOnly=\"true\" isRuntime=\"false\">\r\n\t\t\t\t\t\t   <Type valueType=\"System.Boolean\" />\r\n\t\t\t\t\t\t   </Property>\r\n\t\t\t\t\t\t   <Property standartKind=\"ValueType\" displayName=\"Тип данных\" defaultValue=\"###SYS_VALUE_TYPE###\" isReadOnly=\"true\" isRuntime=\"false\">\r\n\t\t\t\t\t\t   <Type valueType=\"System.String\" />\r\n\t\t\t\t\t\t   </Property>\t\r\n\t\t\t\t\t\t   </Element>\r\n";
                // The only number produced is "1".
                strCreateAllVariables_CurrentRecord_NasosGrSost = String.Format("{0}", i + 1);
                result = result.Replace("###PATH###", pPath);
                result = result.Replace("###GROUP_TYPE###", var_type);
                result = result.Replace("###ITEM_TYPE###", strCreateAllVariables_CurrentRecord_NasosGrSost);
                result = result.Replace("###ITEM_NAME###", strCreateAllVariables_CurrentRecord_NasosGrSost);
                result = result.Replace("###IS_ARCH###", isArch);
                // The single item is a UInt32.
                result = result.Replace("###SYS_VALUE_TYPE###", "System.UInt32");

                // Appended after the opening tag, inside the group.
                strCreateAllVariables_CurrentRecord_NasosGrSost_ = strCreateAllVariables_CurrentRecord_NasosGrSost_ + result;
            }
            // Closes the NasosGrSost group, which is the last group of every record.
            strCreateAllVariables_CurrentRecord_NasosGrSost_ = strCreateAllVariables_CurrentRecord_NasosGrSost_ + "</Element>"
                                                             + "\r\n";
            result = strCreateAllVariables_CurrentRecord_NasosGrSost_;

            return result;
        }

        /// <summary>
        /// Emits the single Text item of the change log as a System.String. isAchive is fixed at 1,
        /// so the item is always an archive item. The path is written out here and must match the
        /// wrapper kind Group___AllVariables.Record.ArchiveChangeBD set up in CreateAllVariables.
        /// </summary>
        public string CreateAllVariables_ArchiveChangeBDRecord(string pSrc)
        {
            // Holds pSrc after the marker has been replaced.
            string result1;
            // Collects the item text that goes in place of the marker.
            string strCreateAllVariables_ArchiveChangeBDRecord = null;
            // Holds the full record path, not just a type segment.
            string var_type;
            // Fixed at 1, so the test below always yields "true".
            int isAchive = 1;

            string result;

            result1 = null;

            // Starts empty, and only one item is appended.
            strCreateAllVariables_ArchiveChangeBDRecord = "";
            var_type = "AllVariables.Record.ArchiveChangeBD";
            // Item template whose kind ends in ".Text" and whose displayName is "Запись". Only
            // path, flag and value type are placeholders.
            result = "\t\t\t\t\t   <Element category=\"DriverItem\" kind=\"DriverItem___###PATH###.Text\" "
                      + "displayName=\"Запись\" isArchive=\"###IS_ARCH###\">\r\n\t\t\t\t\t   <Property name=\"Interval\" "
                      + "displayName=\"Период подписки\" defaultValue=\"00:00:00\">\r\n\t\t\t\t\t   <Type valueType=\"System.TimeSpan\" />\r\n\t\t\t\t\t   "
                      + "</Property>\r\n\t\t\t\t\t   <Property standartKind=\"IsWriteable\" displayName=\"Запись разреш.\" defaultValue=\"false\" "
                      + "isReadOnly=\"true\" isRuntime=\"false\">\r\n\t\t\t\t\t   <Type valueType=\"System.Boolean\" />\r\n\t\t\t\t\t   </Property>\r\n\t\t\t\t\t   "
                      + "<Property standartKind=\"ValueType\" displayName=\"Тип данных\" defaultValue=\"###SYS_VALUE_TYPE###\" isReadOnly=\"true\" isRuntime=\"false\">\r\n\t\t\t\t\t   "
                      + "<Type valueType=\"System.String\" />\r\n\t\t\t\t\t   </Property>\t\r\n\t\t\t\t\t   </Element>\r\n";
            // The kind becomes DriverItem___AllVariables.Record.ArchiveChangeBD.Text.
            result = result.Replace("###PATH###", var_type);
            if (0 != isAchive)
            {
                result = result.Replace("###IS_ARCH###", "true");
            }
            else
            {
                result = result.Replace("###IS_ARCH###", "false");
            }
            // The Text item holds a string value.
            result = result.Replace("###SYS_VALUE_TYPE###", "System.String");
            // Only this one item is inserted. No group is opened here, because the caller's
            // wrapper supplies it.
            strCreateAllVariables_ArchiveChangeBDRecord = strCreateAllVariables_ArchiveChangeBDRecord + result;

            // This marker is written out here rather than passed in. It must equal the inner
            // marker put into the change-log wrapper in CreateAllVariables.
            pSrc = pSrc.Replace("<!--***AllVariables_ArchiveChangeBD***-->", strCreateAllVariables_ArchiveChangeBDRecord);
            // Reassigning pSrc changes only the local reference. The caller's string is unchanged
            // and gets the new text only from the return value.
            result1 = pSrc;

            return result1;
        }


        /// <summary>
        /// Emits the single Text item of the admin event log as a System.String, always flagged as
        /// an archive item. The path must match the wrapper kind
        /// Group___AllVariables.Record.ArchiveAdminEvent.
        /// </summary>
        public string CreateAllVariables_ArchiveAdminEventRecord(string pSrc)
        {
            // Holds pSrc after the marker has been replaced.
            string result1;
            // Collects the item text that goes in place of the marker.
            string strCreateAllVariables_ArchiveAdminEventRecord = null;
            // Holds the full record path, not just a type segment.
            string var_type;
            // Fixed at 1, so the test below always yields "true".
            int isAchive = 1;

            string result;

            result1 = null;

            // Starts empty, and only one item is appended.
            strCreateAllVariables_ArchiveAdminEventRecord = "";
            var_type = "AllVariables.Record.ArchiveAdminEvent";
            // Same ".Text" item template as the change log, with displayName "Запись".
            result = "\t\t\t\t\t   <Element category=\"DriverItem\" kind=\"DriverItem___###PATH###.Text\" "
                      + "displayName=\"Запись\" isArchive=\"###IS_ARCH###\">\r\n\t\t\t\t\t   <Property name=\"Interval\" "
                      + "displayName=\"Период подписки\" defaultValue=\"00:00:00\">\r\n\t\t\t\t\t   <Type valueType=\"System.TimeSpan\" />\r\n\t\t\t\t\t   "
                      + "</Property>\r\n\t\t\t\t\t   <Property standartKind=\"IsWriteable\" displayName=\"Запись разреш.\" defaultValue=\"false\" "
                      + "isReadOnly=\"true\" isRuntime=\"false\">\r\n\t\t\t\t\t   <Type valueType=\"System.Boolean\" />\r\n\t\t\t\t\t   </Property>\r\n\t\t\t\t\t   "
                      + "<Property standartKind=\"ValueType\" displayName=\"Тип данных\" defaultValue=\"###SYS_VALUE_TYPE###\" isReadOnly=\"true\" isRuntime=\"false\">\r\n\t\t\t\t\t   "
                      + "<Type valueType=\"System.String\" />\r\n\t\t\t\t\t   </Property>\t\r\n\t\t\t\t\t   </Element>\r\n";
            // The kind becomes DriverItem___AllVariables.Record.ArchiveAdminEvent.Text.
            result = result.Replace("###PATH###", var_type);
            if (0 != isAchive)
            {
                result = result.Replace("###IS_ARCH###", "true");
            }
            else
            {
                result = result.Replace("###IS_ARCH###", "false");
            }
            // The Text item holds a string value.
            result = result.Replace("###SYS_VALUE_TYPE###", "System.String");
            // Only this one item is inserted. The caller's wrapper supplies the enclosing group.
            strCreateAllVariables_ArchiveAdminEventRecord = strCreateAllVariables_ArchiveAdminEventRecord + result;

            // This must equal the inner marker put into the admin-log wrapper in
            // CreateAllVariables.
            pSrc = pSrc.Replace("<!--***AllVariables_ArchiveAdminEvent***-->", strCreateAllVariables_ArchiveAdminEventRecord);
            // The caller sees the change only through the return value.
            result1 = pSrc;

            return result1;
        }


        /// <summary>
        /// Builds ten file groups, "Файл 1" to "Файл 10", each with kind
        /// Group___AllVariables.Record.ArchiveNs.N. Each group holds a complete record with the
        /// archive flag set. EnableNsBits is passed unchanged to every file, so all ten either have
        /// the situation bits or none do.
        /// </summary>
        public string CreateAllVariables_ArchiveNs(string pSrc, string pReplaceStr, int EnableNsBits)
        {
            // Holds pSrc after the marker has been replaced.
            string result;

            // Holds each file group's opening tag, then that file's record tree.
            string strCreateAllVariables_ArchiveNs = null;
            // Collects the ten file groups.
            string strCreateAllVariables_ArchiveNs_ = null;
            int i;
            // File display name.
            string str;
            // Record type passed to the record builder.
            string str__;
            // Full path used in the file group's kind.
            string str___;

            strCreateAllVariables_ArchiveNs = null;
            str__ = null;
            result = null;
            str = null;
            str___ = null;
            i = 0;

            // Starts empty so the first file group opens the text.
            strCreateAllVariables_ArchiveNs_ = "";

            // Ten files, with i from 0 to 9, numbered 1 to 10.
            for (i = 0; i < 10; i++)
            {

                // File group template. The path and name placeholders are filled next.
                strCreateAllVariables_ArchiveNs = "<Element category=\"Group\" kind=\"Group___###PATH###\" displayName=\"###NAME###\">"
                                                + "\r\n";

                // For i = 0 this gives AllVariables.Record.ArchiveNs.1.
                str___ = String.Format("AllVariables.Record.ArchiveNs.{0}", i + 1);
                // For i = 9 this gives "Файл 10".
                str = String.Format("Файл {0}", i + 1);
                // CreateAllVariables_CurrentRecord puts AllVariables.Record. in front of this
                // record type, so the items land under the same path as their file group. For i =
                // 2 the group is Group___AllVariables.Record.ArchiveNs.3 and an item is
                // DriverItem___AllVariables.Record.ArchiveNs.3.Chrono.1.
                str__ = String.Format("ArchiveNs.{0}", i + 1);

                strCreateAllVariables_ArchiveNs = strCreateAllVariables_ArchiveNs.Replace("###PATH###", str___);
                // The group's kind carries the full path and its displayName carries the file
                // name.
                strCreateAllVariables_ArchiveNs = strCreateAllVariables_ArchiveNs.Replace("###NAME###", str);

                // The file group opens before its record.
                strCreateAllVariables_ArchiveNs_ = strCreateAllVariables_ArchiveNs_ + strCreateAllVariables_ArchiveNs;

                strCreateAllVariables_ArchiveNs = null;
                // The seed is only the marker, so the Replace inside
                // CreateAllVariables_CurrentRecord returns exactly the record tree with nothing
                // around it. This works only while no generated record text contains "###ARCH###".
                strCreateAllVariables_ArchiveNs = "###ARCH###";
                // isArchive is 1 for every file, so all 9490 or 26290 items here carry
                // isArchive="true".
                strCreateAllVariables_ArchiveNs = CreateAllVariables_CurrentRecord(strCreateAllVariables_ArchiveNs, str__, 1,
                                                "###ARCH###", EnableNsBits);
                // The record tree is appended inside the open file group.
                strCreateAllVariables_ArchiveNs_ = strCreateAllVariables_ArchiveNs_ + strCreateAllVariables_ArchiveNs;

                // Closes the file group opened above. The record tree ends with its own closed
                // groups, so this tag belongs to the file group.
                strCreateAllVariables_ArchiveNs_ = strCreateAllVariables_ArchiveNs_ + "</Element>"
                                                 + "\r\n";
            }

            // Holds all ten file groups, in order 1 to 10.
            strCreateAllVariables_ArchiveNs = strCreateAllVariables_ArchiveNs_;

            // Every occurrence of pReplaceStr gets the same ten groups. If the marker is absent,
            // pSrc is returned unchanged.
            pSrc = pSrc.Replace(pReplaceStr, strCreateAllVariables_ArchiveNs);
            result = pSrc;

            // Returns the whole of pSrc with the file groups inserted.
            return result;
        }


        /// <summary>
        /// Passes the pointer and the number straight to Module1.FormStrNameNs_264. The caller owns
        /// the buffer and must keep it fixed or stack-allocated for the duration of the call.
        /// </summary>
        public unsafe void FormStrNameNs(sbyte *ptrStr, UInt16 Num)
        {
            // The method is unsafe only because it takes a raw sbyte pointer. ptrStr and Num reach
            // Module1.FormStrNameNs_264 unchanged, and nothing is returned.
            Module1.FormStrNameNs_264(ptrStr, Num);
        }
    }
}
