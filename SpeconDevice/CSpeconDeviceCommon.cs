/*
 * Base for device classes that builds a Modbus manager from the I/O parameters given to the
 * constructor, offers index helpers for stepping around a ring of record slots and measuring
 * distance between slots, and follows the standard dispose pattern.
 */
using System;
using InSAT.OPC;

using Globals;
using PeripheryModule;

namespace SpeconDevice
{
    public abstract partial class CSpeconDeviceCommon : IDisposable
    {
        public delegate OpcValue CalcOpcValue(CCalcOpcValueParam pParam);

        public Globals.CModbusManager m_ModbusManager;
        public Globals.CModbusManager.TIOParameters m_pIoParameters;
        
        public CSpeconDeviceCommon(Globals.CModbusManager.TIOParameters pIo)
        {
            m_pIoParameters = pIo;
            m_ModbusManager = new Globals.CModbusManager(m_pIoParameters);
        }

        /// <summary>
        /// Steps forward and wraps to min once Idx reaches max; with min 0 and max 9, 9 gives 0 and
        /// 4 gives 5.
        /// </summary>
        public int GetNextIdx(int Idx, int min, int max)
        {
            if (Idx >= max)
                Idx = min;
            else
                Idx++;

            return Idx;
        }

        /// <summary>
        /// Mirror of GetNextIdx: at or below min it wraps to max.
        /// </summary>
        public int GetPrevIdx(int Idx, int min, int max)
        {
            if (Idx <= min)
                Idx = max;
            else
                Idx--;

            return Idx;
        }
        
        /// <summary>
        /// With IsLoop 0 this is a plain difference; otherwise both indices are measured from
        /// IndexToWrite around the ring, e.g. MaxRecCnt 10, IndexToWrite 5: Minuend 7 becomes 2,
        /// Subtrahend 3 becomes 9, result -7.
        /// </summary>
        public int GetIdxDifference(int Minuend, int Subtrahend, int MaxRecCnt, int IndexToWrite, int IsLoop)
        {
            int Delta = 0;
            int FirstIdx, SecondIdx;
            int Result = 0;
            int ToJournal = 0;
            if(IsLoop == 0)
            {
                Delta = Minuend - Subtrahend;
                return Delta;
            }

            int IdxToWrite = (IsLoop == 0)?	0:IndexToWrite;

            if(Minuend > IdxToWrite)
                FirstIdx = Minuend - IdxToWrite;
            else
                FirstIdx = MaxRecCnt + Minuend - IdxToWrite + 1;

            Result = FirstIdx;

            if(Subtrahend > IdxToWrite)
                SecondIdx = Subtrahend - IdxToWrite;
            else
                SecondIdx = MaxRecCnt + Subtrahend - IdxToWrite + 1;

            ToJournal = SecondIdx;
            Delta = Result - ToJournal;
            return Delta;			
        }

        /// <summary>
        /// Resources are released only when called from Dispose(), not from a finalizer.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
                ReleaseResources();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void ReleaseResources()
        {
        }
    }
}
