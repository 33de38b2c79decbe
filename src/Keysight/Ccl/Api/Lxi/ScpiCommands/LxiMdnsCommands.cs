/*
 * Builds the LXI:MDNS branch of a SCPI tree and binds its commands and queries to the mDNS
 * settings held by the MdnsMediatorShim singleton. The static AddLxiMdnsNodes is the entry point.
 * It creates an instance through the private constructor, which finds or creates the LXI and MDNS
 * nodes. It then attaches SNAMe:DESired (set and query), SNAMe[:RESolved]? and HNAMe[:RESolved]?
 * (query only), and ENABle (set and query). Each of these is wired through a delegate to an
 * instance method, and those methods keep no state of their own: every read and write goes
 * straight to the shared shim instance.
 */
namespace Keysight.Ccl.Api.Lxi.ScpiCommands
{
    internal class LxiMdnsCommands
    {
        /// <summary>
        /// Walks the colon-separated path and reuses nodes already in the tree, so a top-level LXI
        /// node added by other command sets is not duplicated.
        /// </summary>
        private LxiMdnsCommands(Keysight.Ccl.Api.UI.Scpi.ScpiTree scpiTree)
        {
            if (scpiTree == null)
            {
                throw new System.ArgumentNullException("scpiTree");
            }

            var root = "LXI:MDNS";
            // The pattern "[^:]+" splits "LXI:MDNS" into "LXI" and "MDNS", and collection[0] is
            // the segment looked up at root level.
            var scpiNameParser = new System.Text.RegularExpressions.Regex("[^:]+");
            var collection = scpiNameParser.Matches(root);

            //Check for existing first node in the tree with name LXI or check it to scpitree root node if LXI: was not added
            Keysight.Ccl.Api.UI.Scpi.ScpiNode node = scpiTree.FindNode(collection[0].Value);
            if (node == null)
            {
                node = scpiTree.AddNodeToRoot(new Keysight.Ccl.Api.UI.Scpi.ScpiNode(collection[0].Value, null));
            }

            // For each later segment, the existing child is taken if found, or else one is added;
            // with "LXI:MDNS" this runs once and leaves node at MDNS.
            for (int index = 1; index < collection.Count; index++)
            {
                Keysight.Ccl.Api.UI.Scpi.ScpiNode tempNode = node;
                node = tempNode.FindChild(collection[index].Value) ?? tempNode.AddChild(new Keysight.Ccl.Api.UI.Scpi.ScpiNode(collection[index].Value, null));
            }
           
            // Every node added in AddLxiMdnsNodes hangs off this node.
            this.ParentNode = node;
        }

        internal Keysight.Ccl.Api.UI.Scpi.ScpiNode ParentNode { get; private set; }

