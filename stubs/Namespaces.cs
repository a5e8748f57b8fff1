// Stand-in for the maker's framework namespaces that the applets import and call nothing from:
// each holds one empty marker so that the imports resolve.
namespace Welririx.Core.AccountInfoProviders { internal static class Marker { } }
namespace Welririx.Core.Component { internal static class Marker { } }
namespace Welririx.Core.Data.Derived { internal static class Marker { } }
namespace Welririx.Core.Data.ReportParameters { internal static class Marker { } }
namespace Welririx.Core.Logging { internal static class Marker { } }
namespace Welririx.Core.Server { internal static class Marker { } }
namespace Welririx.Core.Server.Aspects { internal static class Marker { } }
namespace Welririx.Core.Server.Constants { internal static class Marker { } }
namespace Welririx.Core.Utility { internal static class Marker { } }
namespace Welririx.Security { internal static class Marker { } }
namespace Welririx.UI.Web.ListSearchControl { internal static class Marker { } }
namespace Welririx.UI.Web.Results { internal static class Marker { } }
namespace Welririx.UI.Web.Serializers { internal static class Marker { } }
namespace Welririx.UI.Web.UserInterface { internal static class Marker { } }
namespace Welririx.UI.Web.Utility { internal static class Marker { } }
namespace Welririx.Utilities { internal static class Marker { } }
