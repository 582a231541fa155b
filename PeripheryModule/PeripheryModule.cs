/*
 * Stores OPC values in nested arrays of slots, and each slot keeps integer flags for a pending
 * update, the connection state and an unknown state. COPCValuesCollection builds fifteen
 * fixed-size groups of COPCValueArray in its constructor. Each array is filled with fresh
 * COpcValueWithProp entries. Clear on the collection walks all fifteen groups, and each array's
 * Clear swaps in new, reset entries. CCalcOpcValueParam bundles a type, an item number, a kind
 * string and a reference to an array of the same group type.
 */
using InSAT.OPC;

namespace PeripheryModule
{
	public class COpcValueWithProp
    {
        /// <summary>
        /// Starts as null and goes back to null on every Clear, so code reading a slot must check
        /// it for null before use.
        /// </summary>
        public OpcValue m_pOPCValue;
        /// <summary>
        /// These flags are plain ints, not bools; after Clear they hold connected = -1, must-update
        /// = 1 and unknown = 1.
        /// </summary>
        public int m_IsMustUpdate ;
        public int m_IsConnected ;
        public int m_IsUnknown;

        public COpcValueWithProp()
        {
			m_pOPCValue = null;
            Clear();
        }     

        public void Clear()
	    {
		    m_IsConnected = -1;
		    m_IsMustUpdate = 1;
		    m_IsUnknown = 1;
		    m_pOPCValue = null;
		}
	}

	 public class COPCValueArray
    {
        public COpcValueWithProp[] m_pOPCValueWithProp;

        /// <summary>
        /// An array_size of 0 gives an empty slot array that every loop below skips, and a negative
        /// size throws OverflowException.
        /// </summary>
        public COPCValueArray(int array_size)
        {
            m_pOPCValueWithProp = new COpcValueWithProp[array_size];
            Clear();
        } 
   
	    public void Clear()
        {   
            // The field is public and could have been set to null from outside, and in that case
            // Clear does nothing.
            if (m_pOPCValueWithProp == null)
                return;

            for (int i = 0; i < m_pOPCValueWithProp.Length; i++)
            {
                // New objects replace the old slots instead of resetting them, so any reference to
                // an old slot held elsewhere keeps its stale value and flags.
                m_pOPCValueWithProp[i] = new COpcValueWithProp();
                m_pOPCValueWithProp[i].Clear();
            }
        }

	    /// <summary>
	    /// Unlike Clear, this method has no null guard, so the slot array and every entry in it
	    /// must be non-null; an array built by the constructor meets this.
	    /// </summary>
	    public void SetIsMustUpdate (int IsMustUpdate)
        {
            for (int i = 0; i < m_pOPCValueWithProp.Length; i++)
                m_pOPCValueWithProp[i].m_IsMustUpdate = IsMustUpdate;
	    }

        /// <summary>
        /// Applies the same value to every slot in one pass, in the same way as SetIsMustUpdate.
        /// </summary>
        public void SetIsUnknown (int IsUnknown)
        {
		    for (int i = 0; i < m_pOPCValueWithProp.Length; i++)
                m_pOPCValueWithProp[i].m_IsUnknown = IsUnknown;
	    }
    }

	public class COPCValuesCollection
    {
        public COPCValueArray[] m_pDeviceInfo;
	    public COPCValueArray[] m_pCommPort;
	    public COPCValueArray[] m_pDeviceStatus;
	    public COPCValueArray[] m_pWatchDogCtrl;
	    public COPCValueArray[] m_pIdentification;

	    public COPCValueArray[] m_pAnalogPartTune;
	    public COPCValueArray[] m_pAnalogPartTechValues;
	    public COPCValueArray[] m_pAnalogPartFirstValues;

	    public COPCValueArray[] m_pDiscretePartTune;
	    public COPCValueArray[] m_pDiscretePartTimeouts;
	    public COPCValueArray[] m_pDiscretePartReadStruct;
	    public COPCValueArray[] m_pDiscretePartWriteStruct;
	    public COPCValueArray[] m_pDiscretePartShim;

