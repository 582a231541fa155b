using System;
using InSAT.OPC;
using Globals;
using SpeconDevice;

namespace TalleRex
{
    /// <summary>
    /// СПЕКОН СК-411. Nothing states a memory of its own; it has the SK-601's commands (manual
    /// manage, start/stop, parameters) and its description generator writes the SK-601's record
    /// sizes, its valves (Valve, 11) being the SK-601's Clapper group, its gates (Latch, 22) the
    /// SK-601's Valve group and its SostReg (4) the SK-601's. So its memory is the SK-601's: the
    /// same image, map (CJalvivia.s_Map), record, banks, value groups and command blocks; all of
    /// it, reads, decoding and writes included, is CJalvivia's. Its own are the driver's source
    /// names (in CJalvivia's order) and its RECORD groups after COMMON, which are those SK-601 groups.
    /// </summary>
    public unsafe class CTalleRex : Jalvivia.CJalvivia
    {
        public CTalleRex(CModbusManager.TIOParameters pIo) : base(pIo)
        {
        }

        /// <summary>The SK-601 group (ObtaTro.RECORD) that holds a group of its RECORD.</summary>
        private static int Sk601Group(int iType)
        {
            switch ((RECORD)iType)
            {
                case RECORD.SOST_VALVE: return (int)ObtaTro.RECORD.SOST_CLAPPER;
                case RECORD.SOST_LATCH: return (int)ObtaTro.RECORD.SOST_VALVE;
                case RECORD.SOST_REG: return (int)ObtaTro.RECORD.SOST_REG;
                default: return iType;
            }
        }

        public new OpcValue GetOpcValueByItem4CurrentRecord(int iType, int ItemNumber, string pKind)
        {
            return base.GetOpcValueByItem4CurrentRecord(Sk601Group(iType), ItemNumber, pKind);
        }

        protected override OpcValue CalcOpcValueByItem4Archive(THDAParams p, byte* pRecord)
        {
            THDAParams sk601 = new THDAParams { m_ArchType = p.m_ArchType, m_iType = Sk601Group(p.m_iType), m_ItemNumber = p.m_ItemNumber, m_pKind = p.m_pKind };
            return base.CalcOpcValueByItem4Archive(sk601, pRecord);
        }

        public int PrepareAndControlWriteItem(object write_value, BIG_SOURCE_NAME bigSourceName, int iType, int ItemNumber, string pKind)
        {
            return PrepareAndControlWriteItem(write_value, (ObtaTro.BIG_SOURCE_NAME)bigSourceName, iType, ItemNumber, pKind);
        }

        public int CopyStructsByType(BIG_SOURCE_NAME bigSourceName)
        {
            return CopyStructsByType((ObtaTro.BIG_SOURCE_NAME)bigSourceName);
        }
    }
}
