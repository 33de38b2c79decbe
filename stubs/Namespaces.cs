// Namespaces of the instrument firmware that the program's files name only in using directives;
// none of their types is used, so they are declared empty.
namespace Agilent.HardwareManagement { }
namespace Agilent.Physics { }
namespace Agilent.PSA.X10.ModNet.XAP.SA.HardwareMgmt { }
namespace Agilent.SA.Ccl.Extensions { }
namespace Agilent.SA.ApplicationFramework { }
namespace Agilent.SA.Apps.PerformStatusChecks { }
namespace Agilent.SA.BaseInterfaces { }
namespace Agilent.SA.Messages { }
namespace Agilent.SA.Physics { }
namespace Agilent.SA.Spectrum { }
namespace Keysight.SA.Utils { }
namespace PnameSA.Agilent.SA.ApplicationNames { }
namespace Agilent.SA.Eventing { }
namespace Agilent.SA.Eventing.Eventables { }
namespace Agilent.SA.Instrument.PlatformDatabase { }
namespace WindowsAPI.Networking { }
