using Keysight.Ccl.Api.UI.Scpi;
using Keysight.SA.Data;

namespace Agilent.SA.Application
{
    /// <summary>
    /// Registers one list query under each of MEASure, READ and FETCh. All three use the same node
    /// name, suffix range and base.
    /// </summary>
    public class MeasReadFetch
    {
        /// <summary>
        /// When called to perform a measurement it will call the delegate that first initiates the measurement and then calls the OnUpdate delagate to retrieve the data.
        /// </summary>
        public event ScpiListQuery.ListNumericSuffixQueryDelegate OnMeasureQuery;

        /// <summary>
        /// When called to perform a READ instrument it will call the delegate that first initiates the measurement and then calls the OnUpdate delagate to retrieve the data.
        /// </summary>
        public event ScpiListQuery.ListNumericSuffixQueryDelegate OnReadQuery;

        /// <summary>
        /// When called to perform a Fetch instrument it will call the OnUpdate delagate to retrieve the data.
        /// </summary>
        public event ScpiListQuery.ListNumericSuffixQueryDelegate OnFetchQuery;


        public delegate Keysight.Ccl.Api.UI.ListValue ListValueQueryDelagate(int index);

        public MeasReadFetch.ListValueQueryDelagate OnUpdate;

        protected int _maxSuffix;

        protected bool _isZeroBase;

        protected string _nodeName;

        public MeasReadFetch(string nodeName, int maxSuffix, bool isZeroBase, ListValueQueryDelagate update)
        {
            _maxSuffix = maxSuffix;
            _nodeName = nodeName;
            _isZeroBase = isZeroBase;
            OnUpdate = update;
        }


        /// <summary>
        /// Each event's handlers are passed as they stand at this call, so handlers added
        /// afterwards are not reached through these nodes. Existing MEASure, READ and FETCh nodes
        /// are reused, so several instances can hang their queries under the same roots.
        /// </summary>
        public virtual void ConnectScpi(Keysight.Ccl.Api.UI.Scpi.ScpiTree theTree)
        {
            //Create the measure node
            ScpiNode node = ApplicationBase.FindOrCreateScpiNode(theTree.Root, "MEASure", null);
            node.AddChild(ScpiListQuery.CreateScpiNode(_nodeName, _isZeroBase, _maxSuffix, OnMeasureQuery));

            //Create the read node
            node = ApplicationBase.FindOrCreateScpiNode(theTree.Root, "READ", null);
            node.AddChild(ScpiListQuery.CreateScpiNode(_nodeName, _isZeroBase, _maxSuffix, OnReadQuery));

            //Create the fetch node           
            node = ApplicationBase.FindOrCreateScpiNode(theTree.Root, "FETCh", null);
            node.AddChild(ScpiListQuery.CreateScpiNode(_nodeName, _isZeroBase, _maxSuffix, OnFetchQuery));
        }

    }

}
