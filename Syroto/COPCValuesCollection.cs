/*
 * Builds three fixed arrays of COPCValueArray, for the device's own values, manual-control
 * commands and the current archive record. The constructor gives each element its element count
 * once, and Clear resets every element of all three arrays in place without reallocating them.
 */
using System;
using SpeconDevice;
using PeripheryModule;

using OpcValues = PeripheryModule.COPCValueArray ;

namespace Syroto
{
    public class COPCValuesCollection
    {
        public OpcValues[] m_pDeviceInfo;/*Собственные значения прибора*/
        public OpcValues[] m_pManualManage;/*Команды ручного управления*/
        public OpcValues[] m_pCurrentRecord;/*Текущая запись архива*/
        public COPCValuesCollection()
        {
            int i;
            int len;

            i = 0;
            // Device info and manual management each get six single-element entries.
            len = 6;

            m_pDeviceInfo = new OpcValues[len];
            for (i = 0; i < len; i++)
                m_pDeviceInfo[i] = new OpcValues(1);

            len = 6;
            m_pManualManage = new OpcValues[len];
            for (i = 0; i < len; i++)
                m_pManualManage[i] = new OpcValues(1);

            // The current record has 13 entries, and the switch gives each index its own element
            // count.
            len = 13;
            m_pCurrentRecord = new OpcValues[len];

            for (i = 0; i < len; i++)
            {
                switch (i)
                {
                    case 0:
                        m_pCurrentRecord[i] = new OpcValues(1);
                        break;

                    case 1:
                        m_pCurrentRecord[i] = new OpcValues(64);
                        break;

                    case 2:
                        int all_elemsize;

                        // Entry 2 is sized 2728 + 86 = 2814 elements.
                        all_elemsize = 2728;
                        all_elemsize += 86;
                        m_pCurrentRecord[i] = new OpcValues(all_elemsize);
                        break;

                    case 3:
                        m_pCurrentRecord[i] = new OpcValues(2);
                        break;

                    case 4:
                    case 5:
                        m_pCurrentRecord[i] = new OpcValues(380);
                        break;

                    case 6:
                        m_pCurrentRecord[i] = new OpcValues(3);
                        break;

                    case 7:
                        m_pCurrentRecord[i] = new OpcValues(24);
                        break;

                    case 8:
                        m_pCurrentRecord[i] = new OpcValues(14);
                        break;

                    case 9:
                        m_pCurrentRecord[i] = new OpcValues(4);
                        break;

                    case 10:
                        m_pCurrentRecord[i] = new OpcValues(2);
                        break;

                    case 11:
                    case 12:
                        m_pCurrentRecord[i] = new OpcValues(12);
                        break;

                    // The loop runs i from 0 to 12 and every index has a case, so this branch is
                    // reached only if len grows without a matching case.
                    default:
                        Globals.CGlobals.ThrowFunction
                                    ("Ошибка при создании коллекции значений!", null);
                        break;
                }
            }
        }
        /// <summary>
        /// Leaves the arrays and their element counts as the constructor set them and clears each
        /// element's contents.
        /// </summary>
        public void Clear()
        {
            Int32 t = 0;

            for (t = 0; t < m_pDeviceInfo.Length; t++)
                m_pDeviceInfo[t].Clear();

            for (t = 0; t < m_pManualManage.Length; t++)
                m_pManualManage[t].Clear();

            for (t = 0; t < m_pCurrentRecord.Length; t++)
                m_pCurrentRecord[t].Clear();
        }
    }
}
