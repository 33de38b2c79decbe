/*
 * Registers the LAN commands under SYSTem:COMMunicate:LAN in a SCPI tree and carries them out on
 * the Windows network settings. AddNetworkNodes builds an instance whose constructor finds or
 * creates the LAN node. It then hangs ADDRess, DGATeway, SMASk and DHCP (set and query) and HNAMe
 * and MAC (query only) under that node. The three address-setting handlers check the format first,
 * and most handlers then call a static framework method that works on the first IP-enabled adapter
 * found through WMI. Two set operations fall back to netsh when WMI finds no adapter, and the DHCP
 * query reads the registry instead of WMI.
 */
using System;
using System.Diagnostics;
using System.Management;
using System.Net;
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;
using Agilent.SA.MessageCatalog.files.SystCommLanErrors;
using Keysight.Ccl.Api;
using Keysight.Ccl.Api.UI.Scpi;
using Keysight.Ccl.Api.UI.UIAdapters;
using Microsoft.Win32;

namespace Keysight.Ccl.Api.SystemManagement.ScpiCommands
{
    /// <summary>
    /// Only AddNetworkNodes creates instances, so ParentNode is always the resolved LAN node when
    /// the handlers registered there run.
    /// </summary>
    internal sealed class NetworkCommands
    {
        /// <summary>
        /// Set once by the constructor; every command node built in AddNetworkNodes is added as a
        /// child of this node.
        /// </summary>
        internal ScpiNode ParentNode { get; private set; }

        /// <summary>
        /// Builds one node per LAN setting. In each region the command and the query are built
        /// around the same fresh data element, so no value is shared between different nodes.
        /// </summary>
        internal static void AddNetworkNodes(ScpiTree scpiTree)
        {
            NetworkCommands networkCommands = new NetworkCommands(scpiTree);

            #region ADDRess
            // The empty string is only the element's starting value; the SCPI layer supplies the
            // real parameter text before LanAddress runs.
            StringParameter ipAddress = new StringParameter(new Keysight.Ccl.Api.UI.StringDataElement(""));
            ScpiParameter[] commandParameters = new ScpiParameter[] { ipAddress };

            CommandUIAction commandAction = new CommandUIAction(
                new LanCommandHandler(networkCommands.LanAddress),
                null,
                ipAddress.DataElement);

            QueryUIAction queryAction = new QueryUIAction(
                new LanQueryHandler(networkCommands.LanAddressQuery),
                ipAddress.DataElement);

            ScpiCommand command = new ScpiCommand(commandParameters, commandAction);
            // The null first argument and the reuse of commandParameters follow the same pattern
            // in every region below.
            ScpiQuery query = new ScpiQuery(null, queryAction, commandParameters);

            ScpiNode scpiNode = new ScpiNode("ADDRess", command, query);

            networkCommands.ParentNode.AddChild(scpiNode);
            #endregion ADDRess

            #region DGATeway
            ipAddress = new StringParameter(new Keysight.Ccl.Api.UI.StringDataElement(""));
            commandParameters = new ScpiParameter[] { ipAddress };

            commandAction = new CommandUIAction(
                new LanCommandHandler(networkCommands.LanDefaultGateway),
                null,
                ipAddress.DataElement);

            queryAction = new QueryUIAction(
                new LanQueryHandler(networkCommands.LanDefaultGatewayQuery),
                ipAddress.DataElement);

            command = new ScpiCommand(commandParameters, commandAction);
            query = new ScpiQuery(null, queryAction, commandParameters);

            scpiNode = new ScpiNode("DGATeway", command, query);

            networkCommands.ParentNode.AddChild(scpiNode);
            #endregion DGATeway

            #region HNAMe?
            // HNAMe is query-only, so this parameter exists only to give the query action a data
            // element to work with.
            ipAddress = new StringParameter(new Keysight.Ccl.Api.UI.StringDataElement(""));
            commandParameters = new ScpiParameter[] { ipAddress };

            queryAction = new QueryUIAction(
                new LanQueryHandler(networkCommands.LanHostNameQuery),
                ipAddress.DataElement);

            query = new ScpiQuery(null, queryAction, commandParameters);

            // A null command makes HNAMe answer only in query form.
            scpiNode = new ScpiNode("HNAMe", null, query);

            networkCommands.ParentNode.AddChild(scpiNode);
            #endregion HNAMe?

            #region SMASk
            ipAddress = new StringParameter(new Keysight.Ccl.Api.UI.StringDataElement(""));
            commandParameters = new ScpiParameter[] { ipAddress };
            commandAction = new CommandUIAction(
                new LanCommandHandler(networkCommands.LanSubnetMask),
                null,
                ipAddress.DataElement);

            queryAction = new QueryUIAction(
                new LanQueryHandler(networkCommands.LanSubnetMaskQuery),
                ipAddress.DataElement);

            command = new ScpiCommand(commandParameters, commandAction);
            query = new ScpiQuery(null, queryAction, commandParameters);

            scpiNode = new ScpiNode("SMASk", command, query);

            networkCommands.ParentNode.AddChild(scpiNode);
            #endregion SMASk

            #region MAC?
            ipAddress = new StringParameter(new Keysight.Ccl.Api.UI.StringDataElement(""));
            commandParameters = new ScpiParameter[] { ipAddress };

            queryAction = new QueryUIAction(
                new LanQueryHandler(networkCommands.LanMacAddressQuery),
                ipAddress.DataElement);

            query = new ScpiQuery(null, queryAction, commandParameters);

            // Query-only like HNAMe; the MAC address cannot be set.
            scpiNode = new ScpiNode("MAC", null, query);

            networkCommands.ParentNode.AddChild(scpiNode);
            #endregion MAC?

            #region DHCP
            // DHCP takes a boolean rather than a string, so it uses BoolParameter with a starting
            // value of true.
            BoolParameter enabled = new BoolParameter(new Keysight.Ccl.Api.UI.BooleanDataElement(true));
            commandParameters = new ScpiParameter[] { enabled };

            commandAction = new CommandUIAction(
                (Action<bool>)networkCommands.LanAddressDhcpCommand,
                null,
                enabled.DataElement);

            queryAction = new QueryUIAction(
                (Func<bool>)networkCommands.LanAddressDhcpQuery,
                enabled.DataElement);

            command = new ScpiCommand(commandParameters, commandAction);
            query = new ScpiQuery(null, queryAction, commandParameters);

            scpiNode = new ScpiNode("DHCP", command, query);

            networkCommands.ParentNode.AddChild(scpiNode);
            #endregion DHCP
        }

