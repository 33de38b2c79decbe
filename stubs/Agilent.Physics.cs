// Stand-in for the instrument physics types (Agilent.Physics): the IF types of an external mixer setup.
namespace Agilent.Physics
{
    public enum IFTypes
    {
        Normal,
        Wide,
    }
}