	    public COPCValueArray[] m_pAnalogPartNs;
	    public COPCValueArray[] m_pAnalogPartSecondValues;

		/// <summary>
		/// Relies on the constructor having allocated every group and every element; a null element
		/// in any group throws NullReferenceException partway through, leaving the earlier groups
		/// cleared.
		/// </summary>
		public void Clear()
		{
			int i;
			for (i = 0; i < m_pDeviceInfo.Length; i++) 
			{
				m_pDeviceInfo[i].Clear();
			}
			for (i = 0; i < m_pCommPort.Length; i++) 
			{
				m_pCommPort[i].Clear();
			}
			for (i = 0; i < m_pDeviceStatus.Length; i++) 
			{
				m_pDeviceStatus[i].Clear();
			}
			for (i = 0; i < m_pWatchDogCtrl.Length; i++) 
			{
				m_pWatchDogCtrl[i].Clear();
			}
			for (i = 0; i < m_pIdentification.Length; i++) 
			{
				m_pIdentification[i].Clear();
			}
			for (i = 0; i < m_pAnalogPartTune.Length; i++) 
			{
				m_pAnalogPartTune[i].Clear();
			}
			for (i = 0; i < m_pAnalogPartTechValues.Length; i++) 
			{
				m_pAnalogPartTechValues[i].Clear();
			}
			for (i = 0; i < m_pAnalogPartFirstValues.Length; i++) 
			{
				m_pAnalogPartFirstValues[i].Clear();
			}
			for (i = 0; i < m_pAnalogPartNs.Length; i++) 
			{
				m_pAnalogPartNs[i].Clear();
			}
			for (i = 0; i < m_pDiscretePartTune.Length; i++) 
			{
				m_pDiscretePartTune[i].Clear();
			}
			for (i = 0; i < m_pDiscretePartTimeouts.Length; i++) 
			{
				m_pDiscretePartTimeouts[i].Clear();
			}
			for (i = 0; i < m_pDiscretePartReadStruct.Length; i++) 
			{
				m_pDiscretePartReadStruct[i].Clear();
			}
			for (i = 0; i < m_pDiscretePartWriteStruct.Length; i++) 
			{
				m_pDiscretePartWriteStruct[i].Clear();
			}

			for (i = 0; i < m_pDiscretePartShim.Length; i++) 
			{
				m_pDiscretePartShim[i].Clear();
			}
			for (i = 0; i < m_pAnalogPartSecondValues.Length; i++) 
			{
				m_pAnalogPartSecondValues[i].Clear();
			}
		}

