/*
 * Publishes the contents of a Modbus peripheral module as OPC item values and turns OPC writes
 * into changes of a separate write image. A read goes through a GetOpcValueByItem4* wrapper, which
 * binds one cache array of m_pOPCValuesCollection to its Calc method. GetOpcValueByItem then
 * returns the cached value or has that Calc method decode fixed byte offsets of the measured image
 * into a value and a quality. The quality depends on the connection flag, the item's unknown mark,
 * per-channel mode bytes and configured pin counts. A write enters PrepareAndControlWriteItem,
 * which picks a handler by source; the handler converts and range-checks the value, stores it in
 * the write image and returns 0 to refuse. Analog items are numbered in an alternate channel order
 * that FromPhysEnumAltToPhysEnumOld maps back to the order of the device tables, and both images
 * must stay allocated until ReleaseImages frees them on Dispose.
 */
namespace PeripheryModule
{
    using Globals;
    using InSAT.OPC;
    using System;
    using System.Runtime.InteropServices;

    public partial class CPeripheryModule : IDisposable
    {
        /// <summary>
        /// CPeripheryModule holds two unmanaged images of the module. m_pModbusMeasModule holds the
        /// values read from the device and feeds every CalcOpcValueByItem4* method.
        /// m_pModbusMeasModule4Write is the buffer the PrepareAndControlWriteItem_* methods fill.
        /// Every field is reached by a fixed byte offset, so the offsets used here must stay in
        /// step with the layout of TAll. ReleaseImages releases both blocks.
        /// </summary>
        public unsafe TAll* m_pModbusMeasModule;
        /// <summary>
        /// Write image filled by the PrepareAndControlWriteItem_* methods and read back by
        /// CalcOpcValueByItem4DiscretePartWriteStruct.
        /// </summary>
        public unsafe TAll* m_pModbusMeasModule4Write;
        /// <summary>
        /// Used here only to turn the 16-bit code at offset 0 and the string at offset 24 of the
        /// measured image into the text of the STR_DEVICE_TYPE item.
        /// </summary>
        public CModbusManager m_ModbusManager;
        public bool m_IsConnected;
        public int m_IsMayHaveAnalog;
        public int m_IsMayHaveSecondValues;
        /// <summary>
        /// Per-source cache arrays, indexed first by item type and then by item number. Each
        /// GetOpcValueByItem4* wrapper hands one of them to GetOpcValueByItem, and each Calc method
        /// checks that it received the expected one. Clear empties the collection, and the discrete
        /// write handler flags each entry of m_pDiscretePartWriteStruct for recomputation after an
        /// accepted write.
        /// </summary>
        public COPCValuesCollection m_pOPCValuesCollection;
        /// <summary>
        /// Its m_IsConnected.m_Value is the connection flag that the Calc methods test and that
        /// GetOpcValueByItem stores beside each cached value. Its m_pService is passed to each log
        /// and ThrowFunction call in this class, so messages reach the owning service.
        /// </summary>
        private CModbusManager.TIOParameters m_pIoParameters;
        /// <summary>
        /// While true, comm-port items report 0 with Uncertain quality; Clear sets it.
        /// </summary>
        private bool m_IsBadCrcCommPort;

        /// <summary>
        /// Resets the measured image and the OPC value collection. It does not touch the write
        /// image.
        /// </summary>
        public unsafe void Clear()
        {
            // Set before zeroing. While it is true, the four comm-port items report 0 with
            // Uncertain quality instead of the cleared bytes.
            this.m_IsBadCrcCommPort = true;
            // Zeroes the whole 0x17cc-byte measured image. It covers every offset the
            // CalcOpcValueByItem4* methods read; the highest is the double table ending at 0x165c.
            // This also zeroes the pin counts at 0x70, 0x72 and 0x74 and the mode bytes at 0x64c.
            Module1.memset((void*) this.m_pModbusMeasModule, 0, 0x17cc);
            Module1.memset((void*) this.m_pModbusMeasModule, 0, 0x38);
            Module1.memset((void*) ((byte*) this.m_pModbusMeasModule + 0x64c), 0, 0x24);
            Module1.memset((void*) ((byte*) this.m_pModbusMeasModule + 0x48), 0, 4);
            Module1.memset((void*) ((byte*) this.m_pModbusMeasModule + 0x870), 0, 0xc24);
            // Each of the 32 channel records of 80 bytes from 0x870 gets type code 5 in its first
            // byte. The records end at 0x1270. CalcOpcValueByItem4AnalogPartSecondValues shows
            // code 5 as "Не исп." and treats only codes below 5 as used. Left at 0, every channel
            // would show "T" and publish its value as Good.
            for (int i = 0; i < 0x20; i++)
            {
                *((sbyte*) ((byte*) this.m_pModbusMeasModule + 0x870 + (i * 80))) = 5;
            }
            this.m_pOPCValuesCollection.Clear();
        }

        /// <summary>
        /// Frees both unmanaged images and sets the pointers to null. A second call, for example a
        /// repeated Dispose, then does nothing.
        /// </summary>
        private unsafe void ReleaseImages()
        {
            if (this.m_pModbusMeasModule != null)
            {
                Module1.delete((void*) this.m_pModbusMeasModule);
                this.m_pModbusMeasModule = null;
            }
            // The write image is tested on its own, so it is released even when the measured image
            // was already null, and the reverse.
            if (this.m_pModbusMeasModule4Write != null)
            {
                Module1.delete((void*) this.m_pModbusMeasModule4Write);
                this.m_pModbusMeasModule4Write = null;
            }
        }

        /// <summary>
        /// Renumbers channels in blocks of 8: old 0..7 → 8..15, 8..15 → 16..23, 16..23 → 24..31,
        /// 24..31 → 0..7. For example, old 3 → 11 and old 26 → 2. This is the inverse of
        /// FromPhysEnumAltToPhysEnumOld. Input above 0x1f returns 0, which is also the result for
        /// old 24, so 0 alone does not mark a bad input.
        /// </summary>
        public byte FromOldPhysEnumToPhysEnumAlt(byte PhysChanel)
        {
            // A byte cannot be below 0, so the outer test only turns away 32 and above. The four
            // inner ranges then cover 0..31 with no gap, and exactly one of them returns.
            if (!((PhysChanel < 0) || (PhysChanel > 0x1f)))
            {
                if ((PhysChanel >= 0) && (PhysChanel <= 7))
                {
                    // Old 5 becomes 5 + 8 = 13.
                    return (byte) (PhysChanel + 8);
                }
                if ((PhysChanel >= 8) && (PhysChanel <= 15))
                {
                    // Old 10 becomes 10 - 8 + 16 = 18.
                    return (byte) ((PhysChanel - 8) + 0x10);
                }
                if ((PhysChanel >= 0x10) && (PhysChanel <= 0x17))
                {
                    // Old 20 becomes 20 - 16 + 24 = 28.
                    return (byte) ((PhysChanel - 0x10) + 0x18);
                }
                if ((PhysChanel >= 0x18) && (PhysChanel <= 0x1f))
                {
                    // The last block wraps to the front: old 31 becomes 31 - 24 = 7.
                    return (byte) (PhysChanel - 0x18);
                }
            }
            // Only inputs 32..255 reach this line, since the four ranges above cover every value
            // from 0 to 31.
            return 0;
        }

        /// <summary>
        /// Inverse of FromOldPhysEnumToPhysEnumAlt: alt 0..7 → 24..31, 8..15 → 0..7, 16..23 →
        /// 8..15, 24..31 → 16..23. For example, alt 11 → 3 and alt 2 → 26. The Calc methods receive
        /// alt numbers as ItemNumber and use this old number to index the mode table at 0x64c and
        /// the per-channel tables. Input above 0x1f returns 0, the same as alt 8.
        /// </summary>
        public byte FromPhysEnumAltToPhysEnumOld(byte AltPhysChanel)
        {
            // As in the forward mapping, only values above 31 fail this test, because a byte is
            // never negative.
            if (!((AltPhysChanel < 0) || (AltPhysChanel > 0x1f)))
            {
                if ((AltPhysChanel >= 0) && (AltPhysChanel <= 7))
                {
                    // Alt 5 becomes 5 + 24 = 29. The ADC and current reads then take old 29 from
                    // their second table, at index 29 - 24 = 5.
                    return (byte) (AltPhysChanel + 0x18);
                }
                if ((AltPhysChanel >= 8) && (AltPhysChanel <= 15))
                {
                    // Alt 13 becomes 13 - 8 = 5, an index into the first ADC and current tables.
                    return (byte) (AltPhysChanel - 8);
                }
                if ((AltPhysChanel >= 0x10) && (AltPhysChanel <= 0x17))
                {
                    // Alt 18 becomes 18 - 16 + 8 = 10, so items 16..23 reach old channels 8..15,
                    // the upper half of the first tables.
                    return (byte) ((AltPhysChanel - 0x10) + 8);
                }
                if ((AltPhysChanel >= 0x18) && (AltPhysChanel <= 0x1f))
                {
                    // Alt 29 becomes 29 - 24 + 16 = 21. The tune TYPE items 24..31 reach this
                    // block directly. The frequency and NS_FN reads reach it by adding 24 to their
                    // item number 0..7.
                    return (byte) ((AltPhysChanel - 0x18) + 0x10);
                }
            }
            // Reached only for inputs 32..255.
            return 0;
        }

        /// <summary>
        /// The unmanaged images are released only when disposing is true.
        /// </summary>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                this.ReleaseImages();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            // GC.SuppressFinalize tells the runtime not to run a finalizer for this object,
            // because Dispose(true) has already released both images.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Returns the cached OpcValue for one item. It recomputes through pFunction only when the
        /// slot is empty, flagged with m_IsMustUpdate, or stored under a different connection
        /// state. A cached value keeps the timestamp it was computed with. Only the upper bounds
        /// are checked, so iType and ItemNumber must be non-negative or the array access throws.
        /// </summary>
        public InSAT.OPC.OpcValue GetOpcValueByItem(CCalcOpcValueParam pParam, CalcOpcValue pFunction)
        {
            // A type or item beyond the arrays yields 0 with Bad quality and touches no cache
            // slot.
            if (pParam.m_iType >= pParam.m_pOPCValueArray.Length)
            {
                // The rejected value is built on the spot with the current time and is never
                // stored. A later call with the same indices is rejected the same way.
                DateTime now = DateTime.Now;
                return new InSAT.OPC.OpcValue(0, OpcQuality.Bad, now);
            }
            // This test runs only after the type test above has shown that
            // m_pOPCValueArray[m_iType] exists, so the inner array can be read safely.
            if (pParam.m_ItemNumber >= pParam.m_pOPCValueArray[pParam.m_iType].m_pOPCValueWithProp.Length)
            {
                DateTime now = DateTime.Now;
                return new InSAT.OPC.OpcValue(0, OpcQuality.Bad, now);
            }
            // When the connection state has changed since the slot was filled, the value is
            // recomputed. Items then switch between Good and Bad_CommFailure on connect and
            // disconnect without an explicit update flag.
            if (this.m_pIoParameters.m_IsConnected.m_Value != pParam.m_pOPCValueArray[pParam.m_iType].m_pOPCValueWithProp[pParam.m_ItemNumber].m_IsConnected)
            {
                // Only the flag is set here; the recomputation itself happens in the next test,
                // together with the null and explicit-update cases.
                pParam.m_pOPCValueArray[pParam.m_iType].m_pOPCValueWithProp[pParam.m_ItemNumber].m_IsMustUpdate = 1;
            }
            // A null slot means no value has been stored for this item yet, so the first read of
            // an item always goes through pFunction.
            if ((pParam.m_pOPCValueArray[pParam.m_iType].m_pOPCValueWithProp[pParam.m_ItemNumber].m_pOPCValue == null) || (pParam.m_pOPCValueArray[pParam.m_iType].m_pOPCValueWithProp[pParam.m_ItemNumber].m_IsMustUpdate != 0))
            {
                // pFunction receives the same pParam, so it indexes the same slot when it reads
                // m_IsUnknown. Its result replaces the cached value, including the timestamp.
                pParam.m_pOPCValueArray[pParam.m_iType].m_pOPCValueWithProp[pParam.m_ItemNumber].m_pOPCValue = pFunction(pParam);
            }
            // The flag is cleared only after pFunction returns. If pFunction throws, the flag
            // stays set and the next call retries.
            pParam.m_pOPCValueArray[pParam.m_iType].m_pOPCValueWithProp[pParam.m_ItemNumber].m_IsMustUpdate = 0;
            // Stores the connection state this value was computed under, for the comparison above
            // on the next call.
            pParam.m_pOPCValueArray[pParam.m_iType].m_pOPCValueWithProp[pParam.m_ItemNumber].m_IsConnected = this.m_pIoParameters.m_IsConnected.m_Value;
            // Without an update flag or a change of connection state, repeated calls return the
            // same stored OpcValue object with its old timestamp.
            return pParam.m_pOPCValueArray[pParam.m_iType].m_pOPCValueWithProp[pParam.m_ItemNumber].m_pOPCValue;
        }

        /// <summary>
        /// Each GetOpcValueByItem4* wrapper binds one array of m_pOPCValuesCollection to its
        /// CalcOpcValueByItem4* method. The Calc method compares the array it receives with that
        /// same member, so the array and the method have to be changed together.
        /// </summary>
        public InSAT.OPC.OpcValue GetOpcValueByItem4AnalogPartTunes(int iType, int ItemNumber, string pKind)
        {
            // m_iType and m_ItemNumber are passed on unchecked here. GetOpcValueByItem bounds them
            // against the chosen array before any Calc method runs.
            CCalcOpcValueParam pParam = new CCalcOpcValueParam {
                m_iType = iType,
                m_ItemNumber = ItemNumber,
                m_pKind = pKind,
                m_pOPCValueArray = this.m_pOPCValuesCollection.m_pAnalogPartTune
            };
            // The delegate is bound to this instance, so the Calc method reads this object's
            // images and connection state, not those of another module.
            CalcOpcValue pFunction = new CalcOpcValue(this.CalcOpcValueByItem4AnalogPartTunes);
            InSAT.OPC.OpcValue result = this.GetOpcValueByItem(pParam, pFunction);
            return result;
        }

