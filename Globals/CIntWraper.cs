namespace Globals;

/// <summary>
/// An int held by reference, so the link code and the device code share one value (a reply length,
/// the connection state).
/// </summary>
public class CIntWraper
{
    public int m_Value;
}
