/*
 * Exposes System.Diagnostics.TraceLevel as an enumerated parameter, giving each of its five values
 * a display name and a SCPI mnemonic, with Off as the default.
 */
using Keysight.SA.Data;
using System.ComponentModel;
using System.Diagnostics;

namespace Agilent.SA.Application
{
    public sealed class TraceLevelEnumParam : EnumParamPreDefMemberBase<TraceLevel, TraceLevelEnumParam>
    {

        //Note: The following members are carefully assigned to avoid duplication of scpi values.
        //----------------  Scpi values
        //----------------  -----------
        //TraceLevel.Error 	   ERR,ERRor 
        //TraceLevel.Warning   WARN,WARNing 
        //TraceLevel.Info      INF,INFo
        //TraceLevel.Verbose   VERB,VERBose                 
        //TraceLevel.Off       OFF,L(1),D(6)


        public TraceLevelEnumParam()
            : base(false, null)
        {
            // Each member stores the enum's own integer value alongside its name and mnemonic.
            this.Members.Add(new EnumMemberInfo(TraceLevel.Error, "Error", null, "ERRor", (int)TraceLevel.Error));
            this.Members.Add(new EnumMemberInfo(TraceLevel.Info, "Info", null, "INFo", (int)TraceLevel.Info));
            this.Members.Add(new EnumMemberInfo(TraceLevel.Off, "Off", null, "OFF", (int)TraceLevel.Off));
            this.Members.Add(new EnumMemberInfo(TraceLevel.Verbose, "Verbose", null, "VERBose", (int)TraceLevel.Verbose));
            this.Members.Add(new EnumMemberInfo(TraceLevel.Warning, "Warning", null, "WARNing", (int)TraceLevel.Warning));
            
            // Value starts equal to the default, so a fresh parameter reports Off.
            this.DefaultValue = TraceLevel.Off;
            this.Value = this.DefaultValue;
        }
    }
}
