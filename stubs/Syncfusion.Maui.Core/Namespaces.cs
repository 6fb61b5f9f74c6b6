// Stand-in for Syncfusion namespaces the app imports but takes nothing from (Syncfusion.Maui.Inputs,
// Syncfusion.Maui.Toolkit.Expander, Syncfusion.Maui.Toolkit.TextInputLayout). A namespace exists in an
// assembly only through a type, so each holds one internal marker type.
namespace Syncfusion.Maui.Inputs { internal static class NamespaceMarker { } }
namespace Syncfusion.Maui.Toolkit.Expander { internal static class NamespaceMarker { } }
namespace Syncfusion.Maui.Toolkit.TextInputLayout { internal static class NamespaceMarker { } }
