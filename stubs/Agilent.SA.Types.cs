// Stand-in for the instrument's shared type library (Agilent.SA.Types): the enums of instrument settings.
namespace Agilent.SA.Types
{
    public enum AutoMan
    {
        Auto,
        Man,
    }

    public enum CoupleType
    {
        CoupleOnPowRngTypeOn,
        UsingGlobal,
    }
}
