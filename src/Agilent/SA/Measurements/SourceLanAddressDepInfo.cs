using System;
using Agilent.SA.Types;
using Agilent.SA.InstInterfaces;
using Keysight.SA.Data;
using Keysight.Ccl.Api;
using Keysight.Ccl.Api.UI;
using Common.DR;
using Agilent.SA.Application;
using Agilent.Physics;
using System.Net;

namespace Agilent.SA.Measurements
{
    internal class SourceLanAddressDepInfo : DataObjDepInfo
    {
        public SourceLanAddressDepInfo( IDataDictionary info)
            : base(info["SourceLanAddress"], info, _sups, null)
        {
        }

        public override void FirstChange()
        {
            base.FirstChange();

            // The placeholder has octets above 255, so TryParse would reject it. The early return
            // keeps it in simulation.
            if ( IsFakeSource( (string)_externalObj.Value))
            {
                return;
            }

            IPAddress ip;
            string addr = (string)_externalObj.Value;
            if ( IPAddress.TryParse( addr, out ip ))
            {
                // Writing back ip.ToString() stores the text form IPAddress produces rather than
                // the raw input.
                this._externalObj.Value = ip.ToString();
            }
            else
            {
                IMessageService messageService = InstrumentServiceProvider.GetService<IMessageService>();
                messageService.PostErrorMsg(ScpiStatusNumber.ExecutionError, "Invalid IP address");
                this._externalObj.Value = "0.0.0.0";
            }

        }

        public static bool IsFakeSource( string address)
        {
            if ( address == "999.999.999.999")
            {
                IPhysicsStatusProvider statusProvider;
                statusProvider = InstrumentServiceProvider.GetService<IPhysicsStatusProvider>();
                return statusProvider.IsSimulatedServer;
            }
            return false;
        }

        private static Type[] _sups = new Type[] {};
    }
}
