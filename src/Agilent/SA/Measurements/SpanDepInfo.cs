/*
 * Keeps the source LAN address consistent with the SCPI resource string of the source. FirstChange
 * normalizes an address entered directly, and Adjust extracts the address from the SCPI string.
 * Values accepted by SourceLanAddressDepInfo.IsFakeSource are kept as text without parsing.
 */
using System;
using Common.DR;
using Agilent.SA.InstInterfaces;
using Agilent.SA.Application;
using Keysight.SA.Data;
using Keysight.Ccl.Api.Lxi;
using Keysight.Ccl.Api.UI.Scpi;
using Keysight.SA.Ccl.Extensions;
using Agilent.SA.PlatformDatabase;

namespace Agilent.SA.Measurements
{
    /// <summary>
    /// LAN address node whose type array lists SourceScpiAddressDepInfo; both FirstChange and
    /// Adjust write the address string stored in its own object.
    /// </summary>
    internal class SourceScpiLanAddressDepInfo : DataObjDepInfo
    {
        static Type[] _sups = { typeof(SourceScpiAddressDepInfo) };

        IStringParameter _sourceAddressScpi;

        public SourceScpiLanAddressDepInfo(IDataDictionary info)
            : base(info["SourceLanAddressSCPI"], info, _sups, null)
        {
            _sourceAddressScpi = info.SafeGet<IStringParameter>("SourceAddressSCPI");
        }

        public override void FirstChange()
        {
            base.FirstChange();
            if (!SourceLanAddressDepInfo.IsFakeSource((string)_externalObj.Value))
            {
                System.Net.IPAddress addr;
                string address = (string)_externalObj.Value;
                if (System.Net.IPAddress.TryParse(address, out addr))  // valid address if return true
                {
                    // Stores the text of the parsed address rather than the entered text.
                    _externalObj.Value = addr.ToString();
                }
                else
                {
                    // On a parse failure, posts an execution error through the message service and
                    // resets the address to 0.0.0.0.
                    IMessageService messageService = InstrumentServiceProvider.GetService<IMessageService>();
                    messageService.PostErrorMsg(Keysight.Ccl.Api.ScpiStatusNumber.ExecutionError, "Invalid IP address");
                    _externalObj.Value = "0.0.0.0";
                }
            }
            Visited = false;
        }
        public override void Adjust()
        {
            base.Adjust();

            if (_sourceAddressScpi.Value == string.Empty)
            {
                _externalObj.Value = "0.0.0.0";
            }
            else
            {
                _externalObj.Value = GetLanAddress();
            }
        }

        string GetLanAddress()
        {
            string address = "0.0.0.0";
            // Example: "TCPIP0::host::inst0::INSTR" splits on "::" into four tokens, and
            // tokens[1], "host", is the remote address.
            string[] tokens = _sourceAddressScpi.Value.Split(new string[] { "::" }, StringSplitOptions.RemoveEmptyEntries);
            // Substring(0, 3) needs a first token of at least three characters; a shorter one
            // throws ArgumentOutOfRangeException.
            if (tokens.Length > 1 && tokens[0].Substring(0, 3) == "TCP")
            {
                string remoteAddress = tokens[1];
                if (SourceLanAddressDepInfo.IsFakeSource(remoteAddress))
                {
                    address = remoteAddress;
                }
                else
                {
                    System.Net.IPAddress addr;
                    if (System.Net.IPAddress.TryParse(remoteAddress, out addr))  // valid address if return true
                    {
                        address = addr.ToString();
                    }
                }

            }
            // Any other resource form, or a host that is neither a fake source nor a parseable
            // address, returns 0.0.0.0.
            return address;
        }

    }
}
