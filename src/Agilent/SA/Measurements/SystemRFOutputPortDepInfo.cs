/*
 * Validates a newly chosen RF output port against the platform hardware table, feature licenses,
 * the multiport adapter state and the current RF input port, and rolls the choice back to the
 * parameter's previous value when it cannot be honoured. FirstChange runs CheckRfOutputPort unless
 * the resolve is only maintaining a dependency. CheckRfOutputPort reads its flags up front and
 * then runs the branch matching the selected port. A setting conflict is reported and reverted
 * inside its branch, while a missing license or missing hardware only sets a flag that a single
 * HardwareMissing message handles at the end.
 */
using System;
using System.Collections;
using Common.DR;
using Agilent.SA.InstInterfaces;
using Agilent.SA.Application.ResourceCatalog;
using Keysight.SA.Data;
using KeysightSata = Keysight.Ccl.Api.ScpiStatusNumber;
using files = Agilent.SA.Application.ResourceCatalog.files;
using Agilent.SA.Utils;
using Agilent.SA.Types;

namespace Agilent.SA.Measurements
{
    /// <summary>
    /// Built on the RF Output Port entry of the data dictionary, with an empty type array and null
    /// as the last base argument.
    /// </summary>
    public class SystemRFOutputPortDepInfo : DataObjDepInfo
    {
        /// <summary>
        /// Typed handle on the RF Output Port entry. Every rejection path writes its PreviousValue
        /// back into Value, so it must refer to the parameter being validated.
        /// </summary>
        private IEnumParameter _rfOutputPort;
        public SystemRFOutputPortDepInfo(IDataDictionary data) : base(data["RF Output Port"], data, new Type[0], null) 
        {
            _rfOutputPort = data.SafeGet<IEnumParameter>("RF Output Port");
        }

        public override void FirstChange()
        {
            base.FirstChange();
            // The bitwise test matches whenever MaintainingDependency is among the flags, even
            // with other flags set. In that case validation is skipped, and no revert or message
            // happens on that pass.
            if ((ResolveType & DependencyResolveType.MaintainingDependency) == DependencyResolveType.MaintainingDependency)
            {
                return;
            }
            CheckRfOutputPort();
        }

