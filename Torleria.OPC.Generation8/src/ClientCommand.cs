/*
 * Holds one client request against a driver item: a direct read or write, an advise or a history
 * read. With it go the answer object to report to, the value to write, the result code, ready and
 * cancelled flags, and the counters and times used while history values are collected into
 * _OPC_HDA_Values. The constructor leaves the type at _Size, the result at E_FAIL, and every
 * answer and the write value null.
 */
using System;
using System.Collections;
using InSAT.MasterOpc.Common;
using InSAT.WinApi;

namespace Torleria.OPC.Generation8
{
    internal class ClientCommand
    {
        /// <summary>
        /// _Size comes after the real kinds and serves as the initial type until a caller picks
        /// one.
        /// </summary>
        public enum TType
        {
            DirectWrite,
            DirectRead,
            Advise,
            HistoryRead,
            _Size
        }

        public TType _type;
        public DateTime _startTime;
        public DateTime _endTime;
        public IReadAnswer _reading_answer;
        public IHistorianReadAnswer _history_read_answer;
        public IHistoricAdviseAnswer _advise_answer;
        public IWriteAnswer _writing_answer;
        public Object _writing_value;
        /// <summary>
        /// Код результата
        /// </summary>
        public int _result_code;
        public bool _is_ready;
        public bool _is_cancelled;
        public ItemAttributes _iAttr;
        public ArrayList _OPC_HDA_Values;
        public Int32 _IsHDAMandatoryFinished;
        public Int32 _LastHDAIdxOfRec;
        public Int32 _IsAdvisingNow;
        public DateTime _LastHDATime;
        public Int32 _LastUpdateValCnt;
        /// <summary>
        /// The archive, record and file of this request and of the one before it (the SK-321RTP's
        /// history path compares them); nothing records them yet, so there is no request before.
        /// </summary>
        public Int32 _arcType, _rec, _file;
        public TRequest _LastRequest;
        public class TRequest
        {
            public Int32 _ArcType, _Rec, _File;
        }
        public ClientCommand(ItemAttributes iAttr)
        {
            _iAttr = iAttr;
            _reading_answer = null;
            _type = TType._Size;
            // Both times start at the same moment, so the range stays empty until a caller sets
            // it.
            _startTime = DateTime.Now;
            _endTime = DateTime.Now;
            _history_read_answer = null;
            _advise_answer = null;
            _writing_answer = null;
            _writing_value = null;
            _result_code = (int)OPCError.E_FAIL;
            _is_ready = false;
            _is_cancelled = false;
            _OPC_HDA_Values = new ArrayList();
            _IsHDAMandatoryFinished = 0;
            _LastHDAIdxOfRec = 0;
            _IsAdvisingNow = 0;
            // new DateTime(0) is DateTime.MinValue, earlier than any real sample time.
            _LastHDATime = new DateTime(0);
            _LastUpdateValCnt = -1;
        }
    }
}
