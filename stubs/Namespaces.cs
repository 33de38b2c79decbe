// Namespaces of the instrument firmware that the program's files name only in using directives;
// none of their types is used, so they are declared empty.
namespace Agilent.SA.Eventing { }
namespace Agilent.SA.Eventing.Eventables { }
namespace Agilent.SA.Instrument.PlatformDatabase { }
namespace Agilent.SA.Remoting { }
namespace WindowsAPI.Networking { }