        /// <summary>
        /// Shows the use mode of alt channel ItemNumber as text, taken from the mode byte of its
        /// old channel at 0x64c. Mode 0 shows "Не исп.". The accepted codes depend on the alt
        /// block: items 0..15 accept 1, 2 and 3, items 16..23 accept only 1, and items 24..31
        /// accept only 4. Any other code shows an "Ошибка n" text.
        /// </summary>
        public unsafe InSAT.OPC.OpcValue CalcOpcValueByItem4AnalogPartTunes(CCalcOpcValueParam pParam)
        {
            InSAT.OPC.OpcValue result;
            object item = null;
            int oldChannel;
            // The item type selects what is decoded. TYPE is the only handled value, and any other
            // value goes to the logged default.
            ANALOG_PART_TUNE_TYPE tuneType = (ANALOG_PART_TUNE_TYPE) pParam.m_iType;
            // item and quality start as 0 and Bad_CommFailure. Every branch of the switch below
            // overwrites both before the OpcValue is built.
            item = 0;
            OpcQuality quality = OpcQuality.Bad_CommFailure;
            bool bIsCorrectDevice = true;
            if (pParam.m_pOPCValueArray != this.m_pOPCValuesCollection.m_pAnalogPartTune)
            {
                // The message carries pKind, so the log shows which item kind reached the wrong
                // Calc method.
                CGlobals.ThrowFunction("Ошибка при получении ОРС значения (элемент " + pParam.m_pKind + ")", this.m_pIoParameters.m_pService);
            }
            // An item marked unknown, or a disconnected device, sends every type below to its
            // failure branch with an empty or zero value and Bad_CommFailure.
            if ((pParam.m_pOPCValueArray[pParam.m_iType].m_pOPCValueWithProp[pParam.m_ItemNumber].m_IsUnknown != 0) || (this.m_pIoParameters.m_IsConnected.m_Value == 0))
            {
                bIsCorrectDevice = false;
            }
            switch (tuneType)
            {
                case ANALOG_PART_TUNE_TYPE.TYPE:
                    // Items 0x20 and above get empty text with Bad_CommFailure even while the
                    // device is connected.
                    if (bIsCorrectDevice && (pParam.m_ItemNumber < 0x20))
                    {
                        // The mode table is indexed by old channel number, so the alt item number
                        // is mapped first.
                        oldChannel = this.FromPhysEnumAltToPhysEnumOld((byte) pParam.m_ItemNumber);
                        // Mode 0 skips the per-block decoding and shows "Не исп.". For example,
                        // item 11 maps to old 3 and tests the byte at 0x64c + 3 = 0x64f.
                        if (*((byte*) this.m_pModbusMeasModule + 0x64c + oldChannel) != 0)
                        {
                            // Items 0..15 are the alt channels that map to old 24..31 and old
                            // 0..7.
                            if ((pParam.m_ItemNumber >= 0) && (pParam.m_ItemNumber <= 15))
                            {
                                // The same mode byte is read again for decoding. Codes 1, 2 and 3
                                // give "I", "R(1)" and "R(2)"; code 4 or any other nonzero code
                                // shows "Ошибка 1".
                                switch (*((byte*) this.m_pModbusMeasModule + 0x64c + oldChannel))
                                {
                                    case 1:
                                        item = "I";
                                        break;

                                    case 2:
                                        item = "R(1)";
                                        break;

                                    case 3:
                                        item = "R(2)";
                                        break;

                                    default:
                                        item = "Ошибка 1";
                                        break;
                                }
                            }
                            else if ((pParam.m_ItemNumber >= 0x10) && (pParam.m_ItemNumber <= 0x17))
                            {
                                // Items 16..23 (old 8..15) accept only mode 1.
                                if (*((byte*) this.m_pModbusMeasModule + 0x64c + oldChannel) != 1)
                                {
                                    item = "Ошибка 2";
                                }
                                else
                                {
                                    item = "i";
                                }
                            }
                            else if ((pParam.m_ItemNumber >= 0x18) && (pParam.m_ItemNumber <= 0x1f))
                            {
                                // Items 24..31 (old 16..23) accept only mode 4.
                                if (*((byte*) this.m_pModbusMeasModule + 0x64c + oldChannel) != 4)
                                {
                                    item = "Ошибка 3";
                                }
                                else
                                {
                                    item = "F/N";
                                }
                            }
                            else
                            {
                                // Items that reach this point are already limited to 0..31 and
                                // each falls in one of the three ranges above, so this text is not
                                // produced.
                                item = "Ошибка 4";
                            }
                        }
                        else
                        {
                            item = "Не исп.";
                        }
                        // Good is set for every decoded text, including the "Ошибка" ones. The
                        // error text therefore reaches clients as a valid string.
                        quality = OpcQuality.Good;
                    }
                    else
                    {
                        item = "";
                        quality = OpcQuality.Bad_CommFailure;
                    }
                    break;

                default:
                    // An unhandled type is logged and returns empty text with plain Bad quality,
                    // unlike the Bad_CommFailure used for a disconnected device.
                    CGlobals.AddErrorLogMessage("Необрабатываемый тип данных для (элемент " + pParam.m_pKind + ")", this.m_pIoParameters.m_pService);
                    item = "";
                    quality = OpcQuality.Bad;
                    break;
            }
            // DateTime.Now stamps the value here, and GetOpcValueByItem keeps that stamp for as
            // long as the value stays cached.
            result = new InSAT.OPC.OpcValue(item, quality, DateTime.Now);
            return result;
        }

        /// <summary>
        /// Comm-port reads use the m_pCommPort cache array and CalcOpcValueByItem4CommPort. Each of
        /// its four types reads one module-wide field, whatever the item number.
        /// </summary>
        public InSAT.OPC.OpcValue GetOpcValueByItem4CommPort(int iType, int ItemNumber, string pKind)
        {
            CCalcOpcValueParam pParam = new CCalcOpcValueParam {
                m_iType = iType,
                m_ItemNumber = ItemNumber,
                m_pKind = pKind,
                m_pOPCValueArray = this.m_pOPCValuesCollection.m_pCommPort
            };
            CalcOpcValue pFunction = new CalcOpcValue(this.CalcOpcValueByItem4CommPort);
            InSAT.OPC.OpcValue result = this.GetOpcValueByItem(pParam, pFunction);
            return result;
        }

        /// <summary>
        /// Reads the address byte at 0x3b, the baud code at 60 (0x3c), the rx timeout ushort at
        /// 0x38 and the protocol byte at 0x3d. These are the same offsets
        /// PrepareAndControlWriteItem_CommPort fills in the write image.
        /// </summary>
        public unsafe InSAT.OPC.OpcValue CalcOpcValueByItem4CommPort(CCalcOpcValueParam pParam)
        {
            InSAT.OPC.OpcValue result;
            object item = null;
            int baudIndex;
            // COMM_PORT_TYPE selects the field. The outer switch admits the four known types and
            // sends any other to the logged default with Bad quality.
            COMM_PORT_TYPE portType = (COMM_PORT_TYPE) pParam.m_iType;
            item = 0;
            OpcQuality quality = OpcQuality.Bad_CommFailure;
            bool bIsCorrectDevice = true;
            if (pParam.m_pOPCValueArray != this.m_pOPCValuesCollection.m_pCommPort)
            {
                CGlobals.ThrowFunction("Ошибка при получении ОРС значения (элемент " + pParam.m_pKind + ")", this.m_pIoParameters.m_pService);
            }
            // Unknown items and a disconnected device skip all four fields and return false with
            // Bad_CommFailure.
            if ((pParam.m_pOPCValueArray[pParam.m_iType].m_pOPCValueWithProp[pParam.m_ItemNumber].m_IsUnknown != 0) || (this.m_pIoParameters.m_IsConnected.m_Value == 0))
            {
                bIsCorrectDevice = false;
            }
            switch (portType)
            {
                case COMM_PORT_TYPE.NET_ADDRESS:
                case COMM_PORT_TYPE.BAUD_RATE:
                case COMM_PORT_TYPE.RX_TIMEOUT:
                case COMM_PORT_TYPE.PROTOCOL_TYPE:
                    // ItemNumber is not bounded beyond being non-negative; the type alone selects
                    // the field.
                    if (bIsCorrectDevice && (pParam.m_ItemNumber >= 0))
                    {
                        // The inner switch selects the field once the connection and item tests
                        // have passed. It repeats the same four types the outer switch admitted.
                        switch (portType)
                        {
                            case COMM_PORT_TYPE.NET_ADDRESS:
                                if (this.m_IsBadCrcCommPort)
                                {
                                    item = 0;
                                    quality = OpcQuality.Uncertain;
                                }
                                else
                                {
                                    // The address byte is widened to int, so a stored 247 is
                                    // published as the int 247, and the range is 0..255.
                                    item = (int) *((byte*) this.m_pModbusMeasModule + 0x3b);
                                    quality = OpcQuality.Good;
                                }
                                break;

                            case COMM_PORT_TYPE.BAUD_RATE:
                                if (this.m_IsBadCrcCommPort)
                                {
                                    item = 0;
                                    quality = OpcQuality.Uncertain;
                                    break;
                                }
                                // Good is set before the table, so every listed entry keeps it;
                                // only the default replaces it with Uncertain.
                                quality = OpcQuality.Good;
                                // The stored baud code is 1-based, so stored 1..11 land on cases
                                // 0..10; stored 4 gives case 3, 0x2580 (9600). Stored 0 becomes -1
                                // and falls to the default, which gives 0 with Uncertain quality.
                                baudIndex = *((byte*) this.m_pModbusMeasModule + 60);
                                baudIndex--;
                                switch (baudIndex)
                                {
                                    case 0:
                                        // Case 0 is 1200 baud. The table continues with 2400,
                                        // 4800, 9600, 14400, 19200, 28800, 38400, 57600 and 115200
                                        // up to case 9, the same rates the write handler accepts.
                                        item = 0x4b0;
                                        break;

                                    case 1:
                                        item = 0x960;
                                        break;

                                    case 2:
                                        item = 0x12c0;
                                        break;

                                    case 3:
                                        item = 0x2580;
                                        break;

                                    case 4:
                                        item = 0x3840;
                                        break;

                                    case 5:
                                        item = 0x4b00;
                                        break;

                                    case 6:
                                        item = 0x7080;
                                        break;

                                    case 7:
                                        item = 0x9600;
                                        break;

                                    case 8:
                                        item = 0xe100;
                                        break;

                                    case 9:
                                        item = 0x1c200;
                                        break;

                                    case 10:
                                        // 0x3d090 is 250000. The write handler stores only codes
                                        // 1..10, so this rate appears only when the measured image
                                        // holds code 11.
                                        item = 0x3d090;
                                        break;

                                    default:
                                        // Stored codes 0 and 12..255 land here. Code 0 is also
                                        // what Clear leaves in the image, though after Clear the
                                        // flag check above answers first.
                                        item = 0;
                                        quality = OpcQuality.Uncertain;
                                        break;
                                }
                                break;

                            case COMM_PORT_TYPE.RX_TIMEOUT:
                                if (this.m_IsBadCrcCommPort)
                                {
                                    item = 0;
                                    quality = OpcQuality.Uncertain;
                                    break;
                                }
                                // The two bytes at 0x38 are read as one ushort in the host's byte
                                // order and widened to int, so the published range is 0..65535.
                                item = (int) *((ushort*) ((byte*) this.m_pModbusMeasModule + 0x38));
                                quality = OpcQuality.Good;
                                break;

                            case COMM_PORT_TYPE.PROTOCOL_TYPE:
                                if (this.m_IsBadCrcCommPort)
                                {
                                    item = 0;
                                    quality = OpcQuality.Uncertain;
                                }
                                else
                                {
                                    // The protocol byte is published as stored. The write handler
                                    // accepts only 0, 1 and 2 for it, but a device value outside
                                    // that range is shown unchanged.
                                    item = (int) *((byte*) this.m_pModbusMeasModule + 0x3d);
                                    quality = OpcQuality.Good;
                                }
                                break;

                            // Not reached, because the outer switch lets only the four handled
                            // types into this branch.
                            default:
                                CGlobals.AddErrorLogMessage("Необрабатываемый тип данных для (элемент " + pParam.m_pKind + ")", this.m_pIoParameters.m_pService);
                                item = false;
                                quality = OpcQuality.Bad_CommFailure;
                                break;
                        }
                    }
                    else
                    {
                        // The failure value here is the boolean false, while a readable field is
                        // published as an int.
                        item = false;
                        quality = OpcQuality.Bad_CommFailure;
                    }
                    break;

                default:
                    // Unknown types are logged and get Bad quality rather than Bad_CommFailure,
                    // whatever the connection state.
                    CGlobals.AddErrorLogMessage("Необрабатываемый тип данных для (элемент " + pParam.m_pKind + ")", this.m_pIoParameters.m_pService);
                    item = false;
                    quality = OpcQuality.Bad;
                    break;
            }
            result = new InSAT.OPC.OpcValue(item, quality, DateTime.Now);
            return result;
        }

        /// <summary>
        /// Device-info reads use the m_pDeviceInfo cache array. This source takes no writes,
        /// because PrepareAndControlWriteItem refuses DEVICE_INFO.
        /// </summary>
        public InSAT.OPC.OpcValue GetOpcValueByItem4DeviceInfo(int iType, int ItemNumber, string pKind)
        {
            CCalcOpcValueParam pParam = new CCalcOpcValueParam {
                m_iType = iType,
                m_ItemNumber = ItemNumber,
                m_pKind = pKind,
                m_pOPCValueArray = this.m_pOPCValuesCollection.m_pDeviceInfo
            };
            CalcOpcValue pFunction = new CalcOpcValue(this.CalcOpcValueByItem4DeviceInfo);
            InSAT.OPC.OpcValue result = this.GetOpcValueByItem(pParam, pFunction);
            return result;
        }

        public unsafe InSAT.OPC.OpcValue CalcOpcValueByItem4DeviceInfo(CCalcOpcValueParam pParam)
        {
            InSAT.OPC.OpcValue result;
            object item = null;
            OpcQuality quality = OpcQuality.Bad_CommFailure;
            bool bIsCorrectDevice = true;
            string deviceName = null;
            string softwareVersion = null;
            string hardwareVersion = null;
            string byteOrder = null;
            string wordOrder = null;
            string releaseDate = null;
            // Each DEVICE_INFO_TYPE reads its own fixed field in the measured image. ItemNumber
            // only has to be non-negative and does not select anything.
            DEVICE_INFO_TYPE infoType = (DEVICE_INFO_TYPE) pParam.m_iType;
            item = 0;
            quality = OpcQuality.Bad_CommFailure;
            if (pParam.m_pOPCValueArray != this.m_pOPCValuesCollection.m_pDeviceInfo)
            {
                CGlobals.ThrowFunction("Ошибка при получении ОРС значения (элемент " + pParam.m_pKind + ")", this.m_pIoParameters.m_pService);
            }
            if ((pParam.m_pOPCValueArray[pParam.m_iType].m_pOPCValueWithProp[pParam.m_ItemNumber].m_IsUnknown != 0) || (this.m_pIoParameters.m_IsConnected.m_Value == 0))
            {
                bIsCorrectDevice = false;
            }
            switch (infoType)
            {
                case DEVICE_INFO_TYPE.STR_DEVICE_TYPE:
                    // For an unknown item or a disconnected device, each text type in this switch
                    // returns empty text with Bad_CommFailure.
                    if (bIsCorrectDevice && (pParam.m_ItemNumber >= 0))
                    {
                        // Null-terminated single-byte string at offset 24, converted by new
                        // string(sbyte*) with the system default ANSI code page. GetStrDeviceName
                        // also receives the 16-bit code at offset 0.
                        deviceName = new string((sbyte*) ((byte*) this.m_pModbusMeasModule + 24));
                        // The published text is whatever GetStrDeviceName returns for the 16-bit
                        // code at offset 0 and the string just read. The code is read in host byte
                        // order.
                        deviceName = this.m_ModbusManager.GetStrDeviceName(*((ushort*) this.m_pModbusMeasModule), deviceName);
                        item = deviceName;
                        quality = OpcQuality.Good;
                    }
                    else
                    {
                        item = "";
                        quality = OpcQuality.Bad_CommFailure;
                    }
                    break;

                case DEVICE_INFO_TYPE.STR_SOFTWARE_VERSION:
                    if (bIsCorrectDevice && (pParam.m_ItemNumber >= 0))
                    {
                        // High byte is the major part and low byte the minor, so 0x0203 shows as
                        // "2.3".
                        softwareVersion = string.Format("{0}.{1}", (*((ushort*) ((byte*) this.m_pModbusMeasModule + 2)) >> 8) & 0xff, *((ushort*) ((byte*) this.m_pModbusMeasModule + 2)) & 0xff);
                        item = softwareVersion;
                        quality = OpcQuality.Good;
                    }
                    else
                    {
                        item = "";
                        quality = OpcQuality.Bad_CommFailure;
                    }
                    break;

                case DEVICE_INFO_TYPE.STR_HARDWARE_VERSION:
                    if (bIsCorrectDevice && (pParam.m_ItemNumber >= 0))
                    {
                        // Same major/minor split as the software version, from the ushort at
                        // offset 4: 0x0110 shows as "1.16".
                        hardwareVersion = string.Format("{0}.{1}", (*((ushort*) ((byte*) this.m_pModbusMeasModule + 4)) >> 8) & 0xff, *((ushort*) ((byte*) this.m_pModbusMeasModule + 4)) & 0xff);
                        item = hardwareVersion;
                        quality = OpcQuality.Good;
                    }
                    else
                    {
                        item = "";
                        quality = OpcQuality.Bad_CommFailure;
                    }
                    break;

                case DEVICE_INFO_TYPE.STR_BYTE_ORDER:
                    if (bIsCorrectDevice && (pParam.m_ItemNumber >= 0))
                    {
                        // 0 means big endian; every nonzero value shows little endian.
                        byteOrder = (*((byte*) this.m_pModbusMeasModule + 6) == 0) ? "big endian" : "little endian";
                        item = byteOrder;
                        quality = OpcQuality.Good;
                    }
                    else
                    {
                        item = "";
                        quality = OpcQuality.Bad_CommFailure;
                    }
                    break;

                case DEVICE_INFO_TYPE.STR_WORD_ORDER:
                    if (bIsCorrectDevice && (pParam.m_ItemNumber >= 0))
                    {
                        // Byte 7 follows the same rule as byte 6: 0 shows "big endian" and
                        // anything else shows "little endian".
                        wordOrder = (*((byte*) this.m_pModbusMeasModule + 7) == 0) ? "big endian" : "little endian";
                        item = wordOrder;
                        quality = OpcQuality.Good;
                    }
                    else
                    {
                        item = "";
                        quality = OpcQuality.Bad_CommFailure;
                    }
                    break;

                case DEVICE_INFO_TYPE.STR_RELEASE_DATE:
                    if (bIsCorrectDevice && (pParam.m_ItemNumber >= 0))
                    {
                        // Null-terminated string at offset 8.
                        releaseDate = new string((sbyte*) ((byte*) this.m_pModbusMeasModule + 8));
                        item = releaseDate;
                        quality = OpcQuality.Good;
                    }
                    else
                    {
                        item = "";
                        quality = OpcQuality.Bad_CommFailure;
                    }
                    break;

                default:
                    // Unhandled types are logged and return empty text with Bad quality.
                    CGlobals.AddErrorLogMessage("Необрабатываемый тип данных для (элемент " + pParam.m_pKind + ")", this.m_pIoParameters.m_pService);
                    item = "";
                    quality = OpcQuality.Bad;
                    break;
            }
            result = new InSAT.OPC.OpcValue(item, quality, DateTime.Now);
            return result;
        }

