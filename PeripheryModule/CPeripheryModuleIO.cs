using System.Runtime.InteropServices;

/// <summary>The module's memory image, read by byte offset (0x17cc bytes).</summary>
[StructLayout(LayoutKind.Sequential, Size = 0x17cc)]
public struct TAll { }

/// <summary>A secondary-value channel record of the image (80 bytes).</summary>
[StructLayout(LayoutKind.Sequential, Size = 80)]
public struct TSecondValMeasChanel_IM { }

/// <summary>The secondary values: 32 floats, 32 ushorts, 32 doubles (448 bytes).</summary>
[StructLayout(LayoutKind.Sequential, Size = 448)]
public struct TSecondValues { }

namespace PeripheryModule
{
    using Globals;
    using InSAT.OPC;
    using System;

    /// <summary>
    /// The module's exchange. Its Modbus register map is the image itself: register N holds image
    /// bytes 2N, 2N+1 in wire order. Each group is one block of the image, read into
    /// m_pModbusMeasModule and written from m_pModbusMeasModule4Write; its multi-byte fields are
    /// turned between wire and host order by the order flags the device reports (+6 bytes, +7
    /// words; 0 is big endian).
    /// </summary>
    public partial class CPeripheryModule
    {
        /// <summary>
        /// Per BIG_SOURCE_NAME: block offset and size, then (offset, size, count) of each run of
        /// multi-byte fields the code reads. The rest are bytes and strings, which keep their order.
        /// </summary>
        private static readonly int[][] Blocks =
        {
            new[] { 0, 0x38, 0, 2, 3 },                                            // type code, versions, order flags, date, type
            new[] { 0x38, 8, 0x38, 2, 1, 0x3e, 2, 1 },                             // COM port
            new[] { 0x44, 8, 0x44, 2, 4 },                                         // startup, restart cause, status, segment error
            new[] { 0x40, 2, 0x40, 2, 1 },                                         // restart timeout
            new[] { 0x2fc, 0x10 },                                                 // name
            new[] { 0x64c, 0x24 },                                                 // channel modes
            new[] { 0x670, 0xe0, 0x670, 4, 56 },                                   // technological values
            new[] { 0x750, 0xe0, 0x750, 4, 56 },                                   // first values
            new[] { 0x834, 0x20 },                                                 // NS
            new[] { 0x149c, 0x1c0, 0x149c, 4, 32, 0x151c, 2, 32, 0x155c, 8, 32 },  // second values
            new[] { 0x4c, 0x78, 0x70, 2, 3 },                                      // discrete configuration
            new[] { 0xc4, 4, 0xc4, 2, 2 },                                         // timeout multipliers
            new[] { 0xc8, 0x54, 0xd4, 2, 36 },                                     // discrete state
            new[] { 0x164, 0xf6, 0x16e, 2, 36 },                                   // discrete control
            new[] { 0x25c, 0x14, 0x260, 4, 4 }                                     // ШИМ
        };

        /// <summary>Channel records of the second values (their type codes).</summary>
        private static readonly int[] LogicConfigBlock = { 0x870, 0xc24 };

        public unsafe CPeripheryModule(CModbusManager.TIOParameters pIoParameters)
        {
            this.m_pIoParameters = pIoParameters;
            this.m_ModbusManager = new CModbusManager(pIoParameters);
            this.m_pOPCValuesCollection = new COPCValuesCollection();
            this.m_pModbusMeasModule = (TAll*) Module1.@new(0x17cc);
            this.m_pModbusMeasModule4Write = (TAll*) Module1.@new(0x17cc);
            this.Clear();
            this.CopyModbusMeasModule();
        }

