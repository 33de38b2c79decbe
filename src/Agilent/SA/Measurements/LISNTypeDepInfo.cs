/*
 * Maps the LISN type, user port line, LISNPEarth setting and high-pass filter mode onto eight
 * boolean parameters named "LISN Data 0" to "LISN Data 7". It also enables or disables the related
 * keys to match the type. On first change and on each licensed adjustment, the instance reads the
 * four current values and passes them to the static SetLISNValue, which looks up the eight flags
 * and writes one fixed pattern per combination. DisableKeys decides which of the port line, earth
 * and filter keys, and which port line members, can be used. The superiors list ties this to the
 * port line, earth and high-pass dep infos, plus any extra types the caller supplies.
 */
using Common.DR;
using Agilent.SA.InstInterfaces;
using Keysight.SA.Data;
using Agilent.SA.Types;
using Agilent.SA.Utils;
using Agilent.SA.Application;

namespace Agilent.SA.Measurements
{
    public class LISNTypeDepInfo : DataObjDepInfo
    {
        private IEnumParameter _lisnType;
        private IEnumParameter _userPortLine;
        private IEnumParameter _lisnPEarth;
        private IBooleanParameter _prescanHighPassFilterMode;

        /// <summary>
        /// The single-argument form passes null extra superiors to the full constructor.
        /// </summary>
        public LISNTypeDepInfo(IDataDictionary data) : this(data, null) { }

        /// <summary>
        /// Read once when the instance is created, so a later license change is not seen by this
        /// instance.
        /// </summary>
        private bool LISNLicense = LicenseUtil.IsFeatureLicensed("LISNLicense");

        /// <summary>
        /// The type's own superiors are merged with the caller's extra types, which are null when
        /// the short constructor is used.
        /// </summary>
        public LISNTypeDepInfo(IDataDictionary data, System.Type[] additionalSuperiors)
            : base(data.SafeGet<IEnumParameter>("LISNType"), data, DependencyInfo.GenerateMergedSuperiors(_sups, additionalSuperiors))
        {
            ConnectDataTouchedEvent();
            _lisnType = data.SafeGet<IEnumParameter>("LISNType");
            _userPortLine = data.SafeGet<IEnumParameter>("UserPortLine");
            _lisnPEarth = data.SafeGet<IEnumParameter>("LISNPEarth");
            _prescanHighPassFilterMode = data.SafeGet<IBooleanParameter>("HighPassFilterMode");
        }

        /// <summary>
        /// Refreshes the keys and the flags without consulting LISNLicense and without calling
        /// base.FirstChange.
        /// </summary>
        public override void FirstChange()
        {
            DisableKeys();
            SetLISNValue(_data, (LISNType)_lisnType.Value, (UserPortLine)_userPortLine.Value, (LISNPEarthNoOFF)_lisnPEarth.Value, _prescanHighPassFilterMode.Value);
        }

        public override void Adjust()
        {
            // Without the license, an adjustment does nothing: keys and flags stay as they are.
            if (LISNLicense)
            {
                // Keys are refreshed only when the resolver reports no instigator; when there is
                // an instigator, only the flags are rewritten.
                if (_dependencyResolver.Instigator == null)
                {
                    DisableKeys();
                }
                SetLISNValue(_data, (LISNType)_lisnType.Value, (UserPortLine)_userPortLine.Value, (LISNPEarthNoOFF)_lisnPEarth.Value, _prescanHighPassFilterMode.Value);
            }
        }

