using System;
using InSAT.OPC;
using Globals;
using PeripheryModule;

namespace SpeconDevice
{
    /// <summary>
    /// A CSpeconDeviceImage with the manual-manage command (items MechType, MechNo, Cmd, Tout, Exe,
    /// Result in the order of every MANUAL_MANAGE_TYPE), sent by the base's WriteManualManage as
    /// the SK-321 sends it.
    /// </summary>
    public abstract class CSpeconDeviceManualManage<TAll> : CSpeconDeviceImage<TAll> where TAll : unmanaged
    {
        protected CSpeconDeviceManualManage(CModbusManager.TIOParameters pIo) : base(pIo)
        {
            m_pManualManage = new Syroto.CManualManage();
            m_pManualManageValues = new[] { new COPCValueArray(1), new COPCValueArray(1), new COPCValueArray(1),
                                            new COPCValueArray(1), new COPCValueArray(1), new COPCValueArray(1) };
        }

        /// <summary>
        /// Keeps a manual-manage field's new value: 1 for Exe (the command is to be sent), -1 for
        /// the others (nothing to send); 0 while the link is down.
        /// </summary>
        protected int PrepareManualManage(object write_value, int iType)
        {
            if (m_pIoParameters.m_IsConnected.m_Value == 0)
                return 0;
            Syroto.CManualManage m = m_pManualManage;
            switch (iType)
            {
                case 0: m.m_MechType = Convert.ToUInt32(write_value); break;
                case 1: m.m_MechNo = Convert.ToUInt32(write_value); break;
                case 2: m.m_Cmd = Convert.ToUInt32(write_value); break;
                case 3: m.m_Tout = Convert.ToSingle(write_value); break;
                case 4: m.m_Exe = Convert.ToUInt32(write_value); return Known(1, m_pManualManageValues);
                default: return PrepareAndControlWriteItem(write_value, null, iType, 0, "");
            }
            return Known(-1, m_pManualManageValues);
        }

        public OpcValue GetOpcValueByItem4ManualManage(int iType, int ItemNumber, string pKind)
        {
            CCalcOpcValueParam param = new CCalcOpcValueParam { m_iType = iType, m_ItemNumber = ItemNumber, m_pKind = pKind, m_pOPCValueArray = m_pManualManageValues };
            return GetOpcValueByItem(param, CalcOpcValueByItem4ManualManage);
        }

        /// <summary>The field's value as last written or answered; without the link empty and BAD_COMM_FAILURE.</summary>
        public OpcValue CalcOpcValueByItem4ManualManage(CCalcOpcValueParam pParam)
        {
            Syroto.CManualManage m = m_pManualManage;
            object[] values = { m.m_MechType, m.m_MechNo, m.m_Cmd, m.m_Tout, m.m_Exe, m.m_Result };
            return RecordValue(values[pParam.m_iType], m_pIoParameters.m_IsConnected.m_Value != 0);
        }
    }
}