        /// <summary>
        /// Device-status reads use the m_pDeviceStatus cache array and
        /// CalcOpcValueByItem4DeviceStatus. Writes to this source go through
        /// PrepareAndControlWriteItem_DeviceStatus, which stores 0 in the short at 0x44 of the
        /// write image.
        /// </summary>
        public InSAT.OPC.OpcValue GetOpcValueByItem4DeviceStatus(int iType, int ItemNumber, string pKind)
        {
            CCalcOpcValueParam pParam = new CCalcOpcValueParam {
                m_iType = iType,
                m_ItemNumber = ItemNumber,
                m_pKind = pKind,
                m_pOPCValueArray = this.m_pOPCValuesCollection.m_pDeviceStatus
            };
            CalcOpcValue pFunction = new CalcOpcValue(this.CalcOpcValueByItem4DeviceStatus);
            InSAT.OPC.OpcValue result = this.GetOpcValueByItem(pParam, pFunction);
            return result;
        }

        /// <summary>
        /// Watchdog reads use the m_pWatchDogCtrl cache array and CalcOpcValueByItem4WatchDog.
        /// Writes to this source go through PrepareAndControlWriteItem_WatchDog, which stores a
        /// ushort at 0x40 of the write image.
        /// </summary>
        public InSAT.OPC.OpcValue GetOpcValueByItem4WatchDog(int iType, int ItemNumber, string pKind)
        {
            CCalcOpcValueParam pParam = new CCalcOpcValueParam {
                m_iType = iType,
                m_ItemNumber = ItemNumber,
                m_pKind = pKind,
                m_pOPCValueArray = this.m_pOPCValuesCollection.m_pWatchDogCtrl
            };
            CalcOpcValue pFunction = new CalcOpcValue(this.CalcOpcValueByItem4WatchDog);
            InSAT.OPC.OpcValue result = this.GetOpcValueByItem(pParam, pFunction);
            return result;
        }

        /// <summary>
        /// Identification reads use the m_pIdentification cache array. The module ID they return
        /// comes from the same 16-byte area that PrepareAndControlWriteItem_Identification fills in
        /// the write image.
        /// </summary>
        public InSAT.OPC.OpcValue GetOpcValueByItem4Identification(int iType, int ItemNumber, string pKind)
        {
            CCalcOpcValueParam pParam = new CCalcOpcValueParam {
                m_iType = iType,
                m_ItemNumber = ItemNumber,
                m_pKind = pKind,
                m_pOPCValueArray = this.m_pOPCValuesCollection.m_pIdentification
            };
            CalcOpcValue pFunction = new CalcOpcValue(this.CalcOpcValueByItem4Identification);
            InSAT.OPC.OpcValue result = this.GetOpcValueByItem(pParam, pFunction);
            return result;
        }

        public unsafe InSAT.OPC.OpcValue CalcOpcValueByItem4Identification(CCalcOpcValueParam pParam)
        {
            InSAT.OPC.OpcValue result;
            object item = null;
            OpcQuality quality = OpcQuality.Bad_CommFailure;
            bool bIsCorrectDevice = true;
            string moduleId = null;
            // The type index is matched against WATCH_DOG_TYPE; only the index of
            // TIMEOUT_STARTUP yields the module ID.
            WATCH_DOG_TYPE identType = (WATCH_DOG_TYPE) pParam.m_iType;
            item = 0;
            quality = OpcQuality.Bad_CommFailure;
            if (pParam.m_pOPCValueArray != this.m_pOPCValuesCollection.m_pIdentification)
            {
                CGlobals.ThrowFunction("Ошибка при получении ОРС значения (элемент " + pParam.m_pKind + ")", this.m_pIoParameters.m_pService);
            }
            if ((pParam.m_pOPCValueArray[pParam.m_iType].m_pOPCValueWithProp[pParam.m_ItemNumber].m_IsUnknown != 0) || (this.m_pIoParameters.m_IsConnected.m_Value == 0))
            {
                bIsCorrectDevice = false;
            }
            switch (identType)
            {
                case WATCH_DOG_TYPE.TIMEOUT_STARTUP:
                    if (bIsCorrectDevice && (pParam.m_ItemNumber >= 0))
                    {
                        // Null-terminated string at 0x2fc, the same 16-byte area
                        // PrepareAndControlWriteItem_Identification fills in the write image.
                        moduleId = new string((sbyte*) ((byte*) this.m_pModbusMeasModule + 0x2fc));
                        item = moduleId;
                        quality = OpcQuality.Good;
                    }
                    else
                    {
                        // A disconnected device or an unknown item gives empty text rather than
                        // the stored ID.
                        item = "";
                        quality = OpcQuality.Bad_CommFailure;
                    }
                    break;

                default:
                    CGlobals.AddErrorLogMessage("Необрабатываемый тип данных для (элемент " + pParam.m_pKind + ")", this.m_pIoParameters.m_pService);
                    // Other types are logged and return false with Bad quality.
                    item = false;
                    quality = OpcQuality.Bad;
                    break;
            }
            result = new InSAT.OPC.OpcValue(item, quality, DateTime.Now);
            return result;
        }

        /// <summary>
        /// Tech values are the raw ADC words and the first set of frequency records. Reads use the
        /// m_pAnalogPartTechValues cache array.
        /// </summary>
        public InSAT.OPC.OpcValue GetOpcValueByItem4AnalogPartTechValues(int iType, int ItemNumber, string pKind)
        {
            CCalcOpcValueParam pParam = new CCalcOpcValueParam {
                m_iType = iType,
                m_ItemNumber = ItemNumber,
                m_pKind = pKind,
                m_pOPCValueArray = this.m_pOPCValuesCollection.m_pAnalogPartTechValues
            };
            CalcOpcValue pFunction = new CalcOpcValue(this.CalcOpcValueByItem4AnalogPartTechValues);
            InSAT.OPC.OpcValue result = this.GetOpcValueByItem(pParam, pFunction);
            return result;
        }

        public unsafe InSAT.OPC.OpcValue CalcOpcValueByItem4AnalogPartTechValues(CCalcOpcValueParam pParam)
        {
            InSAT.OPC.OpcValue result;
            object item = null;
            OpcQuality quality = OpcQuality.Bad_CommFailure;
            bool bIsCorrectDevice = true;
            ANALOG_PART_TECH_VALUE_TYPE valueType = (ANALOG_PART_TECH_VALUE_TYPE) pParam.m_iType;
            item = 0;
            quality = OpcQuality.Bad_CommFailure;
            if (pParam.m_pOPCValueArray != this.m_pOPCValuesCollection.m_pAnalogPartTechValues)
            {
                CGlobals.ThrowFunction("Ошибка при получении ОРС значения (элемент " + pParam.m_pKind + ")", this.m_pIoParameters.m_pService);
            }
            if ((pParam.m_pOPCValueArray[pParam.m_iType].m_pOPCValueWithProp[pParam.m_ItemNumber].m_IsUnknown != 0) || (this.m_pIoParameters.m_IsConnected.m_Value == 0))
            {
                bIsCorrectDevice = false;
            }
            switch (valueType)
            {
                // Raw ADC words sit in two tables. The first holds 16 uints at 0x670 for old
                // channels 0..15 and ends at 0x6b0, where the frequency records begin. The second
                // holds 8 uints at 0x730 for old channels 24..31. Example: item 9 maps to old 1
                // and reads 0x674; item 2 maps to old 26, index 2, and reads 0x738.
                case ANALOG_PART_TECH_VALUE_TYPE.VALUE_ADC:
                {
                    int index;
                    int oldChannel;
                    uint* valuePtr;
                    // Items 0..23 are admitted. They map to old channels 24..31 and 0..15, which
                    // are the channels the two ADC tables hold.
                    if (bIsCorrectDevice && (pParam.m_ItemNumber < 0x18))
                    {
                        index = 0;
                        valuePtr = null;
                        // For example, item 20 maps to old 12, which lies in the first table at
                        // 0x670 + 48 = 0x6a0.
                        oldChannel = this.FromPhysEnumAltToPhysEnumOld((byte) pParam.m_ItemNumber);
                        if ((oldChannel >= 0) && (oldChannel <= 7))
                        {
                            index = oldChannel;
                            valuePtr = (uint*) ((byte*) this.m_pModbusMeasModule + 0x670 + (index * 4));
                        }
                        else if ((oldChannel >= 8) && (oldChannel <= 15))
                        {
                            // Old 8..15 continue the same table. Old 15 reads 0x6ac, the last uint
                            // before the frequency records at 0x6b0.
                            index = oldChannel;
                            valuePtr = (uint*) ((byte*) this.m_pModbusMeasModule + 0x670 + (index * 4));
                        }
                        else if ((oldChannel >= 0x18) && (oldChannel <= 0x1f))
                        {
                            // Old 24..31 are rebased to 0..7 for the second table. Old 31 reads
                            // 0x730 + 28 = 0x74c.
                            index = oldChannel - 24;
                            valuePtr = (uint*) ((byte*) this.m_pModbusMeasModule + 0x730 + (index * 4));
                        }
                        else
                        {
                            // Old channels 16..23 come only from alt 24..31. Items below 0x18
                            // never map there, so this branch is not reached for the items
                            // admitted above.
                            item = uint.MaxValue;
                            quality = OpcQuality.Bad;
                            CGlobals.ThrowFunction("Ошибка (2) при получении ОРС значения (элемент " + pParam.m_pKind + ")", this.m_pIoParameters.m_pService);
                        }
                        // Modes 1 and 2 publish the value. Mode 3 and every other code, including
                        // 0 after Clear, give 0 with Bad_ConfigurationError.
                        if ((*((byte*) this.m_pModbusMeasModule + 0x64c + oldChannel) == 1) || (*((byte*) this.m_pModbusMeasModule + 0x64c + oldChannel) == 2) || (*((byte*) this.m_pModbusMeasModule + 0x64c + oldChannel) == 3))
                        {
                            if (*((byte*) this.m_pModbusMeasModule + 0x64c + oldChannel) == 3)
                            {
                                item = 0u;
                                quality = OpcQuality.Bad_ConfigurationError;
                            }
                            else
                            {
                                // The stored word is read as int and reinterpreted as uint, so -1
                                // on the device shows as 4294967295.
                                item = (uint) *((int*) valuePtr);
                                quality = OpcQuality.Good;
                            }
                        }
                        else
                        {
                            item = 0u;
                            quality = OpcQuality.Bad_ConfigurationError;
                        }
                    }
                    else
                    {
                        // Unknown items, a disconnected device and items 24 and above all give 0
                        // with Bad_CommFailure; the mode byte is not read.
                        item = 0u;
                        quality = OpcQuality.Bad_CommFailure;
                    }
                    break;
                }
                case ANALOG_PART_TECH_VALUE_TYPE.VALUE_F:
                case ANALOG_PART_TECH_VALUE_TYPE.VALUE_F_MOMENT:
                case ANALOG_PART_TECH_VALUE_TYPE.VALUE_F_VIRT:
                case ANALOG_PART_TECH_VALUE_TYPE.VALUE_N:
                {
                    // Frequency items 0..7 map to alt 24..31 and back to old 16..23. Item 2, for
                    // example, checks the mode byte at 0x64c + 18. The mapping is computed before
                    // the range test but used only when the item is below 8.
                    int freqChannel = this.FromPhysEnumAltToPhysEnumOld((byte) (pParam.m_ItemNumber + 0x18));
                    // Only items 0..7 are admitted. The records are indexed directly by item
                    // number; the mapped channel is used only for the mode check.
                    if (bIsCorrectDevice && (pParam.m_ItemNumber < 8))
                    {
                        switch (valueType)
                        {
                            case ANALOG_PART_TECH_VALUE_TYPE.VALUE_F:
                                // Each frequency channel has a 16-byte record from 0x6b0: F at +0,
                                // N at +4, F_MOMENT at +8 and F_VIRT at +12. Item 3 reads F at
                                // 0x6e0 and F_VIRT at 0x6ec. The eight records end at 0x730.
                                item = *((float*) ((byte*) this.m_pModbusMeasModule + 0x6b0 + (pParam.m_ItemNumber * 0x10)));
                                quality = OpcQuality.Good;
                                break;

                            case ANALOG_PART_TECH_VALUE_TYPE.VALUE_F_MOMENT:
                                // Item 3's F_MOMENT is at 0x6b0 + 48 + 8 = 0x6e8.
                                item = *((float*) ((byte*) this.m_pModbusMeasModule + 0x6b0 + (pParam.m_ItemNumber * 0x10) + 8));
                                quality = OpcQuality.Good;
                                break;

                            case ANALOG_PART_TECH_VALUE_TYPE.VALUE_F_VIRT:
                                item = *((float*) ((byte*) this.m_pModbusMeasModule + 0x6b0 + (pParam.m_ItemNumber * 0x10) + 12));
                                quality = OpcQuality.Good;
                                break;

                            case ANALOG_PART_TECH_VALUE_TYPE.VALUE_N:
                                // N is read as a 32-bit int and reinterpreted as uint, as the ADC
                                // words are, so a stored -1 shows as 4294967295.
                                item = (uint) *((int*) ((byte*) this.m_pModbusMeasModule + 0x6b0 + (pParam.m_ItemNumber * 0x10) + 4));
                                quality = OpcQuality.Good;
                                break;

                            // Not reached, since the outer case admits only these four types.
                            default:
                                item = 0u;
                                quality = OpcQuality.Bad_CommFailure;
                                break;
                        }
                        // The mode check comes after the read, so a channel not in mode 4 still
                        // publishes its raw value, only with Bad_ConfigurationError.
                        // CalcOpcValueByItem4AnalogPartFirstValues checks the mode first and
                        // publishes 0 instead.
                        if (*((byte*) this.m_pModbusMeasModule + 0x64c + freqChannel) != 4)
                        {
                            quality = OpcQuality.Bad_ConfigurationError;
                        }
                    }
                    else
                    {
                        // The zero keeps the item's type: uint for N, float for the frequencies.
                        if (valueType == ANALOG_PART_TECH_VALUE_TYPE.VALUE_N)
                        {
                            item = 0u;
                        }
                        else
                        {
                            item = 0f;
                        }
                        quality = OpcQuality.Bad_CommFailure;
                    }
                    break;
                }
                default:
                    // Unknown types get uint.MaxValue with Bad quality and, unlike several other
                    // sources, are not logged.
                    item = uint.MaxValue;
                    quality = OpcQuality.Bad;
                    break;
            }
            result = new InSAT.OPC.OpcValue(item, quality, DateTime.Now);
            return result;
        }

        /// <summary>
        /// First values are the scaled currents and a second set of frequency records. Reads use
        /// the m_pAnalogPartFirstValues cache array.
        /// </summary>
        public InSAT.OPC.OpcValue GetOpcValueByItem4AnalogPartFirstValues(int iType, int ItemNumber, string pKind)
        {
            CCalcOpcValueParam pParam = new CCalcOpcValueParam {
                m_iType = iType,
                m_ItemNumber = ItemNumber,
                m_pKind = pKind,
                m_pOPCValueArray = this.m_pOPCValuesCollection.m_pAnalogPartFirstValues
            };
            CalcOpcValue pFunction = new CalcOpcValue(this.CalcOpcValueByItem4AnalogPartFirstValues);
            InSAT.OPC.OpcValue result = this.GetOpcValueByItem(pParam, pFunction);
            return result;
        }

