using System;
using InSAT.OPC;
using Globals;
using PeripheryModule;
// Every Specon device numbers its manual-manage items as the SK-321 does.
using MANUAL_MANAGE_TYPE = Syroto.MANUAL_MANAGE_TYPE;

namespace SpeconDevice
{
    /// <summary>
    /// A CSpeconDeviceImage with manual manage (SK-124, SK-244), kept as the SK-321 keeps it: the
    /// staged command, its values, and the command sent through the map's m_ManualManage block.
    /// </summary>
    public abstract class CSpeconDeviceManualManage<TAll> : CSpeconDeviceImage<TAll> where TAll : unmanaged
    {
        public Syroto.CManualManage m_pManualManage = new Syroto.CManualManage();
        public COPCValueArray[] m_pManualManageValues = new COPCValueArray[(int)MANUAL_MANAGE_TYPE.SIZE];

        protected CSpeconDeviceManualManage(CModbusManager.TIOParameters pIo) : base(pIo)
        {
            for (int i = 0; i < m_pManualManageValues.Length; i++)
                m_pManualManageValues[i] = new COPCValueArray(1);
        }

        /// <summary>
        /// Stages a written manual-manage item (IsManualManage: the item is one): -1 taken, 1 taken
        /// and the command is due to be sent (Exe); 0 refused: any other item, a mechanism type
        /// from 16 or a command from 7 (logged), or no link (not logged).
        /// </summary>
        protected int PrepareManualManage(object write_value, bool IsManualManage, int iType)
        {
            if (m_pIoParameters.m_IsConnected.m_Value == 0)
                return 0;
            Syroto.CManualManage m = m_pManualManage;
            int res = 0;
            switch (IsManualManage ? (MANUAL_MANAGE_TYPE)iType : MANUAL_MANAGE_TYPE.SIZE)
            {
                case MANUAL_MANAGE_TYPE.MECH_TYPE:
                    uint type = Convert.ToUInt32(write_value);
                    if (type < 16) { m.m_MechType = type; res = -1; }
                    break;
                case MANUAL_MANAGE_TYPE.MECH_NO: m.m_MechNo = Convert.ToUInt32(write_value); res = -1; break;
                case MANUAL_MANAGE_TYPE.CMD:
                    uint cmd = Convert.ToUInt32(write_value);
                    if (cmd < 7) { m.m_Cmd = cmd; res = -1; }
                    break;
                case MANUAL_MANAGE_TYPE.TOUT: m.m_Tout = Convert.ToSingle(write_value); res = -1; break;
                case MANUAL_MANAGE_TYPE.EXE: m.m_Exe = Convert.ToUInt32(write_value); res = 1; break;
            }
            if (res == 0)
                CGlobals.AddLogMessage("Запрос на запись отклонен. Запись в устройство не производилась!", m_pIoParameters.m_pService);
            return Known(res, m_pManualManageValues);
        }

        public OpcValue GetOpcValueByItem4ManualManage(int iType, int ItemNumber, string pKind)
        {
            CCalcOpcValueParam param = new CCalcOpcValueParam { m_iType = iType, m_ItemNumber = ItemNumber, m_pKind = pKind, m_pOPCValueArray = m_pManualManageValues };
            return GetOpcValueByItem(param, CalcOpcValueByItem4ManualManage);
        }

        /// <summary>The staged value (Result: the device's last answer); without a link empty (0, "") and BAD_COMM_FAILURE.</summary>
        public OpcValue CalcOpcValueByItem4ManualManage(CCalcOpcValueParam pParam)
        {
            Syroto.CManualManage m = m_pManualManage;
            object[] values = { m.m_MechType, m.m_MechNo, m.m_Cmd, m.m_Tout, m.m_Exe, m.m_Result };
            return RecordValue(values[pParam.m_iType], m_pIoParameters.m_IsConnected.m_Value != 0);
        }

        /// <summary>
        /// Sends the manual-manage command (mechanism type and number, command, time, execute) and
        /// takes the device's answer as its Result.
        /// </summary>
        public int WriteManualManage()
        {
            Syroto.CManualManage m = m_pManualManage;
            return Known(WriteCommandBlock(Map.m_ManualManage, ref m.m_Result, m.m_MechType, m.m_MechNo, m.m_Cmd, m.m_Tout, m.m_Exe),
                m_pManualManageValues);
        }
    }
}