        /// <summary>Swaps the listed fields of a block between wire and host order.</summary>
        private unsafe void Reorder(byte* pBlock, int[] block)
        {
            for (int f = 2; f < block.Length; f += 3)
            {
                for (int i = 0; i < block[f + 2]; i++)
                {
                    byte* field = pBlock + block[f] - block[0] + (i * block[f + 1]);
                    for (int w = 0; (w < block[f + 1]) && (*((byte*) this.m_pModbusMeasModule + 6) == 0); w += 2)
                    {
                        CGlobals.ReverseBytes(field + w, 2);
                    }
                    if (*((byte*) this.m_pModbusMeasModule + 7) == 0)
                    {
                        CGlobals.SwapWords(field, (byte) (block[f + 1] / 2));
                    }
                }
            }
        }

        /// <summary>Flags the groups' values for recomputation, as read from the device.</summary>
        private int Updated(params COPCValueArray[][] groups)
        {
            foreach (COPCValueArray[] group in groups)
            {
                foreach (COPCValueArray values in group)
                {
                    values.SetIsMustUpdate(1);
                    values.SetIsUnknown(0);
                }
            }
            return 1;
        }

        /// <summary>Reads a block into the measured image: 1 when done, 0 when the device did not answer.</summary>
        private unsafe int ReadBlock(int[] block)
        {
            byte[] buffer = new byte[block[1]];
            fixed (byte* p = buffer)
            {
                if (this.m_ModbusManager.ReadRegisters((ushort) (block[0] / 2), block[1] / 2, p) == 0)
                {
                    return 0;
                }
                this.Reorder(p, block);
                Module1.memcpy((byte*) this.m_pModbusMeasModule + block[0], p, (uint) block[1]);
            }
            return 1;
        }

        private int Read(BIG_SOURCE_NAME group, COPCValueArray[] values)
        {
            return this.ReadBlock(Blocks[(int) group]) == 0 ? 0 : this.Updated(values);
        }

        /// <summary>Writes a block from the write image.</summary>
        private unsafe int WriteBlock(int[] block)
        {
            byte[] buffer = new byte[block[1]];
            fixed (byte* p = buffer)
            {
                Module1.memcpy(p, (byte*) this.m_pModbusMeasModule4Write + block[0], (uint) block[1]);
                this.Reorder(p, block);
                return this.m_ModbusManager.WriteRegisters((ushort) (block[0] / 2), block[1] / 2, p);
            }
        }

        /// <summary>The order flags come first (single bytes); they rule every conversion.</summary>
        public unsafe int ReadVersionInfo()
        {
            if (this.m_ModbusManager.ReadRegisters(3, 1, (byte*) this.m_pModbusMeasModule + 6) == 0)
            {
                return 0;
            }
            return this.Read(BIG_SOURCE_NAME.DEVICE_INFO, this.m_pOPCValuesCollection.m_pDeviceInfo);
        }

        public int ReadSerialTune_IM()
        {
            if (this.ReadBlock(Blocks[(int) BIG_SOURCE_NAME.COMM_PORT]) == 0)
            {
                return 0;
            }
            this.m_IsBadCrcCommPort = false;
            return this.Updated(this.m_pOPCValuesCollection.m_pCommPort);
        }

        public int ReadDeviceStatus_IM() => this.Read(BIG_SOURCE_NAME.DEVICE_STATUS, this.m_pOPCValuesCollection.m_pDeviceStatus);
        public int ReadWatchDogCtrl_IM() => this.Read(BIG_SOURCE_NAME.WATCH_DOG, this.m_pOPCValuesCollection.m_pWatchDogCtrl);
        public int ReadIdentification_IM() => this.Read(BIG_SOURCE_NAME.IDENTIFICATION, this.m_pOPCValuesCollection.m_pIdentification);
        public int ReadPhysMeans_IM_RAM() => this.Read(BIG_SOURCE_NAME.ANALOG_PART_TUNES, this.m_pOPCValuesCollection.m_pAnalogPartTune);
        public int ReadTechParams_IM() => this.Read(BIG_SOURCE_NAME.ANALOG_PART_TECH_VALUES, this.m_pOPCValuesCollection.m_pAnalogPartTechValues);
        public int ReadFirstVals_IM() => this.Read(BIG_SOURCE_NAME.ANALOG_PART_FIRST_VALUES, this.m_pOPCValuesCollection.m_pAnalogPartFirstValues);
        public int ReadNs_IM() => this.Read(BIG_SOURCE_NAME.ANALOG_PART_NS, this.m_pOPCValuesCollection.m_pAnalogPartNs);
        /// <summary>The channel records hold only the Use items; the values come with ReadSecondVals_IM.</summary>
        public int ReadLogicConfig_IM() => this.ReadBlock(LogicConfigBlock) == 0 ? 0 : this.Updated(new[] { this.m_pOPCValuesCollection.m_pAnalogPartSecondValues[(int) ANALOG_PART_SECOND_VALUE_TYPE.USE] });