        public unsafe InSAT.OPC.OpcValue CalcOpcValueByItem4AnalogPartFirstValues(CCalcOpcValueParam pParam)
        {
            InSAT.OPC.OpcValue result;
            object item = null;
            OpcQuality quality = OpcQuality.Bad_CommFailure;
            bool bIsCorrectDevice = true;
            ANALOG_PART_FIRST_VALUE_TYPE valueType = (ANALOG_PART_FIRST_VALUE_TYPE) pParam.m_iType;
            item = 0;
            quality = OpcQuality.Bad_CommFailure;
            if (pParam.m_pOPCValueArray != this.m_pOPCValuesCollection.m_pAnalogPartFirstValues)
            {
                CGlobals.ThrowFunction("Ошибка при получении ОРС значения (элемент " + pParam.m_pKind + ")", this.m_pIoParameters.m_pService);
            }
            if ((pParam.m_pOPCValueArray[pParam.m_iType].m_pOPCValueWithProp[pParam.m_ItemNumber].m_IsUnknown != 0) || (this.m_pIoParameters.m_IsConnected.m_Value == 0))
            {
                bIsCorrectDevice = false;
            }
            switch (valueType)
            {
                // Currents use the same split as the ADC words. The first table holds 16 floats at
                // 0x750 for old channels 0..15 and ends at 0x790. The second holds 8 floats at
                // 0x810 for old channels 24..31. Example: item 12 maps to old 4 and reads 0x760.
                case ANALOG_PART_FIRST_VALUE_TYPE.VALUE_I:
                {
                    int index;
                    int oldChannel;
                    float* valuePtr;
                    // The admitted range and the alt-to-old mapping match the ADC words, so an
                    // item's current and its ADC word belong to the same channel.
                    if (bIsCorrectDevice && (pParam.m_ItemNumber < 0x18))
                    {
                        index = 0;
                        valuePtr = null;
                        oldChannel = this.FromPhysEnumAltToPhysEnumOld((byte) pParam.m_ItemNumber);
                        if ((oldChannel >= 0) && (oldChannel <= 7))
                        {
                            index = oldChannel;
                            // Item 9 maps to old 1 and reads 0x750 + 4 = 0x754.
                            valuePtr = (float*) ((byte*) this.m_pModbusMeasModule + 0x750 + (index * 4));
                        }
                        else if ((oldChannel >= 8) && (oldChannel <= 15))
                        {
                            index = oldChannel;
                            valuePtr = (float*) ((byte*) this.m_pModbusMeasModule + 0x750 + (index * 4));
                        }
                        else if ((oldChannel >= 0x18) && (oldChannel <= 0x1f))
                        {
                            index = oldChannel - 24;
                            // Item 2 maps to old 26, index 2, and reads 0x810 + 8 = 0x818. The
                            // second table of 8 floats ends at 0x830.
                            valuePtr = (float*) ((byte*) this.m_pModbusMeasModule + 0x810 + (index * 4));
                        }
                        else
                        {
                            // As in the ADC case, items below 0x18 never map to old 16..23, so
                            // this branch is not reached for the admitted items.
                            item = 0f;
                            quality = OpcQuality.Bad;
                            CGlobals.ThrowFunction("Ошибка (2) при получении ОРС значения (элемент " + pParam.m_pKind + ")", this.m_pIoParameters.m_pService);
                        }
                        // Modes 1 and 2 publish the current. Mode 3 and any other code give 0 with
                        // Bad_ConfigurationError.
                        if ((*((byte*) this.m_pModbusMeasModule + 0x64c + oldChannel) == 1) || (*((byte*) this.m_pModbusMeasModule + 0x64c + oldChannel) == 2) || (*((byte*) this.m_pModbusMeasModule + 0x64c + oldChannel) == 3))
                        {
                            if (*((byte*) this.m_pModbusMeasModule + 0x64c + oldChannel) == 3)
                            {
                                item = 0f;
                                quality = OpcQuality.Bad_ConfigurationError;
                            }
                            else
                            {
                                // The float is published exactly as stored, with no scaling or
                                // range check.
                                item = valuePtr[0];
                                quality = OpcQuality.Good;
                            }
                        }
                        else
                        {
                            item = 0f;
                            quality = OpcQuality.Bad_ConfigurationError;
                        }
                    }
                    else
                    {
                        // Unknown items, a disconnected device and items 24 and above get 0 with
                        // Bad_CommFailure.
                        item = 0f;
                        quality = OpcQuality.Bad_CommFailure;
                    }
                    break;
                }
                case ANALOG_PART_FIRST_VALUE_TYPE.VALUE_F:
                case ANALOG_PART_FIRST_VALUE_TYPE.VALUE_F_MOMENT:
                case ANALOG_PART_FIRST_VALUE_TYPE.VALUE_F_VIRT:
                case ANALOG_PART_FIRST_VALUE_TYPE.VALUE_N:
                {
                    // Item n checks the mode byte of old channel 16 + n. For example, item 7
                    // checks 0x64c + 23 = 0x663.
                    int freqChannel = this.FromPhysEnumAltToPhysEnumOld((byte) (pParam.m_ItemNumber + 0x18));
                    // Mode 4 is required before anything is read. Otherwise the item reports a
                    // typed 0 with Bad_ConfigurationError, which also happens when the device is
                    // disconnected.
                    if ((bIsCorrectDevice && (pParam.m_ItemNumber < 8)) && (*((byte*) this.m_pModbusMeasModule + 0x64c + freqChannel) == 4))
                    {
                        switch (valueType)
                        {
                            case ANALOG_PART_FIRST_VALUE_TYPE.VALUE_F:
                                // The records start at 0x790, right after the 16 current floats,
                                // with the same 16-byte layout as the tech values. Item 7 ends at
                                // 0x810, where the floats for old 24..31 begin.
                                item = *((float*) ((byte*) this.m_pModbusMeasModule + 0x790 + (pParam.m_ItemNumber * 0x10)));
                                quality = OpcQuality.Good;
                                break;

                            case ANALOG_PART_FIRST_VALUE_TYPE.VALUE_F_MOMENT:
                                // Item 0 reads F_MOMENT at 0x798, F_VIRT at 0x79c and N at 0x794.
                                item = *((float*) ((byte*) this.m_pModbusMeasModule + 0x790 + (pParam.m_ItemNumber * 0x10) + 8));
                                quality = OpcQuality.Good;
                                break;

                            case ANALOG_PART_FIRST_VALUE_TYPE.VALUE_F_VIRT:
                                item = *((float*) ((byte*) this.m_pModbusMeasModule + 0x790 + (pParam.m_ItemNumber * 0x10) + 12));
                                quality = OpcQuality.Good;
                                break;

                            case ANALOG_PART_FIRST_VALUE_TYPE.VALUE_N:
                                // N is reinterpreted from int to uint, so a stored -1 shows as
                                // 4294967295.
                                item = (uint) *((int*) ((byte*) this.m_pModbusMeasModule + 0x790 + (pParam.m_ItemNumber * 0x10) + 4));
                                quality = OpcQuality.Good;
                                break;

                            // Not reached, since the outer case admits only these four types.
                            default:
                                item = 0u;
                                quality = OpcQuality.Bad_CommFailure;
                                break;
                        }
                    }
                    else
                    {
                        if (valueType == ANALOG_PART_FIRST_VALUE_TYPE.VALUE_N)
                        {
                            item = 0u;
                        }
                        else
                        {
                            item = 0f;
                        }
                        // This branch also covers a disconnected device and items 8 and above. The
                        // frequency types of this source therefore report Bad_ConfigurationError,
                        // never Bad_CommFailure.
                        quality = OpcQuality.Bad_ConfigurationError;
                    }
                    break;
                }
                default:
                    // Unknown types get uint.MaxValue with Bad quality and no log entry.
                    item = uint.MaxValue;
                    quality = OpcQuality.Bad;
                    break;
            }
            result = new InSAT.OPC.OpcValue(item, quality, DateTime.Now);
            return result;
        }

        /// <summary>
        /// NS items are status bytes, one per channel, at 0x834 indexed by old channel number.
        /// Reads use the m_pAnalogPartNs cache array.
        /// </summary>
        public InSAT.OPC.OpcValue GetOpcValueByItem4AnalogPartNs(int iType, int ItemNumber, string pKind)
        {
            CCalcOpcValueParam pParam = new CCalcOpcValueParam {
                m_iType = iType,
                m_ItemNumber = ItemNumber,
                m_pKind = pKind,
                m_pOPCValueArray = this.m_pOPCValuesCollection.m_pAnalogPartNs
            };
            CalcOpcValue pFunction = new CalcOpcValue(this.CalcOpcValueByItem4AnalogPartNs);
            InSAT.OPC.OpcValue result = this.GetOpcValueByItem(pParam, pFunction);
            return result;
        }

        public unsafe InSAT.OPC.OpcValue CalcOpcValueByItem4AnalogPartNs(CCalcOpcValueParam pParam)
        {
            InSAT.OPC.OpcValue result;
            object item = null;
            OpcQuality quality = OpcQuality.Bad_CommFailure;
            bool bIsCorrectDevice = true;
            int oldChannel;
            ANALOG_PART_NS_TYPE nsType = (ANALOG_PART_NS_TYPE) pParam.m_iType;
            item = 0;
            quality = OpcQuality.Bad_CommFailure;
            if (pParam.m_pOPCValueArray != this.m_pOPCValuesCollection.m_pAnalogPartNs)
            {
                CGlobals.ThrowFunction("Ошибка при получении ОРС значения (элемент " + pParam.m_pKind + ")", this.m_pIoParameters.m_pService);
            }
            if ((pParam.m_pOPCValueArray[pParam.m_iType].m_pOPCValueWithProp[pParam.m_ItemNumber].m_IsUnknown != 0) || (this.m_pIoParameters.m_IsConnected.m_Value == 0))
            {
                bIsCorrectDevice = false;
            }
            switch (nsType)
            {
                // VALUE_NS_IR serves the ADC and current channels and VALUE_NS_FN the frequency
                // channels. Both read the same byte table at 0x834, each through its own mapping.
                case ANALOG_PART_NS_TYPE.VALUE_NS_IR:
                    // Same admitted items 0..23 and the same mapping as the ADC and current reads.
                    if (bIsCorrectDevice && (pParam.m_ItemNumber < 0x18))
                    {
                        oldChannel = this.FromPhysEnumAltToPhysEnumOld((byte) pParam.m_ItemNumber);
                        // Mode 0 (unused) and mode 3 give Bad_ConfigurationError. Any other
                        // nonzero mode publishes the status byte at 0x834 + old channel.
                        if (*((byte*) this.m_pModbusMeasModule + 0x64c + oldChannel) != 0)
                        {
                            if (*((byte*) this.m_pModbusMeasModule + 0x64c + oldChannel) == 3)
                            {
                                item = (byte) 0;
                                quality = OpcQuality.Bad_ConfigurationError;
                            }
                            else
                            {
                                // Item 9 maps to old 1 and reads 0x835; item 2 maps to old 26 and
                                // reads 0x834 + 26 = 0x84e.
                                item = *((byte*) this.m_pModbusMeasModule + 0x834 + oldChannel);
                                quality = OpcQuality.Good;
                            }
                        }
                        else
                        {
                            item = (byte) 0;
                            quality = OpcQuality.Bad_ConfigurationError;
                        }
                    }
                    else
                    {
                        // Unknown items, a disconnected device or items 24 and above give 0 with
                        // Bad_CommFailure.
                        item = (byte) 0;
                        quality = OpcQuality.Bad_CommFailure;
                    }
                    break;

                case ANALOG_PART_NS_TYPE.VALUE_NS_FN:
                    // Item n maps to old channel 16 + n. Item 5, for example, reads byte 0x834 +
                    // 21 = 0x849 when that channel is in mode 4. Otherwise the result is
                    // Bad_ConfigurationError, even when disconnected.
                    oldChannel = this.FromPhysEnumAltToPhysEnumOld((byte) (pParam.m_ItemNumber + 0x18));
                    if ((bIsCorrectDevice && (pParam.m_ItemNumber < 8)) && (*((byte*) this.m_pModbusMeasModule + 0x64c + oldChannel) == 4))
                    {
                        // The status byte is published as a byte, not widened to int.
                        item = *((byte*) this.m_pModbusMeasModule + 0x834 + oldChannel);
                        quality = OpcQuality.Good;
                    }
                    else
                    {
                        item = (byte) 0;
                        quality = OpcQuality.Bad_ConfigurationError;
                    }
                    break;

                default:
                    // Other types give a byte 0 with Bad quality and no log entry.
                    item = (byte) 0;
                    quality = OpcQuality.Bad;
                    break;
            }
            result = new InSAT.OPC.OpcValue(item, quality, DateTime.Now);
            return result;
        }

        /// <summary>
        /// Second values cover 32 channels in their own numbering, with no alt-to-old mapping.
        /// Reads use the m_pAnalogPartSecondValues cache array.
        /// </summary>
        public InSAT.OPC.OpcValue GetOpcValueByItem4AnalogPartSecondValues(int iType, int ItemNumber, string pKind)
        {
            CCalcOpcValueParam pParam = new CCalcOpcValueParam {
                m_iType = iType,
                m_ItemNumber = ItemNumber,
                m_pKind = pKind,
                m_pOPCValueArray = this.m_pOPCValuesCollection.m_pAnalogPartSecondValues
            };
            CalcOpcValue pFunction = new CalcOpcValue(this.CalcOpcValueByItem4AnalogPartSecondValues);
            InSAT.OPC.OpcValue result = this.GetOpcValueByItem(pParam, pFunction);
            return result;
        }