        internal static void AddLxiMdnsNodes(Keysight.Ccl.Api.UI.Scpi.ScpiTree scpiTree)
        {
            var lxiMdnsCommands = new LxiMdnsCommands(scpiTree);

            Keysight.Ccl.Api.UI.UIAdapters.CommandUIAction commandUIAction;
            Keysight.Ccl.Api.UI.UIAdapters.QueryUIAction queryUIAction;

            // serviceStr's data element carries the DESired command argument and also receives the
            // results of both RESolved queries, while the DESired query writes to the separate
            // outParam.
            var serviceStr = new Keysight.Ccl.Api.UI.Scpi.StringParameter(new Keysight.Ccl.Api.UI.StringDataElement(string.Empty));
            var outParam = new Keysight.Ccl.Api.UI.Scpi.StringParameter(new Keysight.Ccl.Api.UI.StringDataElement(string.Empty));

            var snameNode = lxiMdnsCommands.ParentNode.AddChild("SNAMe");
            commandUIAction = new Keysight.Ccl.Api.UI.UIAdapters.CommandUIAction(new ServiceNameHandler(lxiMdnsCommands.DesiredServiceName), null, serviceStr.DataElement);
            Keysight.Ccl.Api.UI.Scpi.ScpiCommand desiredCommand = new Keysight.Ccl.Api.UI.Scpi.ScpiCommand(new Keysight.Ccl.Api.UI.Scpi.ScpiParameter[] { serviceStr }, commandUIAction);

            queryUIAction = new Keysight.Ccl.Api.UI.UIAdapters.QueryUIAction(
                new ServiceNameQueryHandler(lxiMdnsCommands.DesiredServiceNameQuery),
                outParam.DataElement);
            var desiredQuery = new Keysight.Ccl.Api.UI.Scpi.ScpiQuery(null, queryUIAction, outParam);
            snameNode.AddChild("DESired", desiredCommand, desiredQuery);

            queryUIAction = new Keysight.Ccl.Api.UI.UIAdapters.QueryUIAction(
                new ServiceNameQueryHandler(lxiMdnsCommands.ResolvedServiceNameQuery),
                serviceStr.DataElement);

            var resolvedQuery = new Keysight.Ccl.Api.UI.Scpi.ScpiQuery(null, queryUIAction, serviceStr);
            // The brackets make RESolved an optional keyword, so "LXI:MDNS:SNAM?" reaches this
            // query too; the null command leaves the node query-only.
            snameNode.AddChild("[RESolved]", null, resolvedQuery);

            var hnameNode = lxiMdnsCommands.ParentNode.AddChild("HNAMe");
            queryUIAction = new Keysight.Ccl.Api.UI.UIAdapters.QueryUIAction(
                new ServiceNameQueryHandler(lxiMdnsCommands.ResolvedHostNameQuery),
                serviceStr.DataElement);
            var hostResolvedQuery = new Keysight.Ccl.Api.UI.Scpi.ScpiQuery(null, queryUIAction, serviceStr);
            hnameNode.AddChild("[RESolved]", null, hostResolvedQuery);

            // The command input and the query output use separate parameters, each backed by its
            // own data element that starts as true.
            var boolParam = new Keysight.Ccl.Api.UI.Scpi.BoolParameter(new Keysight.Ccl.Api.UI.BooleanDataElement(true));
            var boolOutParam = new Keysight.Ccl.Api.UI.Scpi.BoolParameter(new Keysight.Ccl.Api.UI.BooleanDataElement(true));
            commandUIAction = new Keysight.Ccl.Api.UI.UIAdapters.CommandUIAction(
                new BoolHandler(lxiMdnsCommands.Enable),
                null,
                boolParam.DataElement);
            Keysight.Ccl.Api.UI.Scpi.ScpiCommand enableCmd = new Keysight.Ccl.Api.UI.Scpi.ScpiCommand(new Keysight.Ccl.Api.UI.Scpi.ScpiParameter[] { boolParam }, commandUIAction);

            queryUIAction = new Keysight.Ccl.Api.UI.UIAdapters.QueryUIAction(
                new BoolQueryHandler(lxiMdnsCommands.EnableQuery),
                boolOutParam.DataElement);
            var enableQuery = new Keysight.Ccl.Api.UI.Scpi.ScpiQuery(null, queryUIAction, boolOutParam);

            lxiMdnsCommands.ParentNode.AddChild("ENABle", enableCmd, enableQuery);
        }

        internal void DesiredServiceName(string name)
        {
            // The name is stored after Punycode.ToAscii, so the DESired query returns the
            // ASCII-encoded form rather than the exact text that was sent.
            FrameworkCore.Lxi.MdnsMediatorShim.Instance.DesiredServiceName = Keysight.Ccl.Api.SystemManagement.Punycode.ToAscii(name);
        }

        internal string DesiredServiceNameQuery()
        {
            return FrameworkCore.Lxi.MdnsMediatorShim.Instance.DesiredServiceName;
        }

        internal string ResolvedServiceNameQuery()
        {
            return FrameworkCore.Lxi.MdnsMediatorShim.Instance.ResolvedServiceName;
        }

        internal string ResolvedHostNameQuery()
        {
            // The host name is converted to ASCII when read, while ResolvedServiceNameQuery
            // returns the service name as stored.
            return Keysight.Ccl.Api.SystemManagement.Punycode.ToAscii(FrameworkCore.Lxi.MdnsMediatorShim.Instance.ResolvedHostName);
        }

        internal void Enable(bool value)
        {
            FrameworkCore.Lxi.MdnsMediatorShim.Instance.MdnsEnabled = value;
        }

        internal bool EnableQuery()
        {
            return FrameworkCore.Lxi.MdnsMediatorShim.Instance.MdnsEnabled;
        }

        /// <summary>
        /// These signatures match the handler methods so that CommandUIAction and QueryUIAction can
        /// invoke them.
        /// </summary>
        private delegate void BoolHandler(bool value);

        private delegate bool BoolQueryHandler();

        private delegate void ServiceNameHandler(string name);

        private delegate string ServiceNameQueryHandler();
    }
}