        /// <summary>
        /// AUX or ON enables the port line with all four members and the earth key, but disables
        /// the filter key. CISPR16P1 enables the port line with only P1 and P2, enables the filter
        /// and disables earth. Any other type disables all three keys.
        /// </summary>
        private void DisableKeys()
        {
            if ((LISNType)_lisnType.Value == LISNType.AUX || (LISNType)_lisnType.Value == LISNType.ON)
            {
                _prescanHighPassFilterMode.Enabled = false;
                _lisnPEarth.Enabled = true;
                _userPortLine.Enabled = true;
                // P3 and P4 must be re-enabled here because the CISPR16P1 branch switches them off
                // and no other branch turns them back on.
                _userPortLine.GetEnumMemberInfo(UserPortLine.P1).Enabled = true;
                _userPortLine.GetEnumMemberInfo(UserPortLine.P2).Enabled = true;
                _userPortLine.GetEnumMemberInfo(UserPortLine.P3).Enabled = true;
                _userPortLine.GetEnumMemberInfo(UserPortLine.P4).Enabled = true;
            }
            else if ((LISNType)_lisnType.Value == LISNType.CISPR16P1)
            {
                _userPortLine.Enabled = true;
                _userPortLine.GetEnumMemberInfo(UserPortLine.P1).Enabled = true;
                _userPortLine.GetEnumMemberInfo(UserPortLine.P2).Enabled = true;
                _userPortLine.GetEnumMemberInfo(UserPortLine.P3).Enabled = false;
                _userPortLine.GetEnumMemberInfo(UserPortLine.P4).Enabled = false;
                _prescanHighPassFilterMode.Enabled = true;

                _lisnPEarth.Enabled = false;

            }
            else
            {
                // Member-level flags are left untouched here, so they keep whatever the last AUX,
                // ON or CISPR16P1 pass set.
                _userPortLine.Enabled = false;
                _lisnPEarth.Enabled = false;
                _prescanHighPassFilterMode.Enabled = false;
            }

        }