        void LanAddressDhcpCommand(bool enabled)
        {
            LanAddressDhcpCommand_Framework(enabled);
        }

        bool LanAddressDhcpQuery()
        {
            return LanAddressDhcpQuery_Framework();
        }

        void LanAddress(string ipAddress)
        {
            if (!IsValidIPAddress(ipAddress, false))
                throw new Keysight.Ccl.Api.InstrumentException(ScpiStatusNumber.SCPI_STATUSNUMBER_INVALID_FORMAT, SystCommLanErrors.BadLanAddressFormat);

            LanAddress_Framework(ipAddress);
        }

        string LanAddressQuery()
        {
            return LanAddressQuery_Framework();
        }

        /// <summary>
        /// Uses the same check as the address, so a gateway in the loopback or 224-and-above range
        /// is rejected before WMI is asked.
        /// </summary>
        void LanDefaultGateway(string ipGateway)
        {
            if (!IsValidIPAddress(ipGateway, false))
                throw new Keysight.Ccl.Api.InstrumentException(ScpiStatusNumber.SCPI_STATUSNUMBER_INVALID_FORMAT, SystCommLanErrors.BadLanDefGateway);

            LanDefaultGateway_Framework(ipGateway);
        }

        string LanDefaultGatewayQuery()
        {
            return LanDefaultGatewayQuery_Framework();
        }

