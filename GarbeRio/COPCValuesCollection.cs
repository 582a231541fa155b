/*
 * Keeps two fixed sets of COPCValueArray buffers: six one-element arrays for device info and
 * twelve arrays of preset sizes for the current record. The constructor fills both sets once and
 * picks the size of each current-record array by its index. Clear resets every array in both sets
 * in place, without reallocating them.
 */
#pragma warning disable 1591

namespace GarbeRio
{
    using Globals;
    using InSAT.OPC;
    using InSAT.MasterOpc.Common;
    using SpeconDevice;
    using PeripheryModule;

    public class COPCValuesCollection
    {
        public COPCValueArray[] m_pDeviceInfo;
        public COPCValueArray[] m_pCurrentRecord;

        /// <summary>
        /// Resets the contents of each element in both arrays while keeping the arrays and their
        /// sizes.
        /// </summary>
        public void Clear()
        {
            for (int index = 0; index < this.m_pDeviceInfo.Length; index++)
            {
                this.m_pDeviceInfo[index].Clear();
            }
            for (int index = 0; index < this.m_pCurrentRecord.Length; index++)
            {
                this.m_pCurrentRecord[index].Clear();
            }
        }

        public COPCValuesCollection()
        {
            int index = 0;
            int length = 6;
            this.m_pDeviceInfo = new COPCValueArray[length];
            for (index = 0; index < length; index++)
            {
                this.m_pDeviceInfo[index] = new COPCValueArray(1);
            }
            // Twelve slots, each sized by the switch below. For example, slot 1 holds 64 values
            // and slots 4 and 5 hold 380 values each.
            length = 12;
            this.m_pCurrentRecord = new COPCValueArray[length];
            for (index = 0; index < length; index++)
            {
                switch (index)
                {
                    case 0:
                        this.m_pCurrentRecord[index] = new COPCValueArray(1);
                        break;
                    case 1:
                        this.m_pCurrentRecord[index] = new COPCValueArray(64);
                        break;
                    case 2:
                        // Slot 2 holds 0x690 + 0x36 = 1680 + 54 = 1734 values.
                        int count = 0x690;
                        count += 0x36;
                        this.m_pCurrentRecord[index] = new COPCValueArray(count);
                        break;
                    case 3:
                        this.m_pCurrentRecord[index] = new COPCValueArray(2);
                        break;
                    case 4:
                    case 5:
                        this.m_pCurrentRecord[index] = new COPCValueArray(380);
                        break;
                    case 6:
                        this.m_pCurrentRecord[index] = new COPCValueArray(3);
                        break;
                    case 7:
                        this.m_pCurrentRecord[index] = new COPCValueArray(6);
                        break;
                    case 8:
                        this.m_pCurrentRecord[index] = new COPCValueArray(20);
                        break;
                    case 9:
                        this.m_pCurrentRecord[index] = new COPCValueArray(0x1c);
                        break;
                    case 10:
                        this.m_pCurrentRecord[index] = new COPCValueArray(2);
                        break;
                    case 11:
                        this.m_pCurrentRecord[index] = new COPCValueArray(1);
                        break;
                    // Cases 0 to 11 cover every index while length is 12, so this branch runs only
                    // for an index that has no case. It raises an error through
                    // CGlobals.ThrowFunction.
                    default:
                        CGlobals.ThrowFunction("Ошибка при создании коллекции значений!", (IServices)null);
                        break;
                }
            }
        }
    }
}

#pragma warning restore 1591