        /// <summary>
        /// Static and driven only by its arguments, so it can be called without an instance; the
        /// eight flags are looked up by key on every call. Any type other than AUX, ON or CISPR16P1
        /// gets flags 0 to 4 true and flags 5 to 7 false.
        /// </summary>
        public static void SetLISNValue(IDataDictionary data, LISNType lisnType, UserPortLine userPortLine, LISNPEarthNoOFF lisnPEarth, bool highPassFilterMode)
        {
            IBooleanParameter LisnData0 = data.SafeGet<IBooleanParameter>("LISN Data 0");
            IBooleanParameter LisnData1 = data.SafeGet<IBooleanParameter>("LISN Data 1");
            IBooleanParameter LisnData2 = data.SafeGet<IBooleanParameter>("LISN Data 2");
            IBooleanParameter LisnData3 = data.SafeGet<IBooleanParameter>("LISN Data 3");
            IBooleanParameter LisnData4 = data.SafeGet<IBooleanParameter>("LISN Data 4");
            IBooleanParameter LisnData5 = data.SafeGet<IBooleanParameter>("LISN Data 5");
            IBooleanParameter LisnData6 = data.SafeGet<IBooleanParameter>("LISN Data 6");
            IBooleanParameter LisnData7 = data.SafeGet<IBooleanParameter>("LISN Data 7");
            // Every flag is enabled before any write, including the cases below that write no
            // value.
            LisnData0.Enabled = true;
            LisnData1.Enabled = true;
            LisnData2.Enabled = true;
            LisnData3.Enabled = true;
            LisnData4.Enabled = true;
            LisnData5.Enabled = true;
            LisnData6.Enabled = true;
            LisnData7.Enabled = true;

            // AUX and ON share one table. In it, port line Pn clears flag n-1 and sets the other
            // three of flags 0 to 3; flag 4 is true when the earth setting is OFF and false when
            // it is ON; flags 5 to 7 are false in every case.
            if (lisnType == LISNType.AUX || lisnType == LISNType.ON)
            {
                // Example: P1 with earth OFF gives flags 0 to 7 as false, true, true, true, true,
                // false, false, false.
                if (userPortLine == UserPortLine.P1 && lisnPEarth == LISNPEarthNoOFF.OFF)
                {
                    LisnData0.Value = false;
                    LisnData1.Value = true;
                    LisnData2.Value = true;
                    LisnData3.Value = true;
                    LisnData4.Value = true;
                    LisnData5.Value = false;
                    LisnData6.Value = false;
                    LisnData7.Value = false;
                }
                else if (userPortLine == UserPortLine.P2 && lisnPEarth == LISNPEarthNoOFF.OFF)
                {
                    LisnData0.Value = true;
                    LisnData1.Value = false;
                    LisnData2.Value = true;
                    LisnData3.Value = true;
                    LisnData4.Value = true;
                    LisnData5.Value = false;
                    LisnData6.Value = false;
                    LisnData7.Value = false;
                }
                else if (userPortLine == UserPortLine.P3 && lisnPEarth == LISNPEarthNoOFF.OFF)
                {
                    LisnData0.Value = true;
                    LisnData1.Value = true;
                    LisnData2.Value = false;
                    LisnData3.Value = true;
                    LisnData4.Value = true;
                    LisnData5.Value = false;
                    LisnData6.Value = false;
                    LisnData7.Value = false;
                }
                else if (userPortLine == UserPortLine.P4 && lisnPEarth == LISNPEarthNoOFF.OFF)
                {
                    LisnData0.Value = true;
                    LisnData1.Value = true;
                    LisnData2.Value = true;
                    LisnData3.Value = false;
                    LisnData4.Value = true;
                    LisnData5.Value = false;
                    LisnData6.Value = false;
                    LisnData7.Value = false;
                }
                else if (userPortLine == UserPortLine.P1 && lisnPEarth == LISNPEarthNoOFF.ON)
                {
                    LisnData0.Value = false;
                    LisnData1.Value = true;
                    LisnData2.Value = true;
                    LisnData3.Value = true;
                    LisnData4.Value = false;
                    LisnData5.Value = false;
                    LisnData6.Value = false;
                    LisnData7.Value = false;
                }
                else if (userPortLine == UserPortLine.P2 && lisnPEarth == LISNPEarthNoOFF.ON)
                {
                    LisnData0.Value = true;
                    LisnData1.Value = false;
                    LisnData2.Value = true;
                    LisnData3.Value = true;
                    LisnData4.Value = false;
                    LisnData5.Value = false;
                    LisnData6.Value = false;
                    LisnData7.Value = false;
                }
                else if (userPortLine == UserPortLine.P3 && lisnPEarth == LISNPEarthNoOFF.ON)
                {
                    LisnData0.Value = true;
                    LisnData1.Value = true;
                    LisnData2.Value = false;
                    LisnData3.Value = true;
                    LisnData4.Value = false;
                    LisnData5.Value = false;
                    LisnData6.Value = false;
                    LisnData7.Value = false;
                }
                else if (userPortLine == UserPortLine.P4 && lisnPEarth == LISNPEarthNoOFF.ON)
                {
                    LisnData0.Value = true;
                    LisnData1.Value = true;
                    LisnData2.Value = true;
                    LisnData3.Value = false;
                    LisnData4.Value = false;
                    LisnData5.Value = false;
                    LisnData6.Value = false;
                    LisnData7.Value = false;
                }
            }
            else if (lisnType == LISNType.CISPR16P1)
            {
                //HPF case
                if ((userPortLine == UserPortLine.P1) && highPassFilterMode)
                {
                    LisnData0.Value = false;
                    LisnData1.Value = true;
                    LisnData2.Value = true;
                    LisnData3.Value = true;
                    LisnData4.Value = false;
                    LisnData5.Value = false;
                    LisnData6.Value = false;
                    LisnData7.Value = false;
                }
                else if ((userPortLine == UserPortLine.P2) && highPassFilterMode)
                {
                    LisnData0.Value = true;
                    LisnData1.Value = false;
                    LisnData2.Value = true;
                    LisnData3.Value = true;
                    LisnData4.Value = false;
                    LisnData5.Value = false;
                    LisnData6.Value = false;
                    LisnData7.Value = false;
                }
                //Without HPF
                else if (userPortLine == UserPortLine.P1 && !highPassFilterMode)
                {
                    LisnData0.Value = false;
                    LisnData1.Value = true;
                    LisnData2.Value = true;
                    LisnData3.Value = true;
                    LisnData4.Value = true;
                    LisnData5.Value = false;
                    LisnData6.Value = false;
                    LisnData7.Value = false;
                }
                else if (userPortLine == UserPortLine.P2 && !highPassFilterMode)
                {
                    LisnData0.Value = true;
                    LisnData1.Value = false;
                    LisnData2.Value = true;
                    LisnData3.Value = true;
                    LisnData4.Value = true;
                    LisnData5.Value = false;
                    LisnData6.Value = false;
                    LisnData7.Value = false;
                }
            }
            else
            {
                // Default
                LisnData0.Value = true;
                LisnData1.Value = true;
                LisnData2.Value = true;
                LisnData3.Value = true;
                LisnData4.Value = true;
                LisnData5.Value = false;
                LisnData6.Value = false;
                LisnData7.Value = false;

            }
        }

        /// <summary>
        /// Superior types are the user port line, LISNPEarth and high-pass dep infos; the field is
        /// static, so it is set before the constructor hands it to the base.
        /// </summary>
        private static System.Type[] _sups = new System.Type[]
    {
            typeof(LISNUserPortLineDepInfo), 
            typeof(LISNPEDepInfo),
            typeof(LISNHighPassDepInfo)
    };
    }
}
