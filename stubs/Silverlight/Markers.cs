// A stand-in for the Silverlight runtime, written for this project: not Silverlight.
// Namespaces the project imports but does not use: each holds one empty marker type.
namespace System.Windows.Ink { internal static class NamespaceMarker { } }
namespace System.Windows.Documents { internal static class NamespaceMarker { } }
namespace System.Windows.Automation { internal static class NamespaceMarker { } }
namespace System.Windows.Automation.Peers { internal static class NamespaceMarker { } }
namespace System.Windows.Resources { internal static class NamespaceMarker { } }
namespace System.Windows.Printing { internal static class NamespaceMarker { } }
namespace System.Windows.Graphics { internal static class NamespaceMarker { } }