        public unsafe InSAT.OPC.OpcValue CalcOpcValueByItem4AnalogPartSecondValues(CCalcOpcValueParam pParam)
        {
            InSAT.OPC.OpcValue result;
            object item = null;
            OpcQuality quality = OpcQuality.Bad_CommFailure;
            bool bIsCorrectDevice = true;
            ANALOG_PART_SECOND_VALUE_TYPE valueType = (ANALOG_PART_SECOND_VALUE_TYPE) pParam.m_iType;
            item = 0;
            quality = OpcQuality.Bad_CommFailure;
            if (pParam.m_pOPCValueArray != this.m_pOPCValuesCollection.m_pAnalogPartSecondValues)
            {
                CGlobals.ThrowFunction("Ошибка при получении ОРС значения (элемент " + pParam.m_pKind + ")", this.m_pIoParameters.m_pService);
            }
            if ((pParam.m_pOPCValueArray[pParam.m_iType].m_pOPCValueWithProp[pParam.m_ItemNumber].m_IsUnknown != 0) || (this.m_pIoParameters.m_IsConnected.m_Value == 0))
            {
                bIsCorrectDevice = false;
            }
            // Two regions are used. From 0x870 come 32 channel records of 80 bytes whose first
            // byte is the type code. From 0x149c come 32 floats at +0, 32 ushort NS at +128 and 32
            // doubles at +192, ending at 0x165c.
            TSecondValMeasChanel_IM* channelsPtr = (TSecondValMeasChanel_IM*) ((byte*) this.m_pModbusMeasModule + 0x870);
            TSecondValues* valuesPtr = (TSecondValues*) ((byte*) this.m_pModbusMeasModule + 0x149c);
            // Codes 0..4 count as used. A record still holding the 5 written by Clear reads as
            // unused, so VALUE, V and NS give Bad_ConfigurationError for it.
            int isUsed = (*((byte*) channelsPtr + (pParam.m_ItemNumber * 80)) < 5) ? 1 : 0;
            switch (valueType)
            {
                case ANALOG_PART_SECOND_VALUE_TYPE.USE:
                    // All 32 records are admitted. Items 32 and above fail here together with
                    // unknown items and a disconnected device.
                    if (bIsCorrectDevice && (pParam.m_ItemNumber < 0x20))
                    {
                        // Codes above 5 show "error" with Bad quality. 5 shows "Не исп." with Good
                        // quality.
                        switch (*((byte*) channelsPtr + (pParam.m_ItemNumber * 80)))
                        {
                            case 0:
                                item = "T";
                                quality = OpcQuality.Good;
                                break;

                            case 1:
                                item = "P";
                                quality = OpcQuality.Good;
                                break;

                            case 2:
                                item = "dP";
                                quality = OpcQuality.Good;
                                break;

                            case 3:
                                item = "G";
                                quality = OpcQuality.Good;
                                break;

                            case 4:
                                item = "Pб";
                                quality = OpcQuality.Good;
                                break;

                            case 5:
                                item = "Не исп.";
                                quality = OpcQuality.Good;
                                break;

                            default:
                                // Codes 6..255 are not known types, so they show "error" with Bad
                                // quality.
                                item = "error";
                                quality = OpcQuality.Bad;
                                break;
                        }
                    }
                    else
                    {
                        item = "";
                        quality = OpcQuality.Bad_CommFailure;
                    }
                    break;

                case ANALOG_PART_SECOND_VALUE_TYPE.VALUE:
                    if (bIsCorrectDevice && (pParam.m_ItemNumber < 0x20))
                    {
                        if (isUsed != 0)
                        {
                            // Item 5 reads the float at 0x149c + 20 = 0x14b0.
                            item = *((float*) ((byte*) valuesPtr + (pParam.m_ItemNumber * 4)));
                            quality = OpcQuality.Good;
                        }
                        else
                        {
                            item = 0f;
                            quality = OpcQuality.Bad_ConfigurationError;
                        }
                    }
                    else
                    {
                        item = 0f;
                        quality = OpcQuality.Bad_CommFailure;
                    }
                    break;

                case ANALOG_PART_SECOND_VALUE_TYPE.V:
                    if (bIsCorrectDevice && (pParam.m_ItemNumber < 0x20))
                    {
                        if (isUsed != 0)
                        {
                            // Item 5 reads the double at 0x149c + 192 + 40.
                            item = *((double*) ((byte*) valuesPtr + 192 + (pParam.m_ItemNumber * 8)));
                            quality = OpcQuality.Good;
                        }
                        else
                        {
                            item = 0d;
                            quality = OpcQuality.Bad_ConfigurationError;
                        }
                    }
                    else
                    {
                        item = 0d;
                        quality = OpcQuality.Bad_CommFailure;
                    }
                    break;

                case ANALOG_PART_SECOND_VALUE_TYPE.NS:
                    if (bIsCorrectDevice && (pParam.m_ItemNumber < 0x20))
                    {
                        if (isUsed != 0)
                        {
                            // Item 5 reads the ushort at 0x149c + 128 + 10.
                            item = *((ushort*) ((byte*) valuesPtr + 128 + (pParam.m_ItemNumber * 2)));
                            quality = OpcQuality.Good;
                        }
                        else
                        {
                            item = (ushort) 0;
                            quality = OpcQuality.Bad_ConfigurationError;
                        }
                    }
                    else
                    {
                        item = (ushort) 0;
                        quality = OpcQuality.Bad_CommFailure;
                    }
                    break;

                default:
                    // Unknown types get uint.MaxValue with Bad quality and no log entry.
                    item = uint.MaxValue;
                    quality = OpcQuality.Bad;
                    break;
            }
            result = new InSAT.OPC.OpcValue(item, quality, DateTime.Now);
            return result;
        }

        /// <summary>
        /// Discrete tune items name the role of each of the 36 pins as text. Reads use the
        /// m_pDiscretePartTune cache array.
        /// </summary>
        public InSAT.OPC.OpcValue GetOpcValueByItem4DiscretePartTune(int iType, int ItemNumber, string pKind)
        {
            CCalcOpcValueParam pParam = new CCalcOpcValueParam {
                m_iType = iType,
                m_ItemNumber = ItemNumber,
                m_pKind = pKind,
                m_pOPCValueArray = this.m_pOPCValuesCollection.m_pDiscretePartTune
            };
            CalcOpcValue pFunction = new CalcOpcValue(this.CalcOpcValueByItem4DiscretePartTune);
            InSAT.OPC.OpcValue result = this.GetOpcValueByItem(pParam, pFunction);
            return result;
        }

        public unsafe InSAT.OPC.OpcValue CalcOpcValueByItem4DiscretePartTune(CCalcOpcValueParam pParam)
        {
            InSAT.OPC.OpcValue result;
            object item = null;
            OpcQuality quality = OpcQuality.Bad_CommFailure;
            bool bIsCorrectDevice = true;
            DISCRETE_PART_TUNE_TYPE tuneType = (DISCRETE_PART_TUNE_TYPE) pParam.m_iType;
            item = 0;
            quality = OpcQuality.Bad_CommFailure;
            if (pParam.m_pOPCValueArray != this.m_pOPCValuesCollection.m_pDiscretePartTune)
            {
                CGlobals.ThrowFunction("Ошибка при получении ОРС значения (элемент " + pParam.m_pKind + ")", this.m_pIoParameters.m_pService);
            }
            if ((pParam.m_pOPCValueArray[pParam.m_iType].m_pOPCValueWithProp[pParam.m_ItemNumber].m_IsUnknown != 0) || (this.m_pIoParameters.m_IsConnected.m_Value == 0))
            {
                bIsCorrectDevice = false;
            }
            switch (tuneType)
            {
                case DISCRETE_PART_TUNE_TYPE.TYPE:
                    // Pins 0..35 are admitted. Pin 36 and above, unknown items and a disconnected
                    // device get empty text with Bad_CommFailure.
                    if (bIsCorrectDevice && (pParam.m_ItemNumber < 0x24))
                    {
                        string name = "";
                        int number = 0;
                        // foundIndex stays -1 unless the matching loop below finds the pin.
                        int foundIndex = -1;
                        int index = 0;
                        // Each of the 36 discrete pins has a kind byte at 0x4c..0x6f: 0 unused, 1
                        // input, 2 output, 3 ШИМ. For kinds 1..3 the pin is looked up in that
                        // kind's assignment table, and the name carries its position plus one.
                        // Inputs are listed at 0x9c, outputs at 0x78, and the four ШИМ slots at
                        // 0xc0.
                        switch (*((byte*) this.m_pModbusMeasModule + 0x4c + pParam.m_ItemNumber))
                        {
                            case 0:
                                item = "Не исп.";
                                quality = OpcQuality.Good;
                                break;

                            case 1:
                                // The input table has 36 entries at 0x9c..0xbf. The first entry
                                // equal to the pin number wins, so a pin listed twice gets its
                                // lower position.
                                for (index = 0; index < 0x24; index++)
                                {
                                    if (pParam.m_ItemNumber == *((byte*) this.m_pModbusMeasModule + 0x9c + index))
                                    {
                                        foundIndex = index;
                                        break;
                                    }
                                }
                                // The number is two digits, so a pin found at position 2 gives
                                // "03". A pin missing from the table leaves foundIndex at -1, and
                                // the name ends in "00".
                                number = foundIndex + 1;
                                // For example, pin 7 listed at 0x9c + 4 gives foundIndex 4, so the
                                // text ends in "05".
                                name = string.Format("__Вход {0}", number.ToString("D2"));
                                item = name;
                                quality = OpcQuality.Good;
                                break;

                            case 2:
                                // The output table also has 36 entries, at 0x78..0x9b, directly
                                // before the input table.
                                for (index = 0; index < 0x24; index++)
                                {
                                    if (pParam.m_ItemNumber == *((byte*) this.m_pModbusMeasModule + 120 + index))
                                    {
                                        foundIndex = index;
                                        break;
                                    }
                                }
                                number = foundIndex + 1;
                                name = string.Format("Выход {0}", number.ToString("D2"));
                                item = name;
                                quality = OpcQuality.Good;
                                break;

                            case 3:
                                // Only the four ШИМ slots at 0xc0..0xc3 are searched, so the
                                // number is at most "04".
                                for (index = 0; index < 4; index++)
                                {
                                    if (pParam.m_ItemNumber == *((byte*) this.m_pModbusMeasModule + 0xc0 + index))
                                    {
                                        foundIndex = index;
                                        break;
                                    }
                                }
                                number = foundIndex + 1;
                                name = string.Format("ШИМ {0}", number.ToString("D2"));
                                item = name;
                                quality = OpcQuality.Good;
                                break;

                            default:
                                // Kind codes 4..255 show "Ошибка" with Bad quality.
                                item = "Ошибка";
                                quality = OpcQuality.Bad;
                                break;
                        }
                    }
                    else
                    {
                        item = "";
                        quality = OpcQuality.Bad_CommFailure;
                    }
                    break;

                default:
                    // Other types give empty text with Bad quality and are not logged.
                    item = "";
                    quality = OpcQuality.Bad;
                    break;
            }
            result = new InSAT.OPC.OpcValue(item, quality, DateTime.Now);
            return result;
        }

        /// <summary>
        /// Discrete timeouts are two module-wide multipliers. Reads use the m_pDiscretePartTimeouts
        /// cache array.
        /// </summary>
        public InSAT.OPC.OpcValue GetOpcValueByItem4DiscretePartTimeouts(int iType, int ItemNumber, string pKind)
        {
            CCalcOpcValueParam pParam = new CCalcOpcValueParam {
                m_iType = iType,
                m_ItemNumber = ItemNumber,
                m_pKind = pKind,
                m_pOPCValueArray = this.m_pOPCValuesCollection.m_pDiscretePartTimeouts
            };
            CalcOpcValue pFunction = new CalcOpcValue(this.CalcOpcValueByItem4DiscretePartTimeouts);
            InSAT.OPC.OpcValue result = this.GetOpcValueByItem(pParam, pFunction);
            return result;
        }

        public unsafe InSAT.OPC.OpcValue CalcOpcValueByItem4DiscretePartTimeouts(CCalcOpcValueParam pParam)
        {
            InSAT.OPC.OpcValue result;
            object item = null;
            OpcQuality quality = OpcQuality.Bad_CommFailure;
            bool bIsCorrectDevice = true;
            DISCRETE_PART_TIMEOUTS_TYPE timeoutType = (DISCRETE_PART_TIMEOUTS_TYPE) pParam.m_iType;
            item = 0;
            quality = OpcQuality.Bad_CommFailure;
            if (pParam.m_pOPCValueArray != this.m_pOPCValuesCollection.m_pDiscretePartTimeouts)
            {
                CGlobals.ThrowFunction("Ошибка при получении ОРС значения (элемент " + pParam.m_pKind + ")", this.m_pIoParameters.m_pService);
            }
            if ((pParam.m_pOPCValueArray[pParam.m_iType].m_pOPCValueWithProp[pParam.m_ItemNumber].m_IsUnknown != 0) || (this.m_pIoParameters.m_IsConnected.m_Value == 0))
            {
                bIsCorrectDevice = false;
            }
            switch (timeoutType)
            {
                case DISCRETE_PART_TIMEOUTS_TYPE.K_MUL:
                case DISCRETE_PART_TIMEOUTS_TYPE.N_MUL:
                    // ItemNumber is not limited here. K_MUL and N_MUL are single ushorts at 0xc4
                    // and 0xc6 shared by every item.
                    if (bIsCorrectDevice)
                    {
                        switch (timeoutType)
                        {
                            case DISCRETE_PART_TIMEOUTS_TYPE.K_MUL:
                                // Read as a ushort in host byte order at 0xc4.
                                // PrepareAndControlWriteItem_DiscreteTimeouts writes the same
                                // offset in the write image.
                                item = *((ushort*) ((byte*) this.m_pModbusMeasModule + 0xc4));
                                quality = OpcQuality.Good;
                                break;

                            case DISCRETE_PART_TIMEOUTS_TYPE.N_MUL:
                                item = *((ushort*) ((byte*) this.m_pModbusMeasModule + 0xc6));
                                quality = OpcQuality.Good;
                                break;

                            // Not reached, since the outer case admits only K_MUL and N_MUL.
                            default:
                                CGlobals.AddErrorLogMessage("Необрабатываемый тип данных для (элемент " + pParam.m_pKind + ")", this.m_pIoParameters.m_pService);
                                item = (ushort) 0;
                                quality = OpcQuality.Bad_CommFailure;
                                break;
                        }
                    }
                    else
                    {
                        item = (ushort) 0;
                        quality = OpcQuality.Bad_CommFailure;
                    }
                    break;

                default:
                    CGlobals.AddErrorLogMessage("Необрабатываемый тип данных для (элемент " + pParam.m_pKind + ")", this.m_pIoParameters.m_pService);
                    item = (ushort) 0;
                    quality = OpcQuality.Bad;
                    break;
            }
            result = new InSAT.OPC.OpcValue(item, quality, DateTime.Now);
            return result;
        }

        /// <summary>
        /// Read-structure items are the measured input and output bits and the per-pin timeouts.
        /// Reads use the m_pDiscretePartReadStruct cache array.
        /// </summary>
        public InSAT.OPC.OpcValue GetOpcValueByItem4DiscretePartReadStruct(int iType, int ItemNumber, string pKind)
        {
            CCalcOpcValueParam pParam = new CCalcOpcValueParam {
                m_iType = iType,
                m_ItemNumber = ItemNumber,
                m_pKind = pKind,
                m_pOPCValueArray = this.m_pOPCValuesCollection.m_pDiscretePartReadStruct
            };
            CalcOpcValue pFunction = new CalcOpcValue(this.CalcOpcValueByItem4DiscretePartReadStruct);
            InSAT.OPC.OpcValue result = this.GetOpcValueByItem(pParam, pFunction);
            return result;
        }

        public unsafe InSAT.OPC.OpcValue CalcOpcValueByItem4DiscretePartReadStruct(CCalcOpcValueParam pParam)
        {
            OpcQuality quality;
            object item = null;
            byte* bitsPtr = null;
            int isSecondGroup = 0;
            bool bIsCorrectDevice = true;
            DISCRETE_PART_VALUES_READ_STRUCT_TYPE readType = (DISCRETE_PART_VALUES_READ_STRUCT_TYPE) pParam.m_iType;
            item = 0;
            quality = OpcQuality.Bad_CommFailure;
            if (pParam.m_pOPCValueArray != this.m_pOPCValuesCollection.m_pDiscretePartReadStruct)
            {
                CGlobals.ThrowFunction("Ошибка при получении ОРС значения (элемент " + pParam.m_pKind + ")", this.m_pIoParameters.m_pService);
            }
            if ((pParam.m_pOPCValueArray[pParam.m_iType].m_pOPCValueWithProp[pParam.m_ItemNumber].m_IsUnknown != 0) || (this.m_pIoParameters.m_IsConnected.m_Value == 0))
            {
                bIsCorrectDevice = false;
            }
            // Every type starts in the first group; of the handled types, only INPUT_STATE
            // switches to the second.
            isSecondGroup = 0;
            switch (readType)
            {
                // Three types share one pin test: INPUT_STATE and OUTPUT_STATE are bits,
                // RUDIMENT_TIMEOUT is a ushort.
                case DISCRETE_PART_VALUES_READ_STRUCT_TYPE.INPUT_STATE:
                case DISCRETE_PART_VALUES_READ_STRUCT_TYPE.OUTPUT_STATE:
                case DISCRETE_PART_VALUES_READ_STRUCT_TYPE.RUDIMENT_TIMEOUT:
                    // Items 0..35 pass. Others, unknown items and a disconnected device give false
                    // with Bad_CommFailure, subject to the count check at the end.
                    if (bIsCorrectDevice && (pParam.m_ItemNumber < 0x24))
                    {
                        bitsPtr = null;
                        switch (readType)
                        {
                            case DISCRETE_PART_VALUES_READ_STRUCT_TYPE.INPUT_STATE:
                                // Input bits start at 200 (0xc8) and are limited by the count at
                                // 0x72. Output bits at 0xce and the timeouts at 0xd4 are limited
                                // by the count at 0x70.
                                isSecondGroup = 1;
                                // Input bits start at 0xc8, six bytes ahead of the output bits at
                                // 0xce, so each area holds 48 bits for the 36 pins.
                                bitsPtr = (byte*) this.m_pModbusMeasModule + 200;
                                quality = OpcQuality.Good;
                                break;

                            case DISCRETE_PART_VALUES_READ_STRUCT_TYPE.OUTPUT_STATE:
                                isSecondGroup = 0;
                                // No quality is set here; the shared bit read below sets Good for
                                // outputs and inputs alike.
                                bitsPtr = (byte*) this.m_pModbusMeasModule + 0xce;
                                break;

                            case DISCRETE_PART_VALUES_READ_STRUCT_TYPE.RUDIMENT_TIMEOUT:
                                isSecondGroup = 0;
                                // One ushort per item; item 10 reads 0xd4 + 20 = 0xe8.
                                item = *((ushort*) ((byte*) this.m_pModbusMeasModule + 0xd4 + (pParam.m_ItemNumber * 2)));
                                quality = OpcQuality.Good;
                                break;

                            default:
                                CGlobals.AddErrorLogMessage("Необрабатываемый тип данных для (элемент " + pParam.m_pKind + ")", this.m_pIoParameters.m_pService);
                                item = false;
                                quality = OpcQuality.Bad;
                                break;
                        }
                        // Input and output states share this single bit read. RUDIMENT_TIMEOUT
                        // leaves bitsPtr null and keeps its ushort.
                        if (bitsPtr != null)
                        {
                            // gGetBit reads bit number ItemNumber from the chosen area, and any
                            // nonzero result becomes true.
                            byte bit = CGlobals.gGetBit(bitsPtr, pParam.m_ItemNumber);
                            bool flag = (bit > 0) ? true : false;
                            item = flag;
                            quality = OpcQuality.Good;
                        }
                    }
                    else
                    {
                        item = false;
                        quality = OpcQuality.Bad_CommFailure;
                    }
                    break;

                default:
                    CGlobals.AddErrorLogMessage("Необрабатываемый тип данных для (элемент " + pParam.m_pKind + ")", this.m_pIoParameters.m_pService);
                    item = false;
                    quality = OpcQuality.Bad;
                    break;
            }
            // This check runs after the switch and overrides every earlier quality, including
            // Bad_CommFailure from a disconnected device. An item at or beyond the configured
            // count always reports Bad_ConfigurationError. The counts come from the measured
            // image, so after Clear has zeroed them every item of this source reports
            // Bad_ConfigurationError.
            if (isSecondGroup != 0)
            {
                if (pParam.m_ItemNumber >= *((ushort*) ((byte*) this.m_pModbusMeasModule + 0x72)))
                {
                    quality = OpcQuality.Bad_ConfigurationError;
                }
            }
            else if (pParam.m_ItemNumber >= *((ushort*) ((byte*) this.m_pModbusMeasModule + 0x70)))
            {
                quality = OpcQuality.Bad_ConfigurationError;
            }
            InSAT.OPC.OpcValue result = new InSAT.OPC.OpcValue(item, quality, DateTime.Now);
            return result;
        }

