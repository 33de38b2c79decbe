// Stands in for the Keysight CCL system-management helpers (namespace Keysight.Ccl.Api.SystemManagement):
// the Punycode conversion of names for the network, handed on to System.Globalization.IdnMapping.
using System;
using System.Globalization;
using System.Linq;

namespace Keysight.Ccl.Api.SystemManagement
{
    public static class Punycode
    {
        /// <summary>
        /// IDNA ToASCII of each dot-separated label. An ASCII label stays as it is, as RFC 3490 has it:
        /// IdnMapping rejects spaces on some runtimes, and an mDNS service name such as "bench 7" must
        /// come back unchanged. Another label is encoded by IdnMapping ("Prüfstand" gives
        /// "xn--prfstand-75a"); a label IdnMapping rejects is kept as it is.
        /// </summary>
        public static string ToAscii(string text)
        {
            if (text == null)
            {
                throw new ArgumentNullException("text");
            }
            var idn = new IdnMapping();
            return string.Join(".", text.Split('.').Select(label => ToAsciiLabel(idn, label)));
        }

        private static string ToAsciiLabel(IdnMapping idn, string label)
        {
            if (label.All(c => c < 0x80))
            {
                return label;
            }
            try
            {
                return idn.GetAscii(label);
            }
            catch (ArgumentException)
            {
                return label;
            }
        }
    }
}
