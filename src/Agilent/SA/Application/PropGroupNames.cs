 
/*
 * Defines a string constant naming the results property group.
 */
namespace Agilent.SA.Application
{
    public class PropGroupNames
    {
        public const string Results = "Results";
    }
}