        /// <summary>
        /// Write-structure items read back what was stored in the write image. Reads use the
        /// m_pDiscretePartWriteStruct cache array, which the write handler marks for update after
        /// each accepted write.
        /// </summary>
        public InSAT.OPC.OpcValue GetOpcValueByItem4DiscretePartWriteStruct(int iType, int ItemNumber, string pKind)
        {
            CCalcOpcValueParam pParam = new CCalcOpcValueParam {
                m_iType = iType,
                m_ItemNumber = ItemNumber,
                m_pKind = pKind,
                m_pOPCValueArray = this.m_pOPCValuesCollection.m_pDiscretePartWriteStruct
            };
            CalcOpcValue pFunction = new CalcOpcValue(this.CalcOpcValueByItem4DiscretePartWriteStruct);
            InSAT.OPC.OpcValue result = this.GetOpcValueByItem(pParam, pFunction);
            return result;
        }

        public unsafe InSAT.OPC.OpcValue CalcOpcValueByItem4DiscretePartWriteStruct(CCalcOpcValueParam pParam)
        {
            OpcQuality quality;
            object item = null;
            int isSecondGroup = 0;
            bool bIsCorrectDevice = true;
            // Values come from the write image, so these items show what
            // PrepareAndControlWriteItem_DiscreteWriteStruct last stored, not what was measured.
            // The pin counts in the final check come from the measured image.
            byte* writeModule = (byte*) this.m_pModbusMeasModule4Write;
            DISCRETE_PART_VALUES_WRITE_STRUCT_TYPE writeType = (DISCRETE_PART_VALUES_WRITE_STRUCT_TYPE) pParam.m_iType;
            item = 0;
            quality = OpcQuality.Bad_CommFailure;
            if (pParam.m_pOPCValueArray != this.m_pOPCValuesCollection.m_pDiscretePartWriteStruct)
            {
                CGlobals.ThrowFunction("Ошибка при получении ОРС значения (элемент " + pParam.m_pKind + ")", this.m_pIoParameters.m_pService);
            }
            if ((pParam.m_pOPCValueArray[pParam.m_iType].m_pOPCValueWithProp[pParam.m_ItemNumber].m_IsUnknown != 0) || (this.m_pIoParameters.m_IsConnected.m_Value == 0))
            {
                bIsCorrectDevice = false;
            }
            isSecondGroup = 0;
            switch (writeType)
            {
                // The fifteen listed types share the pin and connection test below. Anything else
                // goes to the logged default with Bad quality.
                case DISCRETE_PART_VALUES_WRITE_STRUCT_TYPE.DESIRED_STATE:
                case DISCRETE_PART_VALUES_WRITE_STRUCT_TYPE.WORK_TIMEOUT:
                case DISCRETE_PART_VALUES_WRITE_STRUCT_TYPE.TIMEOUT_AUX:
                case DISCRETE_PART_VALUES_WRITE_STRUCT_TYPE.RULE:
                case DISCRETE_PART_VALUES_WRITE_STRUCT_TYPE.INPUT_NO_1:
                case DISCRETE_PART_VALUES_WRITE_STRUCT_TYPE.INPUT_STATE_1:
                case DISCRETE_PART_VALUES_WRITE_STRUCT_TYPE.INPUT_NO_2:
                case DISCRETE_PART_VALUES_WRITE_STRUCT_TYPE.INPUT_STATE_2:
                case DISCRETE_PART_VALUES_WRITE_STRUCT_TYPE.INPUT_NO_3:
                case DISCRETE_PART_VALUES_WRITE_STRUCT_TYPE.INPUT_STATE_3:
                case DISCRETE_PART_VALUES_WRITE_STRUCT_TYPE.MASKA:
                case DISCRETE_PART_VALUES_WRITE_STRUCT_TYPE.IS_TRIGGER:
                case DISCRETE_PART_VALUES_WRITE_STRUCT_TYPE.TRIGGER_TO_RESET:
                case DISCRETE_PART_VALUES_WRITE_STRUCT_TYPE.TIMEOUT_ANTIDREB:
                case DISCRETE_PART_VALUES_WRITE_STRUCT_TYPE.COMMAND_TO_WRITE:
                    // Pins 0..35 only. Other items, unknown ones and a disconnected device give
                    // false with Bad_CommFailure before the final count check.
                    if (bIsCorrectDevice && (pParam.m_ItemNumber < 0x24))
                    {
                        byte inputNo;
                        switch (writeType)
                        {
                            case DISCRETE_PART_VALUES_WRITE_STRUCT_TYPE.DESIRED_STATE:
                                isSecondGroup = 0;
                                // DESIRED_STATE is one bit per pin in the five bytes 0x169..0x16d.
                                item = CGlobals.gGetBit(writeModule + 0x169, pParam.m_ItemNumber) > 0;
                                quality = OpcQuality.Good;
                                break;

                            case DISCRETE_PART_VALUES_WRITE_STRUCT_TYPE.WORK_TIMEOUT:
                                isSecondGroup = 0;
                                // One ushort per pin; item 4 reads 0x16e + 8 = 0x176. The 36
                                // ushorts end at 0x1b6, where TIMEOUT_AUX begins.
                                item = *((ushort*) (writeModule + 0x16e + (pParam.m_ItemNumber * 2)));
                                quality = OpcQuality.Good;
                                break;

                            case DISCRETE_PART_VALUES_WRITE_STRUCT_TYPE.TIMEOUT_AUX:
                                isSecondGroup = 0;
                                // One byte per pin at 0x1b6..0x1d9, widened to ushort for
                                // publishing, so its range is 0..255.
                                item = (ushort) *(writeModule + 0x1b6 + pParam.m_ItemNumber);
                                quality = OpcQuality.Good;
                                break;

                            case DISCRETE_PART_VALUES_WRITE_STRUCT_TYPE.RULE:
                                isSecondGroup = 0;
                                // RULE bits start at 0x255, right after the three input-state bit
                                // areas.
                                item = CGlobals.gGetBit(writeModule + 0x255, pParam.m_ItemNumber) > 0;
                                quality = OpcQuality.Good;
                                break;

                            case DISCRETE_PART_VALUES_WRITE_STRUCT_TYPE.INPUT_NO_1:
                                isSecondGroup = 0;
                                // Input numbers are stored 0-based, with 0xff meaning none, and
                                // shown 1-based with 0xff unchanged. Stored 0 shows as 1.
                                inputNo = *(writeModule + 0x1da + (pParam.m_ItemNumber * 3));
                                if (inputNo != 0xff)
                                {
                                    inputNo = (byte) (inputNo + 1);
                                }
                                item = inputNo;
                                quality = OpcQuality.Good;
                                break;

                            case DISCRETE_PART_VALUES_WRITE_STRUCT_TYPE.INPUT_STATE_1:
                                isSecondGroup = 0;
                                // The three input-state bit areas are five bytes each, at 0x246,
                                // 0x24b and 0x250.
                                item = CGlobals.gGetBit(writeModule + 0x246, pParam.m_ItemNumber) > 0;
                                quality = OpcQuality.Good;
                                break;

                            case DISCRETE_PART_VALUES_WRITE_STRUCT_TYPE.INPUT_NO_2:
                                isSecondGroup = 0;
                                // The second byte of the pin's triple; item 2 reads 0x1da + 6 + 1
                                // = 0x1e1.
                                inputNo = *(writeModule + 0x1da + (pParam.m_ItemNumber * 3) + 1);
                                if (inputNo != 0xff)
                                {
                                    inputNo = (byte) (inputNo + 1);
                                }
                                item = inputNo;
                                quality = OpcQuality.Good;
                                break;

                            case DISCRETE_PART_VALUES_WRITE_STRUCT_TYPE.INPUT_STATE_2:
                                isSecondGroup = 0;
                                item = CGlobals.gGetBit(writeModule + 0x24b, pParam.m_ItemNumber) > 0;
                                quality = OpcQuality.Good;
                                break;

                            case DISCRETE_PART_VALUES_WRITE_STRUCT_TYPE.INPUT_NO_3:
                                isSecondGroup = 0;
                                // The third byte of the triple. The 36 triples end at 0x1da + 108
                                // = 0x246, where the first input-state bits start.
                                inputNo = *(writeModule + 0x1da + (pParam.m_ItemNumber * 3) + 2);
                                if (inputNo != 0xff)
                                {
                                    inputNo = (byte) (inputNo + 1);
                                }
                                item = inputNo;
                                quality = OpcQuality.Good;
                                break;

                            case DISCRETE_PART_VALUES_WRITE_STRUCT_TYPE.INPUT_STATE_3:
                                isSecondGroup = 0;
                                item = CGlobals.gGetBit(writeModule + 0x250, pParam.m_ItemNumber) > 0;
                                quality = OpcQuality.Good;
                                break;

                            case DISCRETE_PART_VALUES_WRITE_STRUCT_TYPE.MASKA:
                                isSecondGroup = 0;
                                // MASKA bits occupy 0x164..0x168, directly before the
                                // DESIRED_STATE bits.
                                item = CGlobals.gGetBit(writeModule + 0x164, pParam.m_ItemNumber) > 0;
                                quality = OpcQuality.Good;
                                break;

                            case DISCRETE_PART_VALUES_WRITE_STRUCT_TYPE.IS_TRIGGER:
                                isSecondGroup = 1;
                                // Second-group pins share the bit areas of the first group and
                                // start after the first group's pins. With 20 pins counted at
                                // 0x70, item 3 reads bit 23.
                                item = CGlobals.gGetBit(writeModule + 0x164, *((ushort*) (writeModule + 0x70)) + pParam.m_ItemNumber) > 0;
                                quality = OpcQuality.Good;
                                break;

                            case DISCRETE_PART_VALUES_WRITE_STRUCT_TYPE.TRIGGER_TO_RESET:
                                isSecondGroup = 1;
                                // TRIGGER_TO_RESET shares the DESIRED_STATE bit area, shifted by
                                // the first-group count in the same way as IS_TRIGGER.
                                item = CGlobals.gGetBit(writeModule + 0x169, *((ushort*) (writeModule + 0x70)) + pParam.m_ItemNumber) > 0;
                                quality = OpcQuality.Good;
                                break;

                            case DISCRETE_PART_VALUES_WRITE_STRUCT_TYPE.TIMEOUT_ANTIDREB:
                                isSecondGroup = 1;
                                // TIMEOUT_ANTIDREB shares the WORK_TIMEOUT ushorts. With 20
                                // first-group pins, item 3 reads 0x16e + 46 = 0x19c.
                                item = *((ushort*) (writeModule + 0x16e + ((*((ushort*) ((byte*) this.m_pModbusMeasModule + 0x70)) + pParam.m_ItemNumber) * 2)));
                                quality = OpcQuality.Good;
                                break;

                            // A write trigger rather than a stored value. It always reads false
                            // with Good quality.
                            case DISCRETE_PART_VALUES_WRITE_STRUCT_TYPE.COMMAND_TO_WRITE:
                                // Because GetOpcValueByItem caches it, this false stays in place
                                // until an accepted write flags the array again.
                                item = false;
                                quality = OpcQuality.Good;
                                break;

                            default:
                                CGlobals.AddErrorLogMessage("Необрабатываемый тип данных для (элемент " + pParam.m_pKind + ")", this.m_pIoParameters.m_pService);
                                // Not reached, since the outer case admits only the fifteen
                                // handled types.
                                item = 0;
                                quality = OpcQuality.Bad;
                                break;
                        }
                    }
                    else
                    {
                        item = false;
                        quality = OpcQuality.Bad_CommFailure;
                    }
                    break;

                default:
                    CGlobals.AddErrorLogMessage("Необрабатываемый тип данных для (элемент " + pParam.m_pKind + ")", this.m_pIoParameters.m_pService);
                    item = false;
                    quality = OpcQuality.Bad;
                    break;
            }
            // COMMAND_TO_WRITE has no pin and is the only type that skips this check. IS_TRIGGER,
            // TRIGGER_TO_RESET and TIMEOUT_ANTIDREB are limited by the second count at 0x72 and
            // the rest by the count at 0x70. The override replaces any earlier quality, as in the
            // read structure.
            if (writeType != DISCRETE_PART_VALUES_WRITE_STRUCT_TYPE.COMMAND_TO_WRITE)
            {
                if (isSecondGroup != 0)
                {
                    if (pParam.m_ItemNumber >= *((ushort*) ((byte*) this.m_pModbusMeasModule + 0x72)))
                    {
                        quality = OpcQuality.Bad_ConfigurationError;
                    }
                }
                else if (pParam.m_ItemNumber >= *((ushort*) ((byte*) this.m_pModbusMeasModule + 0x70)))
                {
                    quality = OpcQuality.Bad_ConfigurationError;
                }
            }
            return new InSAT.OPC.OpcValue(item, quality, DateTime.Now);
        }

        /// <summary>
        /// ШИМ reads cover four current values. Reads use the m_pDiscretePartShim cache array.
        /// </summary>
        public InSAT.OPC.OpcValue GetOpcValueByItem4DiscretePartShim(int iType, int ItemNumber, string pKind)
        {
            CCalcOpcValueParam pParam = new CCalcOpcValueParam {
                m_iType = iType,
                m_ItemNumber = ItemNumber,
                m_pKind = pKind,
                m_pOPCValueArray = this.m_pOPCValuesCollection.m_pDiscretePartShim
            };
            CalcOpcValue pFunction = new CalcOpcValue(this.CalcOpcValueByItem4DiscretePartShim);
            InSAT.OPC.OpcValue result = this.GetOpcValueByItem(pParam, pFunction);
            return result;
        }