		/// <summary>
		/// Each group's outer length and the slot count of each inner array are fixed here, and
		/// Clear and any indexing code depend on these shapes.
		/// </summary>
		public COPCValuesCollection()
		{
			int i; 
			int size;
			
			size = 6;
			m_pDeviceInfo = new COPCValueArray[size];
			for (i = 0; i < size; i++)
			{
				m_pDeviceInfo[i] = new COPCValueArray(1); 
			}

			size = 4;
			m_pCommPort = new COPCValueArray[size];
			for(i = 0; i < size; i++)
			{
				m_pCommPort[i] = new COPCValueArray(1); 
			}

			size = 11;
			m_pDeviceStatus = new COPCValueArray[size];
			for(i = 0; i < size; i++)
			{
				m_pDeviceStatus[i] = new COPCValueArray(1); 
			}

			size = 1;
			m_pWatchDogCtrl = new COPCValueArray[size];
			for(i = 0; i < size; i++)
			{
				m_pWatchDogCtrl[i] = new COPCValueArray(1); 
			}

			size = 1;
			m_pIdentification = new COPCValueArray[size];
			for(i = 0; i < size; i++)
			{
				m_pIdentification[i] = new COPCValueArray(1); 
			}

			size = 1;
			m_pAnalogPartTune = new COPCValueArray[size];
			for (i = 0; i < size; i++)
			{
				m_pAnalogPartTune[i] = new COPCValueArray(32); 
			}

			// Index 0 gets 24 slots and indices 1 to 4 get 8 each, so this group holds 24 + 4 × 8
			// = 56 slots; the first-values group below has the same shape.
			m_pAnalogPartTechValues = new COPCValueArray[5];
			for(i = 0; i < 5; i++)
			{
				switch(i)
				{
					case 0:
						m_pAnalogPartTechValues[i] = new COPCValueArray(24); 
						break;
					case 1:	case 2: case 3: case 4:
                        m_pAnalogPartTechValues[i] = new COPCValueArray(8);
						break;
				}
			}

			m_pAnalogPartFirstValues = new COPCValueArray[5];
			for(i = 0; i < 5; i++)
			{
				switch(i)
				{
					case 0:
                        m_pAnalogPartFirstValues[i] = new COPCValueArray(24);
						break;
					case 1:	case 2: case 3: case 4:
						m_pAnalogPartFirstValues[i] = new COPCValueArray(8); 
						break;
				}
			}

			size = 2;
			m_pAnalogPartNs = new COPCValueArray[size];
			for(i = 0; i < size; i++)
			{
				// Gives 24 slots at index 0 and 8 at index 1, 32 in all; a size above 2 would
				// leave the extra elements null because no case assigns them.
				switch (i)
				{
					case 0:
                        m_pAnalogPartNs[i] = new COPCValueArray(24);
						break;
					case 1:
                        m_pAnalogPartNs[i] = new COPCValueArray(8);
						break;
				}
			}

			size = 4;
			m_pAnalogPartSecondValues = new COPCValueArray[size];
			for(i = 0; i < size; i++)
			{
				// The cases cover indices 0 to 3 exactly, so every element gets 32 slots; raising
				// size without adding a case would leave null elements that make Clear throw.
				switch (i)
				{
					case 0:	case 1: case 2: case 3:
                        m_pAnalogPartSecondValues[i] = new COPCValueArray(32);
						break;
				}
			}

			size = 1;
			m_pDiscretePartTune = new COPCValueArray[size];
			for(i = 0; i < size; i++)
			{
				m_pDiscretePartTune[i] = new COPCValueArray(36); 
			}

			size = 2;
			m_pDiscretePartTimeouts = new COPCValueArray[size];
			for(i = 0; i < size; i++)
			{
				m_pDiscretePartTimeouts[i] = new COPCValueArray(1); 
			}

			size = 3;
			m_pDiscretePartReadStruct = new COPCValueArray[size];
			for(i = 0; i < size; i++)
			{
				m_pDiscretePartReadStruct[i] = new COPCValueArray(36); 
			}

			// Fifteen arrays of 36 slots each give 15 × 36 = 540 slots, the largest group here.
			size = 15;
			m_pDiscretePartWriteStruct = new COPCValueArray[size];
			for(i = 0; i < size; i++)
			{
				m_pDiscretePartWriteStruct[i] = new COPCValueArray(36);
			}

			size = 1;
			m_pDiscretePartShim = new COPCValueArray[size];
			for(i = 0; i < size; i++)
			{
				m_pDiscretePartShim[i] = new COPCValueArray(36); 
			}
		}
	}

	/// <summary>
	/// The constructor leaves the kind string and the array reference null, so a caller must assign
	/// them before any code reads them.
	/// </summary>
	public class CCalcOpcValueParam : object
	{
		public int m_iType;
		public int m_ItemNumber;
		public string m_pKind;
		public COPCValueArray [] m_pOPCValueArray;

		public CCalcOpcValueParam(): base()
		{
			m_iType = 0;
			m_ItemNumber = 0;
			m_pKind = null; 
			m_pOPCValueArray = null;
		}
	};
}