        /// <summary>
        /// Every port branch below compares the same captured value, so at most one branch does any
        /// work. Inside a branch, the else-if order decides which failure is reported first.
        /// </summary>
        private void CheckRfOutputPort()
        {
            var sysdataSvc = InstrumentServiceProvider.GetService<ISystemDataService>();
            var platformTableDic = sysdataSvc.DataDictionary.SafeGet<Hashtable>("PlatformDatabase");
            // Captured before any branch runs. Reverting _rfOutputPort.Value later does not change
            // this local, so the later if tests still see the requested port.
            RfOutputPort rfOutput = (RfOutputPort)_rfOutputPort.Value;
            // Two licenses are consulted. RFIO gates ports 1 and 2, while RF4 (read at the end of
            // this block) only decides whether the bank frequency-match rule applies.
            var hasRFIOLicenese = LicenseUtil.IsFeatureLicensed("RFIO");
            // These direct casts run for every selected port, so FourFullDuplexRFIOAvailable and
            // HighPowerRFIOAvailable must be present in the table even when the chosen port does
            // not use them.
            var fullRFIOAvailable = (bool)platformTableDic["FourFullDuplexRFIOAvailable"];
            // Set by any branch that finds the port unlicensed or absent, and acted on once at the
            // end rather than inside the branch.
            var showNotification = false;
            var hasExtGpsSwitch = false;
            // Whether the multiport adapter is in use comes from system data, while whether it
            // exists comes from the platform table. An adapter conflict needs both to be true.
            var MPAdapterUsed = sysdataSvc.DataDictionary.SafeGetValue<bool>("Multiport Adapter Used");
            var highPowerRFIOAvailable = (bool)platformTableDic["HighPowerRFIOAvailable"];
            // Availability flags for the two IF I/O ports and the six half-duplex output heads (A1
            // to A3 and B1 to B3). Each flag is used only by its matching port branch.
            var ifIO1Available = Agilent.SA.Types.ExtensionMethods.SafeGet<bool>(platformTableDic, "IFInputOutput1Available");
            var ifIO2Available = Agilent.SA.Types.ExtensionMethods.SafeGet<bool>(platformTableDic, "IFInputOutput2Available");
            var bankOneA1Available = Agilent.SA.Types.ExtensionMethods.SafeGet<bool>(platformTableDic, "RFOutputHeadA1Available");
            var bankOneA2Available = Agilent.SA.Types.ExtensionMethods.SafeGet<bool>(platformTableDic, "RFOutputHeadA2Available");
            var bankOneA3Available = Agilent.SA.Types.ExtensionMethods.SafeGet<bool>(platformTableDic, "RFOutputHeadA3Available");
            var bankTwoB1Available = Agilent.SA.Types.ExtensionMethods.SafeGet<bool>(platformTableDic, "RFOutputHeadB1Available");
            var bankTwoB2Available = Agilent.SA.Types.ExtensionMethods.SafeGet<bool>(platformTableDic, "RFOutputHeadB2Available");
            var bankTwoB3Available = Agilent.SA.Types.ExtensionMethods.SafeGet<bool>(platformTableDic, "RFOutputHeadB3Available");
            var hasNewRFIOLicenese = LicenseUtil.IsFeatureLicensed("RF4");
            // RFIO ports 1 and 2 get a HardwareMissing notice when the RFIO license is missing.
            // With the license, they conflict only when the platform reports a multiport adapter
            // and that adapter is in use.
            if (rfOutput == RfOutputPort.OnePort1 || rfOutput == RfOutputPort.OnePort2)
            {
                // Because of the else-if, a missing license is reported instead of an adapter
                // conflict, and the adapter check does not run.
                if (!hasRFIOLicenese)
                    showNotification = true;
                else if (platformTableDic.ContainsKey("MPAdapterAvailable"))
                {
                    // The ContainsKey test guards this cast, so a table without MPAdapterAvailable
                    // simply skips the adapter check.
                    Boolean mpAdapterAvailable = (Boolean)platformTableDic["MPAdapterAvailable"];
                    if (mpAdapterAvailable)
                    {
                        if (MPAdapterUsed)
                        {
                            // On the conflict path the value is reverted first and then a
                            // SettingConflict error is posted. showNotification stays false, so
                            // the generic message is not added on top.
                            _rfOutputPort.Value = _rfOutputPort.PreviousValue;
                            IMessageService svc = InstrumentServiceProvider.GetService<IMessageService>();
                            svc.PostErrorMsg(KeysightSata.SettingConflict,
                                "RF Output cannot be set to RFIO1 or RFIO2 when Multiport Adapter is On");
                        }
                    }
                }
            }
            //new Rf Output settings added.
            if (rfOutput == RfOutputPort.RfioHiPower)
            {
                // The high-power half-duplex port needs both HighPowerRFIOAvailable and
                // RFIOHDAvailable. The && short-circuits, so RFIOHDAvailable is read only when the
                // first flag is true. Failing either flag leads to the notification.
                if (highPowerRFIOAvailable && (bool)platformTableDic["RFIOHDAvailable"])
                {
                    if (platformTableDic.ContainsKey("MPAdapterAvailable"))
                    {
                        Boolean mpAdapterAvailable = (Boolean)platformTableDic["MPAdapterAvailable"];
                        if (mpAdapterAvailable)
                        {
                            if (MPAdapterUsed)
                            {
                                _rfOutputPort.Value = _rfOutputPort.PreviousValue;
                                IMessageService svc = InstrumentServiceProvider.GetService<IMessageService>();
                                svc.PostErrorMsg(KeysightSata.SettingConflict,
                                SystemAppResources.RfOutputHDSettingConflictMulAdapterMsg);
                            }
                        }
                    }
                    // This input-port check follows the adapter check without an else. So when the
                    // adapter is in use and the input is also RFIOHD, Value is reverted twice and
                    // two SettingConflict messages are posted.
                    var rfInPort = (RfInputPort)sysdataSvc["RF Input Port"].Value;
                    if (rfInPort == RfInputPort.RFIOHD)
                    {
                        _rfOutputPort.Value = _rfOutputPort.PreviousValue;
                        IMessageService svc = InstrumentServiceProvider.GetService<IMessageService>();
                        svc.PostErrorMsg(KeysightSata.SettingConflict, SystemAppResources.RfOutputSettingConflictRfInputMsg);
                    }
                }
                else
                    showNotification = true;
            }
            // The full-duplex variant uses the same gating with RFIOFDAvailable and has the same
            // adapter conflict, but no input-port check follows it.
            if (rfOutput == RfOutputPort.RfioFullPower)
            {
                if (highPowerRFIOAvailable && (bool)platformTableDic["RFIOFDAvailable"])
                {
                    if (platformTableDic.ContainsKey("MPAdapterAvailable"))
                    {
                        Boolean mpAdapterAvailable = (Boolean)platformTableDic["MPAdapterAvailable"];
                        if (mpAdapterAvailable)
                        {
                            if (MPAdapterUsed)
                            {
                                _rfOutputPort.Value = _rfOutputPort.PreviousValue;
                                IMessageService svc = InstrumentServiceProvider.GetService<IMessageService>();
                                svc.PostErrorMsg(KeysightSata.SettingConflict,
                                SystemAppResources.RfOutputFDSettingConflictMulAdapterMsg);
                            }
                        }
                    }
                }
                else
                    showNotification = true;
            }
            // Port 0 is rejected only when the platform reports four full-duplex RFIO ports, and
            // ports 4 and 5 below are rejected only when it does not. Depending on that one flag,
            // either port 0 or ports 4 and 5 are usable.
            if (rfOutput == RfOutputPort.OnePort0)
            {
                if (fullRFIOAvailable)
                    showNotification = true;
            }
            if (rfOutput == RfOutputPort.TwoPort4 || rfOutput == RfOutputPort.TwoPort5)
            {
                if (!fullRFIOAvailable)
                    showNotification = true;
            }

            //new RF Output Port Gnss 
            if (platformTableDic.ContainsKey("ExtMpaGpsRfioSwitchAvailable"))
                hasExtGpsSwitch = (bool)platformTableDic["ExtMpaGpsRfioSwitchAvailable"];

            // hasExtGpsSwitch stays false when ExtMpaGpsRfioSwitchAvailable is absent. For GNSS,
            // having neither an embedded multiport adapter nor an external switch gives the
            // notification. An external switch with the adapter not in use is a conflict. An
            // embedded adapter without a switch, or a switch with the adapter in use, is accepted.
            if (rfOutput == RfOutputPort.GNSS)
            {
                if(!IoUtils.IsEmbeddedMpa && !hasExtGpsSwitch)
                {
                    showNotification = true;
                } else if(hasExtGpsSwitch && !MPAdapterUsed)
                {
                    // Reverting to PreviousValue returns the port to whatever it held before this
                    // change.
                    _rfOutputPort.Value = _rfOutputPort.PreviousValue;
                    IMessageService svc = InstrumentServiceProvider.GetService<IMessageService>();
                    svc.PostErrorMsg(KeysightSata.SettingConflict, "RF Output cannot be set to GNSS when Multiport Adapter is Off");
                }
            }

            // IF I/O ports 8 and 9 each need their own availability flag. They are also refused
            // when the RF input already uses the same port.
            if (rfOutput == RfOutputPort.TwoPort8)
            {
                if (!ifIO1Available)
                    showNotification = true;
                else if (IoUtils.RFInputPortValue == RfInputPort.TwoPort8)
                {
                    _rfOutputPort.Value = _rfOutputPort.PreviousValue;
                    IMessageService svc = InstrumentServiceProvider.GetService<IMessageService>();
                    svc.PostErrorMsg(KeysightSata.SettingConflict,
                        SystemAppResources.RfOutputPortOccupiedByRfInputMsg);
                }
            }
            // Same rule as port 8, using the second IF I/O flag.
            if (rfOutput == RfOutputPort.TwoPort9)
            {
                if (!ifIO2Available)
                    showNotification = true;
                else if (IoUtils.RFInputPortValue == RfInputPort.TwoPort9)
                {
                    _rfOutputPort.Value = _rfOutputPort.PreviousValue;
                    IMessageService svc = InstrumentServiceProvider.GetService<IMessageService>();
                    svc.PostErrorMsg(KeysightSata.SettingConflict,
                        SystemAppResources.RfOutputPortOccupiedByRfInputMsg);
                }
            }

            // Bank A heads (ports 10 to 12) are checked in this order: the head exists, the port
            // is not already the RF input, and bank A is not holding the input. Only without the
            // RF4 license is there a final frequency match against an input on bank B.
            if (rfOutput == RfOutputPort.OnePort10)
            {
                if (!bankOneA1Available)
                    showNotification = true;
                else if (IoUtils.RFInputPortValue == RfInputPort.OnePort10)
                {
                    // Output on the very port the input occupies is refused before any bank check
                    // runs.
                    _rfOutputPort.Value = _rfOutputPort.PreviousValue;
                    IMessageService svc = InstrumentServiceProvider.GetService<IMessageService>();
                    svc.PostErrorMsg(KeysightSata.SettingConflict,
                        SystemAppResources.RfOutputPortOccupiedByRfInputMsg);
                }
                else if (IoUtils.RFHalfDuplexBankAOccupiedByInput)
                {
                    // An input anywhere on bank A blocks bank A outputs, using the bank-wide
                    // IoUtils flag.
                    _rfOutputPort.Value = _rfOutputPort.PreviousValue;
                    IMessageService svc = InstrumentServiceProvider.GetService<IMessageService>();
                    svc.PostErrorMsg(KeysightSata.SettingConflict,
                        SystemAppResources.RfOutputSettingConflictRfInputBankMsg);
                }
                else if (!hasNewRFIOLicenese)
                {
                    double head1MaxFreq = Agilent.SA.Types.ExtensionMethods.SafeGet<double>(platformTableDic, "RFOutputHeadA1MaxFreq");
                    double head1MinFreq = Agilent.SA.Types.ExtensionMethods.SafeGet<double>(platformTableDic, "RFOutputHeadA1MinFreq");
                    // Without RF4, output on bank A alongside an input on bank B needs the head's
                    // limits to equal the input port's limits exactly. For example, head limits of
                    // 1e7 to 6e9 against an input port reporting 1e7 to 8e9 fail the max test, and
                    // the change reverts. When bank B holds no input, no limits are compared.
                    if (IoUtils.RFHalfDuplexBankBOccupiedByInput)
                    {
                        if (head1MaxFreq != IoUtils.GetMaxFreq4RFInputPort(IoUtils.RFInputPortValue) || head1MinFreq != IoUtils.GetMinFreq4RFInputPort(IoUtils.RFInputPortValue))
                        {
                            _rfOutputPort.Value = _rfOutputPort.PreviousValue;
                            IMessageService svc = InstrumentServiceProvider.GetService<IMessageService>();
                            svc.PostErrorMsg(KeysightSata.SettingConflict,
                                SystemAppResources.RfOutputSettingConflictIncompatibleRfInputFrequencyMsg);
                        }
                    }
                }
            }
            // Same sequence as port 10, using head A2's flag and frequency keys.
            if (rfOutput == RfOutputPort.OnePort11)
            {
                if (!bankOneA2Available)
                    showNotification = true;
                else if (IoUtils.RFInputPortValue == RfInputPort.OnePort11)
                {
                    _rfOutputPort.Value = _rfOutputPort.PreviousValue;
                    IMessageService svc = InstrumentServiceProvider.GetService<IMessageService>();
                    svc.PostErrorMsg(KeysightSata.SettingConflict,
                        SystemAppResources.RfOutputPortOccupiedByRfInputMsg);
                }
                else if (IoUtils.RFHalfDuplexBankAOccupiedByInput)
                {
                    _rfOutputPort.Value = _rfOutputPort.PreviousValue;
                    IMessageService svc = InstrumentServiceProvider.GetService<IMessageService>();
                    svc.PostErrorMsg(KeysightSata.SettingConflict,
                        SystemAppResources.RfOutputSettingConflictRfInputBankMsg);
                }
                else if (!hasNewRFIOLicenese)
                {
                    double head2MaxFreq = Agilent.SA.Types.ExtensionMethods.SafeGet<double>(platformTableDic, "RFOutputHeadA2MaxFreq");
                    double head2MinFreq = Agilent.SA.Types.ExtensionMethods.SafeGet<double>(platformTableDic, "RFOutputHeadA2MinFreq");
                    if (IoUtils.RFHalfDuplexBankBOccupiedByInput)
                    {
                        if (head2MaxFreq != IoUtils.GetMaxFreq4RFInputPort(IoUtils.RFInputPortValue) || head2MinFreq != IoUtils.GetMinFreq4RFInputPort(IoUtils.RFInputPortValue))
                        {
                            _rfOutputPort.Value = _rfOutputPort.PreviousValue;
                            IMessageService svc = InstrumentServiceProvider.GetService<IMessageService>();
                            svc.PostErrorMsg(KeysightSata.SettingConflict,
                                SystemAppResources.RfOutputSettingConflictIncompatibleRfInputFrequencyMsg);
                        }
                    }
                }
            }
            // Same sequence as port 10, using head A3's flag and frequency keys.
            if (rfOutput == RfOutputPort.OnePort12)
            {
                if (!bankOneA3Available)
                    showNotification = true;
                else if (IoUtils.RFInputPortValue == RfInputPort.OnePort12)
                {
                    _rfOutputPort.Value = _rfOutputPort.PreviousValue;
                    IMessageService svc = InstrumentServiceProvider.GetService<IMessageService>();
                    svc.PostErrorMsg(KeysightSata.SettingConflict,
                        SystemAppResources.RfOutputPortOccupiedByRfInputMsg);
                }
                else if (IoUtils.RFHalfDuplexBankAOccupiedByInput)
                {
                    _rfOutputPort.Value = _rfOutputPort.PreviousValue;
                    IMessageService svc = InstrumentServiceProvider.GetService<IMessageService>();
                    svc.PostErrorMsg(KeysightSata.SettingConflict,
                        SystemAppResources.RfOutputSettingConflictRfInputBankMsg);
                }
                else if (!hasNewRFIOLicenese)
                {
                    double head3MaxFreq = Agilent.SA.Types.ExtensionMethods.SafeGet<double>(platformTableDic, "RFOutputHeadA3MaxFreq");
                    double head3MinFreq = Agilent.SA.Types.ExtensionMethods.SafeGet<double>(platformTableDic, "RFOutputHeadA3MinFreq");
                    if (IoUtils.RFHalfDuplexBankBOccupiedByInput)
                    {
                        if (head3MaxFreq != IoUtils.GetMaxFreq4RFInputPort(IoUtils.RFInputPortValue) || head3MinFreq != IoUtils.GetMinFreq4RFInputPort(IoUtils.RFInputPortValue))
                        {
                            _rfOutputPort.Value = _rfOutputPort.PreviousValue;
                            IMessageService svc = InstrumentServiceProvider.GetService<IMessageService>();
                            svc.PostErrorMsg(KeysightSata.SettingConflict,
                                SystemAppResources.RfOutputSettingConflictIncompatibleRfInputFrequencyMsg);
                        }
                    }
                }
            }
            // Bank B head B1 mirrors the bank A branches with the banks swapped. An input on bank
            // B blocks the port, and the frequency rule applies when the input sits on bank A.
            if (rfOutput == RfOutputPort.TwoPort13)
            {
                if (!bankTwoB1Available)
                    showNotification = true;
                else if (IoUtils.RFInputPortValue == RfInputPort.TwoPort13)
                {
                    _rfOutputPort.Value = _rfOutputPort.PreviousValue;
                    IMessageService svc = InstrumentServiceProvider.GetService<IMessageService>();
                    svc.PostErrorMsg(KeysightSata.SettingConflict,
                        SystemAppResources.RfOutputPortOccupiedByRfInputMsg);
                }
                else if (IoUtils.RFHalfDuplexBankBOccupiedByInput)
                {
                    _rfOutputPort.Value = _rfOutputPort.PreviousValue;
                    IMessageService svc = InstrumentServiceProvider.GetService<IMessageService>();
                    svc.PostErrorMsg(KeysightSata.SettingConflict,
                        SystemAppResources.RfOutputSettingConflictRfInputBankMsg);
                }
                else if (!hasNewRFIOLicenese)
                {
                    // The head1 names are reused here, but these values are head B1's limits.
                    double head1MaxFreq = Agilent.SA.Types.ExtensionMethods.SafeGet<double>(platformTableDic, "RFOutputHeadB1MaxFreq");
                    double head1MinFreq = Agilent.SA.Types.ExtensionMethods.SafeGet<double>(platformTableDic, "RFOutputHeadB1MinFreq");
                    if (IoUtils.RFHalfDuplexBankAOccupiedByInput)
                    {
                        if (head1MaxFreq != IoUtils.GetMaxFreq4RFInputPort(IoUtils.RFInputPortValue) || head1MinFreq != IoUtils.GetMinFreq4RFInputPort(IoUtils.RFInputPortValue))
                        {
                            _rfOutputPort.Value = _rfOutputPort.PreviousValue;
                            IMessageService svc = InstrumentServiceProvider.GetService<IMessageService>();
                            svc.PostErrorMsg(KeysightSata.SettingConflict,
                                SystemAppResources.RfOutputSettingConflictIncompatibleRfInputFrequencyMsg);
                        }
                    }
                }
            }
            // Same sequence as port 13, using head B2's flag and frequency keys.
            if (rfOutput == RfOutputPort.TwoPort14)
            {
                if (!bankTwoB2Available)
                    showNotification = true;
                else if (IoUtils.RFInputPortValue == RfInputPort.TwoPort14)
                {
                    _rfOutputPort.Value = _rfOutputPort.PreviousValue;
                    IMessageService svc = InstrumentServiceProvider.GetService<IMessageService>();
                    svc.PostErrorMsg(KeysightSata.SettingConflict,
                        SystemAppResources.RfOutputPortOccupiedByRfInputMsg);
                }
                else if (IoUtils.RFHalfDuplexBankBOccupiedByInput)
                {
                    _rfOutputPort.Value = _rfOutputPort.PreviousValue;
                    IMessageService svc = InstrumentServiceProvider.GetService<IMessageService>();
                    svc.PostErrorMsg(KeysightSata.SettingConflict,
                        SystemAppResources.RfOutputSettingConflictRfInputBankMsg);
                }
                else if (!hasNewRFIOLicenese)
                {
                    double head2MaxFreq = Agilent.SA.Types.ExtensionMethods.SafeGet<double>(platformTableDic, "RFOutputHeadB2MaxFreq");
                    double head2MinFreq = Agilent.SA.Types.ExtensionMethods.SafeGet<double>(platformTableDic, "RFOutputHeadB2MinFreq");
                    if (IoUtils.RFHalfDuplexBankAOccupiedByInput)
                    {
                        if (head2MaxFreq != IoUtils.GetMaxFreq4RFInputPort(IoUtils.RFInputPortValue) || head2MinFreq != IoUtils.GetMinFreq4RFInputPort(IoUtils.RFInputPortValue))
                        {
                            _rfOutputPort.Value = _rfOutputPort.PreviousValue;
                            IMessageService svc = InstrumentServiceProvider.GetService<IMessageService>();
                            svc.PostErrorMsg(KeysightSata.SettingConflict,
                                SystemAppResources.RfOutputSettingConflictIncompatibleRfInputFrequencyMsg);
                        }
                    }
                }
            }
            // Same sequence as port 13, using head B3's flag and frequency keys.
            if (rfOutput == RfOutputPort.TwoPort15)
            {
                if (!bankTwoB3Available)
                    showNotification = true;
                else if (IoUtils.RFInputPortValue == RfInputPort.TwoPort15)
                {
                    _rfOutputPort.Value = _rfOutputPort.PreviousValue;
                    IMessageService svc = InstrumentServiceProvider.GetService<IMessageService>();
                    svc.PostErrorMsg(KeysightSata.SettingConflict,
                        SystemAppResources.RfOutputPortOccupiedByRfInputMsg);
                }
                else if (IoUtils.RFHalfDuplexBankBOccupiedByInput)
                {
                    _rfOutputPort.Value = _rfOutputPort.PreviousValue;
                    IMessageService svc = InstrumentServiceProvider.GetService<IMessageService>();
                    svc.PostErrorMsg(KeysightSata.SettingConflict,
                        SystemAppResources.RfOutputSettingConflictRfInputBankMsg);
                }
                else if (!hasNewRFIOLicenese)
                {
                    double head3MaxFreq = Agilent.SA.Types.ExtensionMethods.SafeGet<double>(platformTableDic, "RFOutputHeadB3MaxFreq");
                    double head3MinFreq = Agilent.SA.Types.ExtensionMethods.SafeGet<double>(platformTableDic, "RFOutputHeadB3MinFreq");
                    if (IoUtils.RFHalfDuplexBankAOccupiedByInput)
                    {
                        if (head3MaxFreq != IoUtils.GetMaxFreq4RFInputPort(IoUtils.RFInputPortValue) || head3MinFreq != IoUtils.GetMinFreq4RFInputPort(IoUtils.RFInputPortValue))
                        {
                            _rfOutputPort.Value = _rfOutputPort.PreviousValue;
                            IMessageService svc = InstrumentServiceProvider.GetService<IMessageService>();
                            svc.PostErrorMsg(KeysightSata.SettingConflict,
                                SystemAppResources.RfOutputSettingConflictIncompatibleRfInputFrequencyMsg);
                        }
                    }
                }
            }

            // The internal IF I/O port is accepted only when IoUtils reports IF I/O in use as RF
            // I/O. Otherwise it takes the notification path.
            if (rfOutput == RfOutputPort.INTIfIO && !IoUtils.IsIfioAsRfio)
            {
                showNotification = true;
            }

            // Single exit for unlicensed or missing hardware. The FeatureNotLicensed text is
            // posted under the HardwareMissing status, and only afterwards is Value restored, the
            // reverse of the order used in the conflict branches.
            if (showNotification)
            {
                IMessageService svc = InstrumentServiceProvider.GetService<IMessageService>();
                svc.PostErrorMsg(KeysightSata.HardwareMissing, files.Common.CommonResources.FeatureNotLicensed);
                _rfOutputPort.Value = _rfOutputPort.PreviousValue;
            }
        }
    }
}
