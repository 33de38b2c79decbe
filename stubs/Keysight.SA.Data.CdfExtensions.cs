// Stand-in for the SA SCPI data-element extensions (Keysight.SA.Data.CdfExtensions): the numeric suffix of
// trace-indexed commands, counted from 0 or from 1.
using Keysight.Ccl.Api.UI.Scpi;

namespace Keysight.SA.Data.CdfExtensions
{
    public class SANumericSuffixDataElement : NumericSuffixDataElement
    {
        public SANumericSuffixDataElement(bool isZeroBase, int maxSuffix, bool unused)
            : base(isZeroBase ? 0 : 1, maxSuffix)
        {
        }
    }
}
