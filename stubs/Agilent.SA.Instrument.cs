// Stand-in for the instrument product library (Agilent.SA.Instrument): the phase-noise option table.
namespace Agilent.SA.Instrument
{
    /// <summary>Maps the installed phase-noise option; this instrument has none.</summary>
    public class PNOMappingTable
    {
        private static readonly PNOMappingTable _default = new PNOMappingTable();

        public static PNOMappingTable Default
        {
            get { return _default; }
        }
    }
}
