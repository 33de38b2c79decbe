// Namespaces of the instrument firmware that the program's files name only in using directives;
// none of their types is used, so they are declared empty.
namespace Agilent.SA.Eventing { }
namespace Agilent.SA.Eventing.Eventables { }
namespace Agilent.SA.Instrument.PlatformDatabase { }
namespace Agilent.SA.Remoting { }
namespace WindowsAPI.Networking { }
namespace Agilent.SA.Application.ResourceCatalog { }
namespace Agilent.SA.Bus { }
namespace Agilent.SA.Dsp { }
namespace Agilent.SA.Dsp.DataServices { }
namespace Agilent.SA.Licensing { }
namespace Agilent.SA.Physics { }
namespace Keysight.Ccl.Api.ApplicationFramework { }
namespace Keysight.SA.Ccl.CalibrationEngine { }
namespace Keysight.SA.Ccl.DataRecords { }
namespace Keysight.SA.Ccl.Interfaces { }