        void LanSubnetMask(string mask)
        {
            if (!IsValidIPAddress(mask, true))
                throw new Keysight.Ccl.Api.InstrumentException(ScpiStatusNumber.SCPI_STATUSNUMBER_INVALID_FORMAT, SystCommLanErrors.BadLanSubnetMask);

            LanSubnetMask_Framework(mask);
        }

        string LanSubnetMaskQuery()
        {
            return LanSubnetMaskQuery_Framework();
        }

        /// <summary>
        /// Answers from the local machine name and does not look up any adapter, so unlike the
        /// other queries it does not throw LanNoAdapter.
        /// </summary>
        string LanHostNameQuery()
        {
            string hostName = Dns.GetHostName();

            return hostName;
        }
        string LanMacAddressQuery()
        {
            return LanMacAddressQuery_Framework();
        }

        static bool IsValidIPAddress(string ipAddress, bool isSubnetMask)
        {
            try
            {
                IPAddress address = IPAddress.Parse(ipAddress);
                if (!isSubnetMask)
                {
                    byte[] addressBytes = address.GetAddressBytes();

                    // First byte >= 224 are multicast or reserved addresses.  Don't allow
                    // first byte of 127, since it's reserved for loopback.
                    if ((addressBytes[0] >= 224) || (addressBytes[0] == 127))
                        return false;
                }
            }
            catch (System.FormatException)
            {
                return false;
            }

            return true;
        }

        #region Framework methods

        /// <summary>
        /// Names of Win32_NetworkAdapterConfiguration methods, each passed both to
        /// GetMethodParameters and to InvokeMethod so the parameter set matches the call.
        /// </summary>
        const string c_enableStatic = "EnableStatic";
        const string c_enableDhcp = "EnableDhcp";
        const string c_setGateways = "SetGateways";
        /// <summary>
        /// When WMI finds an adapter, enabling runs its EnableDhcp method. A non-zero return code
        /// becomes a CANNOT_EXECUTE error with a mapped message.
        /// </summary>
        static void LanAddressDhcpCommand_Framework(bool enabled)
        {
            using (ManagementObject searchResult = GetFirstNetworkObject())
            {
                if (enabled)
                {
                    if (searchResult != null)
                    {
                        // This InvokeMethod overload takes an argument array and hands back the
                        // method's return value directly, which is cast to the numeric WMI code.
                        uint wmiResult = (uint)searchResult.InvokeMethod(c_enableDhcp, null);

                        if (wmiResult != 0)
                        {
                            throw new InstrumentException(ScpiStatusNumber.SCPI_STATUSNUMBER_CANNOT_EXECUTE, WmiErrorToCclCustomMessage(wmiResult));
                        }
                    }
                    else
                    {
                        using (Process process = new Process())
                        {
                            // Fallback when WMI finds no IP-enabled adapter: netsh is asked to
                            // switch the adapter named "Local Area Connection" to DHCP.
                            ProcessStartInfo startInfo = new ProcessStartInfo("netsh", "interface ip set address \"Local Area Connection\" dhcp");
                            process.StartInfo = startInfo;
                            process.Start();
                            // Returns once netsh exits or after 10 seconds, whichever comes first.
                            process.WaitForExit(10000);
                        }
                    }
                }
                else
                {
                    // DHCP off: the adapter keeps its present address and mask, now as static ones.
                    LanSubnetMask_Framework(GetSubnetMask(searchResult));
                }
            }
        }

