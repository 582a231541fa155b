namespace Globals;

using System;
using System.Runtime.InteropServices;

/// <summary>
/// The emulator's shared view: one frame buffer (the request, then the emulator's reply in its
/// place) with its length, then 6-byte client slots. Slot byte 0: 0 free, 1 taken, 2 request
/// written (for the emulator), 3 reply written (for the client); the other bytes stay 0.
/// </summary>
public unsafe struct TEmulatorMapViewFile
{
    public fixed byte m_Buffer[2058];
    public ushort m_Length;
    public fixed byte m_Slots[6 * 16];
}

public struct HWND__ { public int unused; }

// The emulator link through a named file mapping of kernel32 (Windows only).
public partial class CMapFile
{
    private const uint FILE_MAP_ALL_ACCESS = 0xF001F;

    // Maps the emulator's view and takes a free client slot; 1 on success, 0 (logged) otherwise.
    public unsafe int InitEnulatorMapFile(string pFileName, TMapProtocolType ProtocolType)
    {
        m_pFileName = pFileName;
        m_ProtocolType = ProtocolType;
        m_hEmulatorMapFile = OpenFileMappingA(FILE_MAP_ALL_ACCESS, 0, pFileName);
        if (m_hEmulatorMapFile != null)
        {
            m_pEmulatorMapFile = (TEmulatorMapViewFile*)MapViewOfFile(m_hEmulatorMapFile, FILE_MAP_ALL_ACCESS, 0, 0, (UIntPtr)(uint)sizeof(TEmulatorMapViewFile));
        }
        if (m_pEmulatorMapFile == null)
        {
            m_pIServices.Logger.AddMessage(string.Format("Не удалось открыть {0}. Код {1}!", pFileName, Module1.GetLastError()));
            return 0;
        }
        for (int i = 0; i < 16; i++)
        {
            if (m_pEmulatorMapFile->m_Slots[i * 6] == 0)
            {
                m_pEmulatorMapFile->m_Slots[i * 6] = 1;
                m_EmulatorOwnIndex = i;
                return 1;
            }
        }
        m_pIServices.Logger.AddMessage(string.Format("{0}: нет свободного места!", pFileName));
        Module1.UnmapViewOfFile(m_pEmulatorMapFile);
        m_pEmulatorMapFile = null;
        return 0;
    }

    // Writes m_TxBuf into the view for the emulator and waits for the reply (in m_RxBuf); 1 when it
    // came within Timeout ms, 0 otherwise.
    public unsafe int SendMessageEmulatorMap(uint Timeout)
    {
        if (m_pEmulatorMapFile == null)
        {
            return 0;
        }
        Module1.ResetEvent(m_pEventRead);
        fixed (byte* p = m_TxBuf)
        {
            Module1.memcpy(m_pEmulatorMapFile->m_Buffer, p, m_TxLength);
            m_pEmulatorMapFile->m_Length = m_TxLength;
            CharsTransmitted(p, m_TxLength);
        }
        m_pEmulatorMapFile->m_Slots[m_EmulatorOwnIndex * 6] = 2;
        return (Module1.WaitForSingleObject(m_pEventRead, Timeout) == 0) ? 1 : 0;
    }

    // Signals m_IsThread, then takes the emulator's replies for this slot until m_QuitRecieve.
    public unsafe void ReceiveThread()
    {
        Module1.SetEvent(m_IsThread);
        while (Module1.WaitForSingleObject(m_QuitRecieve, 10u) != 0)
        {
            if (m_pEmulatorMapFile == null || m_pEmulatorMapFile->m_Slots[m_EmulatorOwnIndex * 6] != 3)
            {
                continue;
            }
            m_RxLength = Math.Min(m_pEmulatorMapFile->m_Length, (ushort)m_RxBuf.Length);
            Marshal.Copy((IntPtr)m_pEmulatorMapFile->m_Buffer, m_RxBuf, 0, m_RxLength);
            CharsRecieved(m_pEmulatorMapFile->m_Buffer, m_RxLength);
            m_pEmulatorMapFile->m_Slots[m_EmulatorOwnIndex * 6] = 1;
            Module1.SetEvent(m_pEventRead);
        }
    }

    [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Ansi)]
    private static extern unsafe void* OpenFileMappingA(uint dwDesiredAccess, int bInheritHandle, string lpName);
    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern unsafe void* MapViewOfFile(void* hFileMappingObject, uint dwDesiredAccess, uint dwFileOffsetHigh, uint dwFileOffsetLow, UIntPtr dwNumberOfBytesToMap);
}