        /// <summary>enable_update (1 for a client read, 0 for polling) changes nothing here: the values refresh either way.</summary>
        public int ReadSecondVals_IM(int enable_update) => this.Read(BIG_SOURCE_NAME.ANALOG_PART_SECOND_VALUES, this.m_pOPCValuesCollection.m_pAnalogPartSecondValues);
        public int ReadConfig_IM_Extention() => this.Read(BIG_SOURCE_NAME.DISCRETE_PART_TUNES, this.m_pOPCValuesCollection.m_pDiscretePartTune);
        public int ReadTimeouts_IM_Extention() => this.Read(BIG_SOURCE_NAME.DISCRETE_PART_TIMEOUTS, this.m_pOPCValuesCollection.m_pDiscretePartTimeouts);
        public int ReadReadInfo_IM_Extention() => this.Read(BIG_SOURCE_NAME.DISCRETE_PART_VALUES_READ_STRUCT, this.m_pOPCValuesCollection.m_pDiscretePartReadStruct);
        public int ReadWriteInfo_IM_Extention() => this.Read(BIG_SOURCE_NAME.DISCRETE_PART_VALUES_WRITE_STRUCT, this.m_pOPCValuesCollection.m_pDiscretePartWriteStruct);
        public int ReadShim_IM_Extention() => this.Read(BIG_SOURCE_NAME.DISCRETE_PART_SHIM, this.m_pOPCValuesCollection.m_pDiscretePartShim);

        public int WriteSerialTune_IM() => this.WriteBlock(Blocks[(int) BIG_SOURCE_NAME.COMM_PORT]);
        public int WriteWatchdogTout_IM() => this.WriteBlock(Blocks[(int) BIG_SOURCE_NAME.WATCH_DOG]);
        public int WriteIdentification_IM() => this.WriteBlock(Blocks[(int) BIG_SOURCE_NAME.IDENTIFICATION]);
        public int WriteTimeouts_IM_Extention() => this.WriteBlock(Blocks[(int) BIG_SOURCE_NAME.DISCRETE_PART_TIMEOUTS]);
        public int WriteControl_IM_Extention() => this.WriteBlock(Blocks[(int) BIG_SOURCE_NAME.DISCRETE_PART_VALUES_WRITE_STRUCT]);
        public int WriteShim_IM_Extention() => this.WriteBlock(Blocks[(int) BIG_SOURCE_NAME.DISCRETE_PART_SHIM]);

        /// <summary>The startup status word alone (0x44), which the reset item sets to 0.</summary>
        public int WriteModbusCommandStartup_IM() => this.WriteBlock(new[] { 0x44, 2, 0x44, 2, 1 });

        /// <summary>The write image starts as a copy of what was read.</summary>
        public unsafe void CopyModbusMeasModule()
        {
            Module1.memcpy((void*) this.m_pModbusMeasModule4Write, (void*) this.m_pModbusMeasModule, 0x17cc);
        }

