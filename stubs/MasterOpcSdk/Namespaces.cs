// Stand-in for the OPC server's SDK (not on this machine): host namespaces the driver names only in
// using lines; the driver uses nothing from them.
namespace InSAT { internal static class NamespaceMarker { } }
namespace InSAT.MasterOpc { internal static class NamespaceMarker { } }
namespace InSAT.MasterOpc.Utilities { internal static class NamespaceMarker { } }
namespace InSAT.MasterOPC { internal static class NamespaceMarker { } }
namespace InSAT.Library.Interop { internal static class NamespaceMarker { } }
namespace InSAT.Library.Interop.MasterOPC { internal static class NamespaceMarker { } }
namespace Insat.Opc { internal static class NamespaceMarker { } }
namespace Opc_Server_Cs { internal static class NamespaceMarker { } }
