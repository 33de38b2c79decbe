/*
 * Adds extension methods so callers can write scpiTree.AddNetworkNodes() or
 * scpiTree.AddLxiMdnsNodes(); each one hands the tree to the static registration method of its
 * commands class and adds no logic of its own.
 */
using WindowsAPI.Networking;
using Keysight.Ccl.Api.Lxi.ScpiCommands;
using Keysight.Ccl.Api.SystemManagement.ScpiCommands;
using Keysight.Ccl.Api.UI.UIAdapters;
using Keysight.Ccl.Api.UI.Scpi;
using Keysight.Ccl.Api.UI.Scpi.Nodes;
using Keysight.Ccl.Api.UI.Scpi.Parameters;

namespace Keysight.SA.Ccl.ScpiCommands
{
    public static class ScpiTreeExtensions
    {
        public static void AddNetworkNodes(this ScpiTree scpiTree)
        {
            NetworkCommands.AddNetworkNodes(scpiTree);
        }

        public static void AddLxiMdnsNodes(this ScpiTree scpiTree)
        {
            LxiMdnsCommands.AddLxiMdnsNodes(scpiTree);
        }
    }
}
