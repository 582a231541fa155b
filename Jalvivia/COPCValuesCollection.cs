/*
 * Preallocates five groups of COPCValueArray entries, with each entry's length fixed in the
 * constructor, and Clear resets them all. The six, three and six single-value entries of
 * m_pManualManage, m_pPuskOstanovManage and m_pAbstractParams equal the public field counts of
 * CManualManage, CPuskOstanovManage and CAbstractParams. m_pCurrentRecord has thirteen entries of
 * mixed lengths.
 */
using PeripheryModule;

namespace Jalvivia
{
	public class COPCValuesCollection
	{
		public COPCValueArray[] m_pDeviceInfo;

		public COPCValueArray[] m_pManualManage;

		public COPCValueArray[] m_pPuskOstanovManage;

		public COPCValueArray[] m_pAbstractParams;

		public COPCValueArray[] m_pCurrentRecord;

		public void Clear()
		{
			// The constructor fills every slot of each group, so these loops meet no null entry.
			for (int i = 0; i < m_pDeviceInfo.Length; i++)
			{
				m_pDeviceInfo[i].Clear();
			}
			for (int i = 0; i < m_pManualManage.Length; i++)
			{
				m_pManualManage[i].Clear();
			}
			for (int i = 0; i < m_pPuskOstanovManage.Length; i++)
			{
				m_pPuskOstanovManage[i].Clear();
			}
			for (int i = 0; i < m_pAbstractParams.Length; i++)
			{
				m_pAbstractParams[i].Clear();
			}
			for (int i = 0; i < m_pCurrentRecord.Length; i++)
			{
				m_pCurrentRecord[i].Clear();
			}
		}

		public COPCValuesCollection()
		{
			int num2 = 6;
			m_pDeviceInfo = new COPCValueArray[num2];
			for (int i = 0; i < num2; i++)
			{
				m_pDeviceInfo[i] = new COPCValueArray(1);
			}
			num2 = 6;
			m_pManualManage = new COPCValueArray[num2];
			for (int i = 0; i < num2; i++)
			{
				m_pManualManage[i] = new COPCValueArray(1);
			}
			num2 = 3;
			m_pPuskOstanovManage = new COPCValueArray[num2];
			for (int i = 0; i < num2; i++)
			{
				m_pPuskOstanovManage[i] = new COPCValueArray(1);
			}
			num2 = 6;
			m_pAbstractParams = new COPCValueArray[num2];
			for (int i = 0; i < num2; i++)
			{
				m_pAbstractParams[i] = new COPCValueArray(1);
			}
			num2 = 13;
			m_pCurrentRecord = new COPCValueArray[num2];
			// Each index gets its own length. For example, index 2 gets 1305 + 41 = 1346 values,
			// and indexes 4 and 5 share the 380-value case.
			for (int i = 0; i < num2; i++)
			{
				switch (i)
				{
				case 0:
					m_pCurrentRecord[i] = new COPCValueArray(1);
					break;
				case 1:
					m_pCurrentRecord[i] = new COPCValueArray(32);
					break;
				case 2:
				{
					int num3 = 1305;
					num3 += 41;
					m_pCurrentRecord[i] = new COPCValueArray(num3);
					break;
				}
				case 3:
					m_pCurrentRecord[i] = new COPCValueArray(2);
					break;
				case 4:
				case 5:
					m_pCurrentRecord[i] = new COPCValueArray(380);
					break;
				case 6:
					m_pCurrentRecord[i] = new COPCValueArray(3);
					break;
				case 7:
					m_pCurrentRecord[i] = new COPCValueArray(8);
					break;
				case 8:
					m_pCurrentRecord[i] = new COPCValueArray(3);
					break;
				case 9:
					m_pCurrentRecord[i] = new COPCValueArray(8);
					break;
				case 10:
					m_pCurrentRecord[i] = new COPCValueArray(22);
					break;
				case 11:
					m_pCurrentRecord[i] = new COPCValueArray(11);
					break;
				case 12:
					m_pCurrentRecord[i] = new COPCValueArray(4);
					break;
				default:
					// An index without a case passes this message to CGlobals.ThrowFunction and
					// gets no array.
					Globals.CGlobals.ThrowFunction("Ошибка при создании коллекции значений!", null);
					break;
				}
			}
		}
	}
}