        public unsafe InSAT.OPC.OpcValue CalcOpcValueByItem4DiscretePartShim(CCalcOpcValueParam pParam)
        {
            InSAT.OPC.OpcValue result;
            object item = null;
            OpcQuality quality = OpcQuality.Bad_CommFailure;
            bool bIsCorrectDevice = true;
            DISCRETE_PART_SHIM_TYPE shimType = (DISCRETE_PART_SHIM_TYPE) pParam.m_iType;
            item = 0;
            quality = OpcQuality.Bad_CommFailure;
            if (pParam.m_pOPCValueArray != this.m_pOPCValuesCollection.m_pDiscretePartShim)
            {
                CGlobals.ThrowFunction("Ошибка при получении ОРС значения (элемент " + pParam.m_pKind + ")", this.m_pIoParameters.m_pService);
            }
            if ((pParam.m_pOPCValueArray[pParam.m_iType].m_pOPCValueWithProp[pParam.m_ItemNumber].m_IsUnknown != 0) || (this.m_pIoParameters.m_IsConnected.m_Value == 0))
            {
                bIsCorrectDevice = false;
            }
            switch (shimType)
            {
                case DISCRETE_PART_SHIM_TYPE.CURRENT:
                    // Only slots 0..3 exist. Other slots, unknown items and a disconnected device
                    // get 0 with Bad_CommFailure.
                    if (bIsCorrectDevice && (pParam.m_ItemNumber < 4))
                    {
                        if (shimType != DISCRETE_PART_SHIM_TYPE.CURRENT)
                        {
                            CGlobals.AddErrorLogMessage("Необрабатываемый тип данных для (элемент " + pParam.m_pKind + ")", this.m_pIoParameters.m_pService);
                            item = 0f;
                            quality = OpcQuality.Bad;
                        }
                        else
                        {
                            // Four floats from 0x260; item 2 reads 0x268.
                            item = *((float*) ((byte*) this.m_pModbusMeasModule + 0x260 + (pParam.m_ItemNumber * 4)));
                            quality = OpcQuality.Good;
                        }
                    }
                    else
                    {
                        item = 0f;
                        quality = OpcQuality.Bad_CommFailure;
                    }
                    break;

                default:
                    // Unknown types are logged and get Bad, which the count check below may still
                    // turn into Bad_ConfigurationError.
                    CGlobals.AddErrorLogMessage("Необрабатываемый тип данных для (элемент " + pParam.m_pKind + ")", this.m_pIoParameters.m_pService);
                    item = 0f;
                    quality = OpcQuality.Bad;
                    break;
            }
            // The four ШИМ slots are limited by the count at 0x74. Like the discrete checks, this
            // runs last and replaces any earlier quality.
            if (pParam.m_ItemNumber >= *((ushort*) ((byte*) this.m_pModbusMeasModule + 0x74)))
            {
                quality = OpcQuality.Bad_ConfigurationError;
            }
            result = new InSAT.OPC.OpcValue(item, quality, DateTime.Now);
            return result;
        }

        /// <summary>
        /// Routes an OPC write to the handler for its source. Zero means refused, and every zero is
        /// logged as a refused write. Sources without a handler keep 0: device info, the analog
        /// parts, discrete tunes and the read structure, plus any unlisted source. A nonzero result
        /// is accepted and passed back unchanged. PrepareAndControlWriteItem_DiscreteWriteStruct
        /// returns -1 for a stored field and 1 for COMMAND_TO_WRITE.
        /// </summary>
        public int PrepareAndControlWriteItem(object write_value, BIG_SOURCE_NAME bigSourceName, int iType, int ItemNumber, string pKind)
        {
            // 0 is the refusal value, so a source without a case or a handler stays refused.
            int result = 0;
            switch (bigSourceName)
            {
                case BIG_SOURCE_NAME.DEVICE_INFO:
                    result = 0;
                    break;

                case BIG_SOURCE_NAME.COMM_PORT:
                    result = this.PrepareAndControlWriteItem_CommPort(write_value, bigSourceName, iType, ItemNumber, pKind);
                    break;

                case BIG_SOURCE_NAME.DEVICE_STATUS:
                    result = this.PrepareAndControlWriteItem_DeviceStatus(write_value, bigSourceName, iType, ItemNumber, pKind);
                    break;

                case BIG_SOURCE_NAME.WATCH_DOG:
                    result = this.PrepareAndControlWriteItem_WatchDog(write_value, bigSourceName, iType, ItemNumber, pKind);
                    break;

                case BIG_SOURCE_NAME.IDENTIFICATION:
                    result = this.PrepareAndControlWriteItem_Identification(write_value, bigSourceName, iType, ItemNumber, pKind);
                    break;

                case BIG_SOURCE_NAME.ANALOG_PART_TUNES:
                    result = 0;
                    break;

                case BIG_SOURCE_NAME.ANALOG_PART_TECH_VALUES:
                    result = 0;
                    break;

                case BIG_SOURCE_NAME.ANALOG_PART_FIRST_VALUES:
                    result = 0;
                    break;

                // result keeps its initial 0, so these writes are refused like the explicit ones.
                case BIG_SOURCE_NAME.ANALOG_PART_NS:
                    break;

                case BIG_SOURCE_NAME.ANALOG_PART_SECOND_VALUES:
                    result = 0;
                    break;

                case BIG_SOURCE_NAME.DISCRETE_PART_TUNES:
                    break;

                case BIG_SOURCE_NAME.DISCRETE_PART_TIMEOUTS:
                    result = this.PrepareAndControlWriteItem_DiscreteTimeouts(write_value, bigSourceName, iType, ItemNumber, pKind);
                    break;

                case BIG_SOURCE_NAME.DISCRETE_PART_VALUES_READ_STRUCT:
                    break;

                case BIG_SOURCE_NAME.DISCRETE_PART_VALUES_WRITE_STRUCT:
                    result = this.PrepareAndControlWriteItem_DiscreteWriteStruct(write_value, bigSourceName, iType, ItemNumber, pKind);
                    break;

                case BIG_SOURCE_NAME.DISCRETE_PART_SHIM:
                    result = this.PrepareAndControlWriteItem_DiscreteShim(write_value, bigSourceName, iType, ItemNumber, pKind);
                    break;
            }
            if (result == 0)
            {
                // One refusal message covers every cause: a source without a handler, a value that
                // failed a check, or a conversion that threw. Handlers log their own details first
                // where they have any.
                CGlobals.AddLogMessage("Запрос на запись отклонен. Запись в устройство не производилась!", this.m_pIoParameters.m_pService);
            }
            // Handler results other than 0 come back unchanged, so callers see -1 for a stored
            // write-structure field and 1 for the other accepted writes.
            return result;
        }

        /// <summary>
        /// Stores one comm-port setting in the write image. Each conversion runs before its store.
        /// A value that Convert cannot turn into the target type therefore throws, is logged with
        /// pKind and leaves the buffer untouched; 300 for NET_ADDRESS overflows a byte and is
        /// refused.
        /// </summary>
        public unsafe int PrepareAndControlWriteItem_CommPort(object write_value, BIG_SOURCE_NAME bigSourceName, int iType, int ItemNumber, string pKind)
        {
            // Accepted unless a branch below sets 0 or a conversion throws into the catch.
            int result = 1;
            uint baudIndex = 0;
            uint protocolType = 0;
            COMM_PORT_TYPE portType = (COMM_PORT_TYPE) iType;
            try
            {
                switch (portType)
                {
                    // The address byte at 0x3b accepts any 0..255.
                    case COMM_PORT_TYPE.NET_ADDRESS:
                        *((byte*) this.m_pModbusMeasModule4Write + 0x3b) = Convert.ToByte(write_value);
                        break;

                    // Convert.ToUInt32 rounds a double to the nearest integer, so 9600.4 is
                    // accepted as 9600. A negative number throws and is refused in the catch.
                    case COMM_PORT_TYPE.BAUD_RATE:
                        // Only these ten rates are accepted. They are stored as codes 1..10, which
                        // the read side decrements to its table index: 9600 is stored as 4 and
                        // read back as case 3, 0x2580.
                        switch (Convert.ToUInt32(write_value))
                        {
                            case 1200:
                                baudIndex = 1;
                                break;

                            case 2400:
                                baudIndex = 2;
                                break;

                            case 4800:
                                baudIndex = 3;
                                break;

                            case 9600:
                                baudIndex = 4;
                                break;

                            case 14400:
                                baudIndex = 5;
                                break;

                            case 19200:
                                baudIndex = 6;
                                break;

                            case 28800:
                                baudIndex = 7;
                                break;

                            case 38400:
                                baudIndex = 8;
                                break;

                            case 57600:
                                baudIndex = 9;
                                break;

                            case 115200:
                                baudIndex = 10;
                                break;

                            default:
                                // Any other rate, for example 600, is refused and the baud byte is
                                // left unchanged.
                                result = 0;
                                break;
                        }
                        if (result != 0)
                        {
                            *((sbyte*) ((byte*) this.m_pModbusMeasModule4Write + 60)) = (sbyte) baudIndex;
                        }
                        break;

                    // Any 0..65535 is accepted as the rx timeout. Larger or negative values throw
                    // in Convert.ToUInt16 and are refused in the catch.
                    case COMM_PORT_TYPE.RX_TIMEOUT:
                        *((ushort*) ((byte*) this.m_pModbusMeasModule4Write + 0x38)) = Convert.ToUInt16(write_value);
                        break;

                    case COMM_PORT_TYPE.PROTOCOL_TYPE:
                        // Protocol types 0, 1 and 2 are the only accepted values, stored in the
                        // byte at 0x3d.
                        protocolType = Convert.ToUInt32(write_value);
                        switch (protocolType)
                        {
                            case 0:
                            case 1:
                            case 2:
                                break;

                            default:
                                result = 0;
                                break;
                        }
                        if (result != 0)
                        {
                            *((sbyte*) ((byte*) this.m_pModbusMeasModule4Write + 0x3d)) = (sbyte) protocolType;
                        }
                        break;

                    default:
                        // An unknown type is logged with the handler name and refused.
                        CGlobals.AddErrorLogMessage("PrepareAndControlWriteItem_CommPort (1) : Необрабатываемый тип данных для (элемент " + pKind + ")", this.m_pIoParameters.m_pService);
                        result = 0;
                        break;
                }
            }
            catch (Exception exception)
            {
                // The logged text is the exception message followed by pKind in parentheses.
                string message = exception.Message + " (";
                message = message + pKind + " )";
                CGlobals.AddErrorLogMessage(message, this.m_pIoParameters.m_pService);
                result = 0;
            }
            // After any accepted comm-port write, byte 0x3a is derived again from the protocol
            // byte now in the write image: 7 for protocol 2, 6 otherwise. It follows the protocol
            // even when the write changed a different field.
            if (result != 0)
            {
                if (*((byte*) this.m_pModbusMeasModule4Write + 0x3d) == 2)
                {
                    *((sbyte*) ((byte*) this.m_pModbusMeasModule4Write + 0x3a)) = 7;
                }
                else
                {
                    *((sbyte*) ((byte*) this.m_pModbusMeasModule4Write + 0x3a)) = 6;
                }
            }
            return result;
        }

        /// <summary>
        /// Both timeouts are refused while the write image counts no first-group pins (0 at 0x70).
        /// Negative values or values above 65535 throw in Convert.ToUInt16 and are refused.
        /// </summary>
        public unsafe int PrepareAndControlWriteItem_DiscreteTimeouts(object write_value, BIG_SOURCE_NAME bigSourceName, int iType, int ItemNumber, string pKind)
        {
            int result = 1;
            DISCRETE_PART_TIMEOUTS_TYPE timeoutType = (DISCRETE_PART_TIMEOUTS_TYPE) iType;
            try
            {
                switch (timeoutType)
                {
                    // Each multiplier is stored as a ushort at 0xc4 or 0xc6, the same offsets
                    // CalcOpcValueByItem4DiscretePartTimeouts reads from the measured image.
                    case DISCRETE_PART_TIMEOUTS_TYPE.K_MUL:
                        // The count is a ushort, so this test is true only when it is 0.
                        if (*((ushort*) ((byte*) this.m_pModbusMeasModule4Write + 0x70)) <= 0)
                        {
                            result = 0;
                        }
                        else
                        {
                            *((ushort*) ((byte*) this.m_pModbusMeasModule4Write + 0xc4)) = Convert.ToUInt16(write_value);
                            result = 1;
                        }
                        break;

                    case DISCRETE_PART_TIMEOUTS_TYPE.N_MUL:
                        if (*((ushort*) ((byte*) this.m_pModbusMeasModule4Write + 0x70)) <= 0)
                        {
                            result = 0;
                        }
                        else
                        {
                            *((ushort*) ((byte*) this.m_pModbusMeasModule4Write + 0xc6)) = Convert.ToUInt16(write_value);
                            result = 1;
                        }
                        break;

                    default:
                        // An unknown type is logged with the handler name and refused.
                        CGlobals.AddErrorLogMessage("PrepareAndControlWriteItem_DiscreteTimeouts (1) : Необрабатываемый тип данных для (элемент " + pKind + ")", this.m_pIoParameters.m_pService);
                        result = 0;
                        break;
                }
            }
            catch (Exception exception)
            {
                string message = exception.Message + " (";
                message = message + pKind + " )";
                CGlobals.AddErrorLogMessage(message, this.m_pIoParameters.m_pService);
                result = 0;
            }
            return result;
        }