        /// <summary>After a group's write and re-read, its block in the write image takes what was read.</summary>
        public unsafe int CopyStructsByType(BIG_SOURCE_NAME bigSourceName)
        {
            int[] block = Blocks[(int) bigSourceName];
            Module1.memcpy((byte*) this.m_pModbusMeasModule4Write + block[0], (byte*) this.m_pModbusMeasModule + block[0], (uint) block[1]);
            // The control items show the write image.
            return this.Updated(this.m_pOPCValuesCollection.m_pDiscretePartWriteStruct);
        }

        /// <summary>
        /// The six flags are bits 0..5 of the status register (0x48); the words are the segment
        /// error (0x4a), startup cause (0x44), restart cause (0x46) and the register itself. The
        /// reset item is a command and reads 0.
        /// </summary>
        public unsafe InSAT.OPC.OpcValue CalcOpcValueByItem4DeviceStatus(CCalcOpcValueParam pParam)
        {
            object item;
            OpcQuality quality = OpcQuality.Good;
            byte* module = (byte*) this.m_pModbusMeasModule;
            DEVICE_STATUS_TYPE statusType = (DEVICE_STATUS_TYPE) pParam.m_iType;
            if (pParam.m_pOPCValueArray != this.m_pOPCValuesCollection.m_pDeviceStatus)
            {
                CGlobals.ThrowFunction("Ошибка при получении ОРС значения (элемент " + pParam.m_pKind + ")", this.m_pIoParameters.m_pService);
            }
            switch (statusType)
            {
                case DEVICE_STATUS_TYPE.DATA_SEGMENT_ERROR:
                    item = *((ushort*) (module + 0x4a));
                    break;

                case DEVICE_STATUS_TYPE.STATUS_STARTUP:
                    item = *((ushort*) (module + 0x44));
                    break;

                case DEVICE_STATUS_TYPE.STARTUP_ERROR_STATUS:
                    item = *((ushort*) (module + 0x46));
                    break;

                case DEVICE_STATUS_TYPE.STATUS_REGISTER:
                    item = *((ushort*) (module + 0x48));
                    break;

                case DEVICE_STATUS_TYPE.RESET_STATUS_STARTUP:
                    item = (ushort) 0;
                    break;

                default:
                    // GetOpcValueByItem admits only the 11 types, so the rest are the flags.
                    item = ((*((ushort*) (module + 0x48)) >> (int) statusType) & 1) != 0;
                    break;
            }
            if ((pParam.m_pOPCValueArray[pParam.m_iType].m_pOPCValueWithProp[pParam.m_ItemNumber].m_IsUnknown != 0) || (this.m_pIoParameters.m_IsConnected.m_Value == 0))
            {
                item = (item is bool) ? (object) false : (ushort) 0;
                quality = OpcQuality.Bad_CommFailure;
            }
            return new InSAT.OPC.OpcValue(item, quality, DateTime.Now);
        }

        /// <summary>The restart timeout (0x40), in seconds; the only type GetOpcValueByItem admits.</summary>
        public unsafe InSAT.OPC.OpcValue CalcOpcValueByItem4WatchDog(CCalcOpcValueParam pParam)
        {
            if (pParam.m_pOPCValueArray != this.m_pOPCValuesCollection.m_pWatchDogCtrl)
            {
                CGlobals.ThrowFunction("Ошибка при получении ОРС значения (элемент " + pParam.m_pKind + ")", this.m_pIoParameters.m_pService);
            }
            if ((pParam.m_pOPCValueArray[pParam.m_iType].m_pOPCValueWithProp[pParam.m_ItemNumber].m_IsUnknown != 0) || (this.m_pIoParameters.m_IsConnected.m_Value == 0))
            {
                return new InSAT.OPC.OpcValue((ushort) 0, OpcQuality.Bad_CommFailure, DateTime.Now);
            }
            return new InSAT.OPC.OpcValue(*((ushort*) ((byte*) this.m_pModbusMeasModule + 0x40)), OpcQuality.Good, DateTime.Now);
        }
    }
}