        /// <summary>
        /// Looks for the adapter named "Local Area Connection" and reads its TCP/IP registry key,
        /// keyed by the adapter's Id. The method returns false only when a flag marks DHCP off. In
        /// every other case it returns true, including when no adapter has that name or its key is
        /// missing.
        /// </summary>
        static bool LanAddressDhcpQuery_Framework()
        {
            try
            {
                using (RegistryKey root = Registry.LocalMachine.OpenSubKey("System"))
                    if (root != null)
                    {
                        foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
                        {
                            if (ni.Name.Equals("Local Area Connection", StringComparison.OrdinalIgnoreCase))
                            {
                                try
                                {
                                    using (RegistryKey interfaceKey = root.OpenSubKey(@"CurrentControlSet\services\Tcpip\Parameters\Interfaces\" + ni.Id))
                                    {
                                        if (interfaceKey != null)
                                        {
                                            // Only when DisableDhcpOnConnect and both address
                                            // arrays are present is DisableDhcpOnConnect
                                            // consulted. For example, DisableDhcpOnConnect 1 gives
                                            // false even when EnableDHCP is 1.
                                            if ((interfaceKey.GetValue("DisableDhcpOnConnect") != null) &&
                                                ((string[])interfaceKey.GetValue("IPAddress") != null) &&
                                                ((string[])interfaceKey.GetValue("SubnetMask") != null))
                                            {
                                                if (((int)interfaceKey.GetValue("DisableDhcpOnConnect") == 1) ||
                                                    ((int)interfaceKey.GetValue("EnableDHCP") == 0))
                                                    return false;
                                            }
                                            else if ((int)interfaceKey.GetValue("EnableDHCP") == 0)
                                                return false;
                                        }
                                    }
                                }
                                catch (System.Security.SecurityException)
                                {
                                    throw new Keysight.Ccl.Api.InstrumentException(ScpiStatusNumber.SCPI_STATUSNUMBER_CANNOT_EXECUTE, SystCommLanErrors.LanAddressCannotGet);
                                }
                                catch (System.UnauthorizedAccessException)
                                {
                                    throw new Keysight.Ccl.Api.InstrumentException(ScpiStatusNumber.SCPI_STATUSNUMBER_CANNOT_EXECUTE, SystCommLanErrors.LanAddressCannotGet);
                                }
                            }
                        }
                    }
                    else
                        throw new Keysight.Ccl.Api.InstrumentException(ScpiStatusNumber.SCPI_STATUSNUMBER_CANNOT_EXECUTE, SystCommLanErrors.LanAddressDataNotAvailable);
            }
            catch (Exception)
            {
                throw new Keysight.Ccl.Api.InstrumentException(ScpiStatusNumber.SCPI_STATUSNUMBER_CANNOT_EXECUTE, SystCommLanErrors.LanAddressDataNotAvailable);
            }
            return true;
        }

        /// <summary>
        /// EnableStatic needs both an address and a mask, so the adapter's present mask is read and
        /// sent with the new address; the mask is left as it was.
        /// </summary>
        static void LanAddress_Framework(string ipAddress)
        {
            using (ManagementObject searchResult = GetFirstNetworkObject())
            {
                if (searchResult != null)
                {
                    using (ManagementBaseObject parameters = searchResult.GetMethodParameters(c_enableStatic))
                    {
                        parameters["IPAddress"] = new[] { ipAddress };
                        parameters["SubnetMask"] = new[] { GetSubnetMask(searchResult) };
                        using (ManagementBaseObject returnResult = searchResult.InvokeMethod(c_enableStatic, parameters, null))
                        {
                            uint wmiResult = (uint)returnResult["returnValue"];

                            if (wmiResult != 0)
                            {
                                throw new InstrumentException(ScpiStatusNumber.SCPI_STATUSNUMBER_CANNOT_EXECUTE, WmiErrorToCclCustomMessage(wmiResult));
                            }
                        }
                    }
                }
                else
                {
                    // Without a WMI adapter there is no present mask to keep, so a mask is derived
                    // from the address class instead.
                    string mask = ReturnSubnetmask(ipAddress);
                    using (Process process = new Process())
                    {
                        // IPAddress.Parse normalizes the text before it is formatted into the
                        // netsh command line.
                        ProcessStartInfo startInfo = new ProcessStartInfo("netsh", string.Format(System.Globalization.CultureInfo.CurrentCulture, "interface ip set address \"Local Area Connection\" static {0} {1} none 1", IPAddress.Parse(ipAddress), mask));
                        process.StartInfo = startInfo;
                        process.Start();
                        process.WaitForExit(10000);
                    }
                }
            }
        }
        static String ReturnSubnetmask(string ipaddress)
        {
            uint firstOctet = ReturnFirtsOctet(ipaddress);
            if (firstOctet >= 000 && firstOctet <= 127)
            {
                return "255.0.0.0";
            }
            else if (firstOctet >= 128 && firstOctet <= 191)
            {
                return "255.255.0.0";
            }
            else if (firstOctet >= 192 && firstOctet <= 223)
            {
                return "255.255.255.0";
            }
            else
                return "0.0.0.0";
        }


        static uint ReturnFirtsOctet(string ipAddress)
        {
            IPAddress address = IPAddress.Parse(ipAddress);
            byte[] addressBytes = address.GetAddressBytes();
            uint firstOctet = (uint)addressBytes[0];
            return firstOctet;
        }

        /// <summary>
        /// The return inside the using exits while the WMI object is disposed. The throw is reached
        /// only when no IP-enabled adapter exists.
        /// </summary>
        static string LanAddressQuery_Framework()
        {
            using (ManagementObject searchResult = GetFirstNetworkObject())
            {
                if (searchResult != null)
                    return GetIPAddress(searchResult);
            }

            throw new Keysight.Ccl.Api.InstrumentException(ScpiStatusNumber.SCPI_STATUSNUMBER_HARDWARE_MISSING, SystCommLanErrors.LanNoAdapter);
        }

        /// <summary>
        /// SetGateways replaces the adapter's gateway list with this single entry, with a cost
        /// metric of 1.
        /// </summary>
        static void LanDefaultGateway_Framework(string ipGateway)
        {
            using (ManagementObject searchResult = GetFirstNetworkObject())
            {
                if (searchResult != null)
                {
                    using (ManagementBaseObject parameters = searchResult.GetMethodParameters(c_setGateways))
                    {
                        parameters["DefaultIPGateway"] = new[] { ipGateway };
                        // The metric array holds one entry to match the one gateway above.
                        parameters["GatewayCostMetric"] = new ushort[] { 1 };
                        using (ManagementBaseObject returnResult = searchResult.InvokeMethod(c_setGateways, parameters, null))
                        {
                            uint wmiResult = (uint)returnResult["returnValue"];

                            if (wmiResult != 0)
                            {
                                throw new InstrumentException(ScpiStatusNumber.SCPI_STATUSNUMBER_CANNOT_EXECUTE, WmiErrorToCclCustomMessage(wmiResult));
                            }
                        }
                    }
                }
                else
                    throw new Keysight.Ccl.Api.InstrumentException(ScpiStatusNumber.SCPI_STATUSNUMBER_HARDWARE_MISSING, SystCommLanErrors.LanNoAdapter);
            }
        }

        /// <summary>
        /// Returns only the first gateway when several are set, or "" when none is set.
        /// </summary>
        private static string LanDefaultGatewayQuery_Framework()
        {
            using (ManagementObject searchResult = GetFirstNetworkObject())
            {
                if (searchResult != null)
                    return GetDefaultGateway(searchResult);
            }

            throw new Keysight.Ccl.Api.InstrumentException(ScpiStatusNumber.SCPI_STATUSNUMBER_HARDWARE_MISSING, SystCommLanErrors.LanNoAdapter);
        }

        /// <summary>
        /// Also used when DHCP is turned off. The adapter's present address is sent with the new
        /// mask, so EnableStatic also makes the address static.
        /// </summary>
        static void LanSubnetMask_Framework(string mask)
        {
            using (ManagementObject searchResult = GetFirstNetworkObject())
            {
                if (searchResult != null)
                {
                    using (ManagementBaseObject parameters = searchResult.GetMethodParameters(c_enableStatic))
                    {
                        parameters["IPAddress"] = new[] { GetIPAddress(searchResult) };
                        parameters["SubnetMask"] = new[] { mask };
                        using (ManagementBaseObject returnResult = searchResult.InvokeMethod(c_enableStatic, parameters, null))
                        {
                            uint wmiResult = (uint)returnResult["returnValue"];

                            if (wmiResult != 0)
                            {
                                throw new InstrumentException(ScpiStatusNumber.SCPI_STATUSNUMBER_CANNOT_EXECUTE, WmiErrorToCclCustomMessage(wmiResult));
                            }
                        }
                    }
                }
                else
                    throw new Keysight.Ccl.Api.InstrumentException(ScpiStatusNumber.SCPI_STATUSNUMBER_HARDWARE_MISSING, SystCommLanErrors.LanNoAdapter);
            }
        }

        /// <summary>
        /// Returns the first entry of the adapter's IPSubnet array, or "" if that array is empty.
        /// </summary>
        private static string LanSubnetMaskQuery_Framework()
        {
            using (ManagementObject searchResult = GetFirstNetworkObject())
            {
                if (searchResult != null)
                    return GetSubnetMask(searchResult);
            }

            throw new Keysight.Ccl.Api.InstrumentException(ScpiStatusNumber.SCPI_STATUSNUMBER_HARDWARE_MISSING, SystCommLanErrors.LanNoAdapter);
        }

        /// <summary>
        /// MACAddress is a single string, unlike the array properties, so it is cast directly
        /// instead of going through GetProperty.
        /// </summary>
        private static string LanMacAddressQuery_Framework()
        {
            using (ManagementObject searchResult = GetFirstNetworkObject())
            {
                if (searchResult != null)
                    return (string)searchResult["MACAddress"];
            }

            throw new Keysight.Ccl.Api.InstrumentException(ScpiStatusNumber.SCPI_STATUSNUMBER_HARDWARE_MISSING, SystCommLanErrors.LanNoAdapter);
        }

        /// <summary>
        /// Returns the first adapter configuration that WMI reports as IP-enabled, in WMI's own
        /// order, or null when none matches. Callers own the returned object and dispose it through
        /// their using blocks, which also accept null.
        /// </summary>
        static ManagementObject GetFirstNetworkObject()
        {
            using (ManagementObjectSearcher moSearch = new ManagementObjectSearcher("SELECT * FROM Win32_NetworkAdapterConfiguration WHERE IPEnabled = 'TRUE'"))
            {
                using (ManagementObjectCollection searchResults = moSearch.Get())
                {
                    foreach (ManagementObject searchResult in searchResults)
                    {
                        return searchResult;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Reads a string-array WMI property and returns its first entry. It returns "" when the
        /// object is null, the property is null, or the array is empty.
        /// </summary>
        static string GetProperty(ManagementObject mo, string propName)
        {
            if (mo != null)
            {
                string[] plist = (string[])mo[propName];
                if (plist != null)
                    foreach (string p in plist)
                        return p;
            }

            return "";
        }

        static string GetIPAddress(ManagementObject mo)
        {
            return GetProperty(mo, "IPAddress");
        }

        static string GetSubnetMask(ManagementObject mo)
        {
            return GetProperty(mo, "IPSubnet");
        }

        static string GetDefaultGateway(ManagementObject mo)
        {
            return GetProperty(mo, "DefaultIPGateway");
        }
        /// <summary>
        /// Turns a non-zero WMI return code into a message from SystCommLanErrors for the
        /// instrument error. Any code not listed falls to the default message.
        /// </summary>
        private static System.Enum WmiErrorToCclCustomMessage(uint wmiError)
        {
            switch (wmiError)
            {
                case 1: return SystCommLanErrors.CannotGetDns;

                case 64: return SystCommLanErrors.WmiLocalSubnetInvalid;
                case 65: return SystCommLanErrors.WmiWinsConfigurationInvalid;
                case 66: return SystCommLanErrors.WmiWinsNotConfigured;
                case 67: return SystCommLanErrors.WmiSubnetsCannotDiffer;
                case 68: return SystCommLanErrors.WmiGatewayInvalid;
                case 69: return SystCommLanErrors.WmiWinsConfigurationNotAllowed;
                case 70: return SystCommLanErrors.WmiBadSubnetMask;
                case 71: return SystCommLanErrors.WmiBadIpAddress;
                case 72: return SystCommLanErrors.LanAddressDataNotAvailable;
                case 73: return SystCommLanErrors.WmiPermanentDataCorrupt;
                case 74: return SystCommLanErrors.WmiIntRouterPortInvalid;
                case 75: return SystCommLanErrors.WmiInvalidLoadBalanceWeights;
                case 76: return SystCommLanErrors.WmiWinsPasswordDmoExpired;
                case 77: return SystCommLanErrors.WmiCannotRenewWhenDisabled;
                case 78: return SystCommLanErrors.WmiClusterNotSupported;
                case 79: return SystCommLanErrors.WmiNameServerRestoreFailed;
                case 80: return SystCommLanErrors.WmiIpSecPrimaryFilterConfigFailed;
                case 81: return SystCommLanErrors.WmiIpSecAlternateFilterConfigFailed;
                case 82: return SystCommLanErrors.WmiWinsTransferAuthFailed;
                case 83: return SystCommLanErrors.WmiWinsPushNotificationFailed;
                case 84: return SystCommLanErrors.WmiTcpFilteringConfigFailed;
                case 85: return SystCommLanErrors.WmiIpSecInformationRetrieveFailed;
                case 86: return SystCommLanErrors.WmiInvalidTcpPort;
                case 87: return SystCommLanErrors.WmiValueOutOfRange;
                case 88: return SystCommLanErrors.WmiCannotRenewManual;
                case 89: return SystCommLanErrors.WmiCannotModifyLoopback;
                case 90: return SystCommLanErrors.WmiGatewayUnreachable;
                case 91: return SystCommLanErrors.LanAddressCannotGet;
                case 92: return SystCommLanErrors.WmiCallNotImplemented;
                case 93: return SystCommLanErrors.WmiInvalidIPXNetNumber;
                case 94: return SystCommLanErrors.WmiInvalidGeneralParameters;
                case 95: return SystCommLanErrors.WmiInvalidParamForProtocol;
                case 96: return SystCommLanErrors.WmiUpdateRegistryFailed;
                case 97: return SystCommLanErrors.WmiTcpIllegalWithHost;
                case 98: return SystCommLanErrors.WmiInvalidEnableRouterParam;
                case 100: return SystCommLanErrors.WmiInvalidArpCacheTimeouts;
                case 2147749891: return SystCommLanErrors.LanAddressCannotGet;
                default: return SystCommLanErrors.WmiWinsConfigurationInvalid;
            }
        }

        #endregion Framework methods

        #region Constructors
        /// <summary>
        /// Splits "SYSTem:COMMunicate:LAN" at the colons into three names. It reuses each level
        /// that already exists and adds only the missing ones, so other command groups under SYSTem
        /// keep sharing the same nodes.
        /// </summary>
        private NetworkCommands(ScpiTree scpiTree)
        {
            if (scpiTree == null)
                throw new ArgumentNullException("scpiTree");

            //------------------------
            // Create the parent node
            //------------------------
            string parentNodeName = "SYSTem:COMMunicate:LAN";

            // The pattern matches each run of characters without a colon, giving "SYSTem",
            // "COMMunicate" and "LAN" in order.
            Regex regex = new Regex(@"[^:]+");
            MatchCollection matches = regex.Matches(parentNodeName);

            // The top level is searched and added at the tree root. Deeper levels are searched
            // among the previous node's children instead.
            ScpiNode nextNode = scpiTree.FindNode(matches[0].Value);
            if (nextNode == null)
                nextNode = scpiTree.AddNodeToRoot(new ScpiNode(matches[0].Value));

            for (int i = 1; i < matches.Count; i++)
            {
                ScpiNode previousNode = nextNode;
                // AddChild's return value is used as the new node, so the loop continues from the
                // node that was just added.
                nextNode = previousNode.FindChild(matches[i].Value) ?? previousNode.AddChild(new ScpiNode(matches[i].Value));
            }

            this.ParentNode = nextNode;
        }

        /// <summary>
        /// String-typed handler shapes for the address, gateway and mask commands; DHCP uses
        /// Action&lt;bool&gt; and Func&lt;bool&gt; instead.
        /// </summary>
        private delegate void LanCommandHandler(string ipAddress);
        private delegate string LanQueryHandler();
        #endregion
    }
}
