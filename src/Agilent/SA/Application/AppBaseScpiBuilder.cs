/*
 * Registers SCPI commands on a ScpiTree, each wired to a delegate supplied by the caller. The
 * abort, pause and resume commands wrap a plain Action in a CommandUIAction. The initiate and
 * optimize commands use OverlappedOperationUIAction, whose data elements start with the shared
 * OverlappedOperationEventDataElement.Instance. That element supplies the OverlappedOperationEvent
 * argument the delegate receives. The two optimize nodes also carry an enumerated option that the
 * command sets and the query reads back.
 */
using Agilent.SA.Types;
using System;
using Keysight.Ccl.Api.ApplicationFramework;
using Keysight.Ccl.Api.UI;
using Keysight.Ccl.Api.UI.Scpi;
using Keysight.Ccl.Api.UI.UIAdapters;

namespace Agilent.SA.Application
{
    internal class AppBaseScpiBuilder : FeatureScpiBuilder
    {
        public AppBaseScpiBuilder(ScpiTree tree)
            : base(tree, null)
        {

        }

        internal void AddAbortCommand(Action del)
        {
            CommandUIAction abortAction = new CommandUIAction(del);
            this.AddSimpleParameterlessCommand("ABORt", abortAction);
        }

        internal void AddInitImmCommand(Action<OverlappedOperationEvent> del)
        {
            // The single shared event element is the only data this action carries, so the
            // delegate receives just the OverlappedOperationEvent.
            OverlappedOperationUIAction initImmCommand = new OverlappedOperationUIAction(del, null, OverlappedOperationEventDataElement.Instance);
            this.AddSimpleParameterlessCommand("INITiate[:IMMediate]", initImmCommand);
        }

        internal void AddInitRestCommand(Action<OverlappedOperationEvent> del)
        {
            OverlappedOperationUIAction initRestCommand = new OverlappedOperationUIAction(del, null, OverlappedOperationEventDataElement.Instance);
            this.AddSimpleParameterlessCommand("INITiate:RESTart", initRestCommand);
        }

        internal void AddPowRangOptCommand(Action<OverlappedOperationEvent, PowRfRangeOptCommandType> del)
        {
            OverlappedOperationEventDataElement eventDataElement = OverlappedOperationEventDataElement.Instance;
            // Atten is the enum element's starting value, and the same element object is used for
            // both the command and the query below.
            EnumParameter powRfRangeOptType = new EnumParameter(new EnumDataElement(PowRfRangeOptCommandType.Atten));
            EnumDataElement optType = powRfRangeOptType.DataElement;
            // The element order matches the delegate's arguments: the event comes first, then the
            // option type.
            DataElement[] newCmdElems = new DataElement[] { eventDataElement, optType };
            // The query lists only the option element, so a query returns the option type without
            // involving the event element.
            DataElement[] pDataElemsForQuery = new DataElement[] { optType };
            var launchAction = new OverlappedOperationUIAction(del, null, newCmdElems);
            AddSimpleCommandQueryNode("[:SENSe]:POWer[:RF]:RANGe:OPTimize", launchAction, null, pDataElemsForQuery);
        }

        internal void AddPowRangOptEAttenCommand(Action<OverlappedOperationEvent, PowRfRangeOptCommandType> del)
        {
            OverlappedOperationEventDataElement eventDataElement = OverlappedOperationEventDataElement.Instance;
            EnumParameter powRfRangeOptType = new EnumParameter(new EnumDataElement(PowRfRangeOptCommandType.Atten));
            EnumDataElement optType = powRfRangeOptType.DataElement;
            DataElement[] newCmdElems = new DataElement[] { eventDataElement, optType };
            DataElement[] pDataElemsForQuery = new DataElement[] { optType };
            var launchAction = new OverlappedOperationUIAction(del, null, newCmdElems);
            // Identical to the plain optimize command apart from the ELECtrical path suffix, with
            // the same Atten starting option.
            AddSimpleCommandQueryNode("[:SENSe]:POWer[:RF]:RANGe:OPTimize:ELECtrical", launchAction, null, pDataElemsForQuery);
        }

        internal void AddInitPausCommand(Action del)
        {
            CommandUIAction initPausCommand = new CommandUIAction(del);
            this.AddSimpleParameterlessCommand("INITiate:PAUSe", initPausCommand);
        }

        internal void AddInitResCommand(Action del)
        {
            CommandUIAction initResCommand = new CommandUIAction(del);
            this.AddSimpleParameterlessCommand("INITiate:RESume", initResCommand);
        }
    }
}
