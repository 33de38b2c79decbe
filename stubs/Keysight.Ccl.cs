// Stands in for the Keysight CCL framework, logging and utility libraries. FeatureScpiBuilder imports
// these namespaces but uses no type of them, so they are declared empty.
namespace Keysight.Ccl.ApplicationFramework
{
}

namespace Keysight.Ccl.Logging
{
}

namespace Keysight.Ccl.Utils
{
}
