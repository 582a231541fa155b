namespace Globals;

using System;

// TEMPORARY declarations so the link layer compiles; the map-file work is being written.
public struct TEmulatorMapViewFile { public ushort m_Length; }
public struct HWND__ { public int unused; }

public partial class CMapFile
{
    public unsafe int InitEnulatorMapFile(string pFileName, TMapProtocolType ProtocolType) { throw new NotImplementedException(); }
    public int SendMessageEmulatorMap(uint Timeout) { throw new NotImplementedException(); }
    public void ReceiveThread() { throw new NotImplementedException(); }
}