        /// <summary>
        /// Stores one field of the discrete write structure. It returns -1 for a stored field, 1
        /// for an accepted COMMAND_TO_WRITE and 0 for a refusal. First-group fields need a nonzero
        /// count at 0x70 in the write image. Second-group fields need a nonzero count at 0x72, and
        /// the shifted pin (count at 0x70 plus ItemNumber) must be below 0x24.
        /// </summary>
        public unsafe int PrepareAndControlWriteItem_DiscreteWriteStruct(object write_value, BIG_SOURCE_NAME bigSourceName, int iType, int ItemNumber, string pKind)
        {
            int result = 1;
            int value;
            int bit;
            // All offsets below are in the write image, including the pin counts at 0x70 and 0x72
            // that gate the writes.
            byte* writeModule = (byte*) this.m_pModbusMeasModule4Write;
            DISCRETE_PART_VALUES_WRITE_STRUCT_TYPE writeType = (DISCRETE_PART_VALUES_WRITE_STRUCT_TYPE) iType;
            // Every field except COMMAND_TO_WRITE is stored per pin, so ItemNumber must be 0..35.
            // COMMAND_TO_WRITE has no pin and skips the check.
            if ((writeType != DISCRETE_PART_VALUES_WRITE_STRUCT_TYPE.COMMAND_TO_WRITE) && ((ItemNumber < 0) || (ItemNumber >= 0x24)))
            {
                return 0;
            }
            try
            {
                switch (writeType)
                {
                    case DISCRETE_PART_VALUES_WRITE_STRUCT_TYPE.DESIRED_STATE:
                        // Each first-group case needs a nonzero count at 0x70 but does not compare
                        // ItemNumber with that count. The 0..35 check above is the only pin limit.
                        if (*((ushort*) (writeModule + 0x70)) > 0)
                        {
                            // Convert.ToUInt32 turns true into 1 and throws on negative numbers,
                            // which refuses the write. Only the low byte reaches gPutBit, so 256
                            // arrives as 0.
                            value = (int) Convert.ToUInt32(write_value);
                            CGlobals.gPutBit(writeModule + 0x169, ItemNumber, (byte) value);
                            result = -1;
                        }
                        else
                        {
                            result = 0;
                        }
                        break;

                    case DISCRETE_PART_VALUES_WRITE_STRUCT_TYPE.WORK_TIMEOUT:
                        // Convert.ToUInt16 throws for values outside 0..65535, so 70000 is refused
                        // and the slot keeps its old value.
                        if (*((ushort*) (writeModule + 0x70)) > 0)
                        {
                            *((ushort*) (writeModule + 0x16e + (ItemNumber * 2))) = Convert.ToUInt16(write_value);
                            result = -1;
                        }
                        else
                        {
                            result = 0;
                        }
                        break;

                    case DISCRETE_PART_VALUES_WRITE_STRUCT_TYPE.TIMEOUT_AUX:
                        // Only the low byte is kept: 300 is stored as 44 and reads back as 44.
                        if (*((ushort*) (writeModule + 0x70)) > 0)
                        {
                            *((sbyte*) (writeModule + 0x1b6 + ItemNumber)) = (sbyte) Convert.ToUInt16(write_value);
                            result = -1;
                        }
                        else
                        {
                            result = 0;
                        }
                        break;

                    case DISCRETE_PART_VALUES_WRITE_STRUCT_TYPE.RULE:
                        if (*((ushort*) (writeModule + 0x70)) > 0)
                        {
                            // RULE uses the same conversion as DESIRED_STATE: true becomes 1, and
                            // only the low byte of the number reaches gPutBit.
                            value = (int) Convert.ToUInt32(write_value);
                            CGlobals.gPutBit(writeModule + 0x255, ItemNumber, (byte) value);
                            result = -1;
                        }
                        else
                        {
                            result = 0;
                        }
                        break;

                    case DISCRETE_PART_VALUES_WRITE_STRUCT_TYPE.INPUT_NO_1:
                        if (*((ushort*) (writeModule + 0x70)) > 0)
                        {
                            // A value of 40 passes the conversion but fails the range test below
                            // and is refused.
                            value = (int) Convert.ToUInt32(write_value);
                            // Accepts input numbers 0..35 and 0xff (none); others are refused.
                            // Numbers are stored 0-based, so 5 is stored as 4. Writing 0 stores
                            // -1, the same byte as 0xff, so it reads back as 0xff.
                            if (((value >= 0) && (value < 0x24)) || (value == 0xff))
                            {
                                if (value != 0xff)
                                {
                                    value--;
                                }
                                *((sbyte*) (writeModule + 0x1da + (ItemNumber * 3))) = (sbyte) value;
                                result = -1;
                            }
                            else
                            {
                                result = 0;
                            }
                        }
                        else
                        {
                            result = 0;
                        }
                        break;

                    case DISCRETE_PART_VALUES_WRITE_STRUCT_TYPE.INPUT_STATE_1:
                        if (*((ushort*) (writeModule + 0x70)) > 0)
                        {
                            value = (int) Convert.ToUInt32(write_value);
                            // Same handling as DESIRED_STATE, into the first input-state bit area
                            // at 0x246.
                            CGlobals.gPutBit(writeModule + 0x246, ItemNumber, (byte) value);
                            result = -1;
                        }
                        else
                        {
                            result = 0;
                        }
                        break;

                    case DISCRETE_PART_VALUES_WRITE_STRUCT_TYPE.INPUT_NO_2:
                        if (*((ushort*) (writeModule + 0x70)) > 0)
                        {
                            value = (int) Convert.ToUInt32(write_value);
                            // Same rule as INPUT_NO_1, stored in the second byte of the pin's
                            // triple.
                            if (((value >= 0) && (value < 0x24)) || (value == 0xff))
                            {
                                if (value != 0xff)
                                {
                                    value--;
                                }
                                *((sbyte*) (writeModule + 0x1da + (ItemNumber * 3) + 1)) = (sbyte) value;
                                result = -1;
                            }
                            else
                            {
                                result = 0;
                            }
                        }
                        else
                        {
                            result = 0;
                        }
                        break;

                    case DISCRETE_PART_VALUES_WRITE_STRUCT_TYPE.INPUT_STATE_2:
                        if (*((ushort*) (writeModule + 0x70)) > 0)
                        {
                            value = (int) Convert.ToUInt32(write_value);
                            // Same handling as DESIRED_STATE, into the second input-state bit area
                            // at 0x24b.
                            CGlobals.gPutBit(writeModule + 0x24b, ItemNumber, (byte) value);
                            result = -1;
                        }
                        else
                        {
                            result = 0;
                        }
                        break;

                    case DISCRETE_PART_VALUES_WRITE_STRUCT_TYPE.INPUT_NO_3:
                        if (*((ushort*) (writeModule + 0x70)) > 0)
                        {
                            value = (int) Convert.ToUInt32(write_value);
                            // Same rule as INPUT_NO_1, stored in the third byte of the pin's
                            // triple.
                            if (((value >= 0) && (value < 0x24)) || (value == 0xff))
                            {
                                if (value != 0xff)
                                {
                                    value--;
                                }
                                *((sbyte*) (writeModule + 0x1da + (ItemNumber * 3) + 2)) = (sbyte) value;
                                result = -1;
                            }
                            else
                            {
                                result = 0;
                            }
                        }
                        else
                        {
                            result = 0;
                        }
                        break;

                    case DISCRETE_PART_VALUES_WRITE_STRUCT_TYPE.INPUT_STATE_3:
                        if (*((ushort*) (writeModule + 0x70)) > 0)
                        {
                            value = (int) Convert.ToUInt32(write_value);
                            // Same handling as DESIRED_STATE, into the third input-state bit area
                            // at 0x250.
                            CGlobals.gPutBit(writeModule + 0x250, ItemNumber, (byte) value);
                            result = -1;
                        }
                        else
                        {
                            result = 0;
                        }
                        break;

                    case DISCRETE_PART_VALUES_WRITE_STRUCT_TYPE.MASKA:
                        if (*((ushort*) (writeModule + 0x70)) > 0)
                        {
                            value = (int) Convert.ToUInt32(write_value);
                            // Any nonzero value sets the mask bit. Unlike the other bit fields, it
                            // is reduced to 0 or 1 before gPutBit.
                            if (value > 0)
                            {
                                bit = 1;
                            }
                            else
                            {
                                bit = 0;
                            }
                            CGlobals.gPutBit(writeModule + 0x164, ItemNumber, (byte) bit);
                            result = -1;
                        }
                        else
                        {
                            result = 0;
                        }
                        break;

                    case DISCRETE_PART_VALUES_WRITE_STRUCT_TYPE.IS_TRIGGER:
                        // Second-group pins follow the first group in the same bit area. With 20
                        // first-group pins, item 3 writes bit 23, and the sum must stay below
                        // 0x24.
                        if ((*((ushort*) (writeModule + 0x72)) > 0) && ((*((ushort*) (writeModule + 0x70)) + ItemNumber) < 0x24))
                        {
                            // Convert.ToBoolean accepts booleans, the strings "True" and "False"
                            // in any letter case, and numbers, where any nonzero number gives
                            // true. Other text throws and is refused.
                            if (Convert.ToBoolean(write_value))
                            {
                                bit = 1;
                            }
                            else
                            {
                                bit = 0;
                            }
                            // With 20 first-group pins, writing true to item 3 sets bit 23 of the
                            // MASKA area.
                            CGlobals.gPutBit(writeModule + 0x164, *((ushort*) (writeModule + 0x70)) + ItemNumber, (byte) bit);
                            result = -1;
                        }
                        else
                        {
                            result = 0;
                        }
                        break;

                    case DISCRETE_PART_VALUES_WRITE_STRUCT_TYPE.TRIGGER_TO_RESET:
                        // Same limits as IS_TRIGGER; the bit goes into the DESIRED_STATE area at
                        // 0x169.
                        if ((*((ushort*) (writeModule + 0x72)) > 0) && ((*((ushort*) (writeModule + 0x70)) + ItemNumber) < 0x24))
                        {
                            if (Convert.ToBoolean(write_value))
                            {
                                bit = 1;
                            }
                            else
                            {
                                bit = 0;
                            }
                            CGlobals.gPutBit(writeModule + 0x169, *((ushort*) (writeModule + 0x70)) + ItemNumber, (byte) bit);
                            result = -1;
                        }
                        else
                        {
                            result = 0;
                        }
                        break;

                    case DISCRETE_PART_VALUES_WRITE_STRUCT_TYPE.TIMEOUT_ANTIDREB:
                        // With 20 first-group pins, item 3 stores its ushort at 0x16e + 46 =
                        // 0x19c, the WORK_TIMEOUT slot of pin 23.
                        if ((*((ushort*) (writeModule + 0x72)) > 0) && ((*((ushort*) (writeModule + 0x70)) + ItemNumber) < 0x24))
                        {
                            *((ushort*) (writeModule + 0x16e + ((*((ushort*) (writeModule + 0x70)) + ItemNumber) * 2))) = Convert.ToUInt16(write_value);
                            result = -1;
                        }
                        else
                        {
                            result = 0;
                        }
                        break;

                    case DISCRETE_PART_VALUES_WRITE_STRUCT_TYPE.COMMAND_TO_WRITE:
                        // Accepted when either group has pins; nothing is stored in the image.
                        if ((*((ushort*) (writeModule + 0x70)) > 0) || (*((ushort*) (writeModule + 0x72)) > 0))
                        {
                            // The result is 1 rather than -1, which sets the command apart from a
                            // stored field in the returned value.
                            result = 1;
                        }
                        else
                        {
                            result = 0;
                        }
                        break;

                    default:
                        // Unknown types are logged with the handler name and refused.
                        CGlobals.AddErrorLogMessage("PrepareAndControlWriteItem_DiscreteWriteStruct (1) : Необрабатываемый тип данных для (элемент " + pKind + ")", this.m_pIoParameters.m_pService);
                        result = 0;
                        break;
                }
            }
            catch (Exception exception)
            {
                string message = exception.Message + " (";
                message = message + pKind + " )";
                CGlobals.AddErrorLogMessage(message, this.m_pIoParameters.m_pService);
                result = 0;
            }
            // After any accepted change, every write-struct item is flagged for recomputation and
            // its unknown mark cleared. GetOpcValueByItem then rereads the write image on the next
            // call instead of returning a cached value.
            if ((result == 1) || (result == -1))
            {
                for (int i = 0; i < this.m_pOPCValuesCollection.m_pDiscretePartWriteStruct.Length; i++)
                {
                    // Both marks are applied to each entry of m_pDiscretePartWriteStruct, not only
                    // to the type that was written.
                    this.m_pOPCValuesCollection.m_pDiscretePartWriteStruct[i].SetIsMustUpdate(1);
                    this.m_pOPCValuesCollection.m_pDiscretePartWriteStruct[i].SetIsUnknown(0);
                }
            }
            return result;
        }

        /// <summary>
        /// Accepts currents 3.6..22 inclusive for ШИМ items 0..3, and only while the write image
        /// has a nonzero count at 0x72. A refusal leaves no entry of its own; only the dispatcher
        /// logs it.
        /// </summary>
        public unsafe int PrepareAndControlWriteItem_DiscreteShim(object write_value, BIG_SOURCE_NAME bigSourceName, int iType, int ItemNumber, string pKind)
        {
            int result = 1;
            float current = 0f;
            DISCRETE_PART_SHIM_TYPE shimType = (DISCRETE_PART_SHIM_TYPE) iType;
            try
            {
                if (shimType == DISCRETE_PART_SHIM_TYPE.CURRENT)
                {
                    // A ushort count is never negative, so this refuses only a count of 0.
                    // Accepted currents set a flag byte at 0x25c + n and store the float at 0x260
                    // + 4n, the offset CalcOpcValueByItem4DiscretePartShim reads in the measured
                    // image.
                    if (*((ushort*) ((byte*) this.m_pModbusMeasModule4Write + 0x72)) <= 0)
                    {
                        result = 0;
                    }
                    else
                    {
                        // Convert.ToSingle throws for text that is not a number, and the catch
                        // refuses it.
                        current = Convert.ToSingle(write_value);
                        // Writing 20.0 to item 1 sets the flag byte at 0x25d to 1 and stores the
                        // float at 0x264.
                        if ((current < 3.6f) || (current > 22f) || (ItemNumber < 0) || (ItemNumber >= 4))
                        {
                            result = 0;
                        }
                        else
                        {
                            *((sbyte*) ((byte*) this.m_pModbusMeasModule4Write + 0x25c + ItemNumber)) = 1;
                            *((float*) ((byte*) this.m_pModbusMeasModule4Write + 0x260 + (ItemNumber * 4))) = current;
                            result = 1;
                        }
                    }
                }
                else
                {
                    // Types other than CURRENT are logged and refused.
                    CGlobals.AddErrorLogMessage("PrepareAndControlWriteItem_DiscreteShim (1) : Необрабатываемый тип данных для (элемент " + pKind + ")", this.m_pIoParameters.m_pService);
                    result = 0;
                }
            }
            catch (Exception exception)
            {
                string message = exception.Message + " (";
                message = message + pKind + " )";
                CGlobals.AddErrorLogMessage(message, this.m_pIoParameters.m_pService);
                result = 0;
            }
            return result;
        }

        /// <summary>
        /// Stores the timeout as a ushort at 0x40. Values outside 0..65535 throw in the conversion
        /// and are refused.
        /// </summary>
        public unsafe int PrepareAndControlWriteItem_WatchDog(object write_value, BIG_SOURCE_NAME bigSourceName, int iType, int ItemNumber, string pKind)
        {
            int result = 1;
            WATCH_DOG_TYPE watchDogType = (WATCH_DOG_TYPE) iType;
            try
            {
                // Only TIMEOUT_STARTUP is handled, and ItemNumber is not used. Convert.ToUInt16
                // rounds a double, so 2.7 is stored as 3.
                if (watchDogType == WATCH_DOG_TYPE.TIMEOUT_STARTUP)
                {
                    *((ushort*) ((byte*) this.m_pModbusMeasModule4Write + 0x40)) = Convert.ToUInt16(write_value);
                }
                else
                {
                    // Other types are logged and refused.
                    CGlobals.AddErrorLogMessage("PrepareAndControlWriteItem_WatchDog (1) : Необрабатываемый тип данных для (элемент " + pKind + ")", this.m_pIoParameters.m_pService);
                    result = 0;
                }
            }
            catch (Exception exception)
            {
                string message = exception.Message + " (";
                message = message + pKind + " )";
                CGlobals.AddErrorLogMessage(message, this.m_pIoParameters.m_pService);
                result = 0;
            }
            return result;
        }

        /// <summary>
        /// RESET_STATUS_STARTUP ignores write_value and stores 0 in the short at 0x44.
        /// </summary>
        public unsafe int PrepareAndControlWriteItem_DeviceStatus(object write_value, BIG_SOURCE_NAME bigSourceName, int iType, int ItemNumber, string pKind)
        {
            int result = 1;
            DEVICE_STATUS_TYPE statusType = (DEVICE_STATUS_TYPE) iType;
            try
            {
                // Only RESET_STATUS_STARTUP is accepted. ItemNumber is ignored, and the write
                // returns 1.
                if (statusType == DEVICE_STATUS_TYPE.RESET_STATUS_STARTUP)
                {
                    *((short*) ((byte*) this.m_pModbusMeasModule4Write + 0x44)) = 0;
                }
                else
                {
                    CGlobals.AddErrorLogMessage("PrepareAndControlWriteItem_WatchDog (1) : Необрабатываемый тип данных для (элемент " + pKind + ")", this.m_pIoParameters.m_pService);
                    result = 0;
                }
            }
            catch (Exception exception)
            {
                string message = exception.Message + " (";
                message = message + pKind + " )";
                CGlobals.AddErrorLogMessage(message, this.m_pIoParameters.m_pService);
                result = 0;
            }
            return result;
        }

        /// <summary>
        /// The module ID area is 16 bytes at 0x2fc. It is zeroed first and at most 15 characters
        /// are copied, so the last byte stays 0 as the terminator. A 20-character ID is cut to its
        /// first 15.
        /// </summary>
        public unsafe int PrepareAndControlWriteItem_Identification(object write_value, BIG_SOURCE_NAME bigSourceName, int iType, int ItemNumber, string pKind)
        {
            string moduleId = null;
            int result = 1;
            IDENTIFICATION_TYPE identType = (IDENTIFICATION_TYPE) iType;
            try
            {
                if (identType == IDENTIFICATION_TYPE.NAME)
                {
                    // Convert.ToString turns any value into text, so the number 12 is stored as
                    // the text "12".
                    moduleId = Convert.ToString(write_value);
                    // Zeroing first removes the tail of a longer earlier ID, so writing "AB" after
                    // "ABCDEF" leaves no trailing characters.
                    Module1.memset((void*) ((byte*) this.m_pModbusMeasModule4Write + 0x2fc), 0, 0x10);
                    if (moduleId.Length >= 0x10)
                    {
                        moduleId = moduleId.Substring(0, 15);
                    }
                    // The shortened text goes into the area that was just zeroed.
                    CGlobals.UnicodStrToUnmanagedStr(moduleId, (sbyte*) ((byte*) this.m_pModbusMeasModule4Write + 0x2fc));
                }
                else
                {
                    CGlobals.AddErrorLogMessage("PrepareAndControlWriteItem_WatchDog (1) : Необрабатываемый тип данных для (элемент " + pKind + ")", this.m_pIoParameters.m_pService);
                    result = 0;
                }
            }
            catch (Exception exception)
            {
                string message = exception.Message + " (";
                message = message + pKind + " )";
                CGlobals.AddErrorLogMessage(message, this.m_pIoParameters.m_pService);
                result = 0;
            }
            return result;
        }

        /// <summary>
        /// Signature of the per-source computation that GetOpcValueByItem calls when a slot has to
        /// be recomputed.
        /// </summary>
        public delegate InSAT.OPC.OpcValue CalcOpcValue(CCalcOpcValueParam pParam);
    }
}
