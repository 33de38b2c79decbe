/*
 * Keeps an output-port word and eight on/off switches, RFIO0 to RFIO7, consistent in both
 * directions. The word's node lists the eight switches as superiors and rebuilds bits 0 to 7 from
 * them, setting bit k when switch RFIOk is ON and leaving higher bits as they were. Each switch
 * node lists the word as its superior and sets its own switch from its own bit. A preamp node with
 * no superiors and no Adjust override is also declared here.
 */
using Common.DR;
using Agilent.SA.Utils;
using Keysight.SA.Data;
using Agilent.SA.Types;
using Agilent.SA.InstInterfaces;


namespace Agilent.SA.Measurements
{
    /// <summary>
    /// Builds the port word from the eight switches; switch RFIOk owns the mask 1 shifted left by
    /// k, so 0x01 for RFIO0 up to 0x80 for RFIO7.
    /// </summary>
    public class MPAdapterOutputPortDepInfo : DataObjDepInfo
    {
        
        /// <summary>
        /// The same eight keys that the constructor reads. Their order does not affect the computed
        /// word, because each switch owns a separate bit.
        /// </summary>
        private static string[] _superiors = new string[]
            {"Multiport Adapter Output Port RFIO0",
             "Multiport Adapter Output Port RFIO1",
             "Multiport Adapter Output Port RFIO2",
             "Multiport Adapter Output Port RFIO3",
             "Multiport Adapter Output Port RFIO4",
             "Multiport Adapter Output Port RFIO5",
             "Multiport Adapter Output Port RFIO6",
             "Multiport Adapter Output Port RFIO7"};
        
        private IIntParameter _MPAdapterOutputPort;
        private IEnumParameter _MPAdapterOutputRFIO0;
        private IEnumParameter _MPAdapterOutputRFIO1;
        private IEnumParameter _MPAdapterOutputRFIO2;
        private IEnumParameter _MPAdapterOutputRFIO3;
        private IEnumParameter _MPAdapterOutputRFIO4;
        private IEnumParameter _MPAdapterOutputRFIO5;
        private IEnumParameter _MPAdapterOutputRFIO6;
        private IEnumParameter _MPAdapterOutputRFIO7;

        /// <summary>
        /// The port word is both this node's target and its name. That same string appears as the
        /// superior in every RFIO node below.
        /// </summary>
        public MPAdapterOutputPortDepInfo(IDataDictionary dict) :
            base(dict.SafeGet<IIntParameter>("Multiport Adapter Output Port"), dict, _superiors, "Multiport Adapter Output Port")
        {

            _MPAdapterOutputPort = _externalObj as IIntParameter;


            _MPAdapterOutputRFIO0 = dict.SafeGet<IEnumParameter>("Multiport Adapter Output Port RFIO0");
            _MPAdapterOutputRFIO1 = dict.SafeGet<IEnumParameter>("Multiport Adapter Output Port RFIO1");
            _MPAdapterOutputRFIO2 = dict.SafeGet<IEnumParameter>("Multiport Adapter Output Port RFIO2");
            _MPAdapterOutputRFIO3 = dict.SafeGet<IEnumParameter>("Multiport Adapter Output Port RFIO3");
            _MPAdapterOutputRFIO4 = dict.SafeGet<IEnumParameter>("Multiport Adapter Output Port RFIO4");
            _MPAdapterOutputRFIO5 = dict.SafeGet<IEnumParameter>("Multiport Adapter Output Port RFIO5");
            _MPAdapterOutputRFIO6 = dict.SafeGet<IEnumParameter>("Multiport Adapter Output Port RFIO6");
            _MPAdapterOutputRFIO7 = dict.SafeGet<IEnumParameter>("Multiport Adapter Output Port RFIO7");
        }

        public override void Adjust()
        {
            base.Adjust();

            // Starting from the current word rather than zero keeps any bits above 7 untouched.
            // Example: word 0x1F2 with only RFIO0 and RFIO3 ON gives 0x100 | 0x01 | 0x08 = 0x109.
            int curValue = _MPAdapterOutputPort.Value;

            // The enum value is cast to OnOffValue; any value other than ON clears the bit.
            if ((OnOffValue)_MPAdapterOutputRFIO0.Value == OnOffValue.ON)
            {
                curValue = curValue | 0x01;
            }
            else
            {
                curValue = curValue & ~0x01;
            }

            if ((OnOffValue)_MPAdapterOutputRFIO1.Value == OnOffValue.ON)
            {
                curValue = curValue | 0x02;
            }
            else
            {
                curValue = curValue & ~0x02;
            }

            if ((OnOffValue)_MPAdapterOutputRFIO2.Value == OnOffValue.ON)
            {
                curValue = curValue | 0x04;
            }
            else
            {
                curValue = curValue & ~0x04;
            }

            if ((OnOffValue)_MPAdapterOutputRFIO3.Value == OnOffValue.ON)
            {
                curValue = curValue | 0x08;
            }
            else
            {
                curValue = curValue & ~0x08;
            }

            if ((OnOffValue)_MPAdapterOutputRFIO4.Value == OnOffValue.ON)
            {
                curValue = curValue | 0x10;
            }
            else
            {
                curValue = curValue & ~0x10;
            }

            if ((OnOffValue)_MPAdapterOutputRFIO5.Value == OnOffValue.ON)
            {
                curValue = curValue | 0x20;
            }
            else
            {
                curValue = curValue & ~0x20;
            }

            if ((OnOffValue)_MPAdapterOutputRFIO6.Value == OnOffValue.ON)
            {
                curValue = curValue | 0x40;
            }
            else
            {
                curValue = curValue & ~0x40;
            }

            if ((OnOffValue)_MPAdapterOutputRFIO7.Value == OnOffValue.ON)
            {
                curValue = curValue | 0x80;
            }
            else
            {
                curValue = curValue & ~0x80;
            }
            // A single write after all eight bits are settled. The RFIO nodes then read this word
            // back bit by bit, so each switch gets back the state it contributed.
            _MPAdapterOutputPort.Value = curValue;
        }
    }

    /// <summary>
    /// Registers the preamp boolean as a node with an empty superior list and no Adjust override,
    /// so only the base behavior applies to it.
    /// </summary>
    public class MPAdapterPreampDepInfo : DataObjDepInfo
    {
        private static string[] _superiors = new string[]
           { };

        public MPAdapterPreampDepInfo(IDataDictionary dict) :
            base(dict.SafeGet<IBooleanParameter>("Multiport Adapter Preamp"), dict, _superiors, "MPAdapterPreampDepInfo")
        {
        }
    }

    /// <summary>
    /// Mirrors bit 0 of the port word into switch RFIO0. The seven classes below repeat this shape
    /// with masks 0x0002 through 0x0080 for RFIO1 to RFIO7.
    /// </summary>
    public class MPAdapterOutputPortRFIO0DepInfo : DataObjDepInfo
    {
        private static string[] _superiors = new string[]
          {
              "Multiport Adapter Output Port"
          };

        private IIntParameter _MPAdapterOutputPort;
        private IEnumParameter _MPAdapterOutputRFIO0;

        public MPAdapterOutputPortRFIO0DepInfo(IDataDictionary dict) :
            base(dict.SafeGet<IOnOffParameter>("Multiport Adapter Output Port RFIO0"), dict, _superiors, "Multiport Adapter Output Port RFIO0")
        {
            // The target is fetched as an on/off parameter and held in the enum-typed field that
            // Adjust writes.
            _MPAdapterOutputRFIO0 = _externalObj as IOnOffParameter;
            _MPAdapterOutputPort = dict.SafeGet<IIntParameter>("Multiport Adapter Output Port");
        }

        public override void Adjust()
        {
            base.Adjust();

            // Example: word 0x05 has bit 0 set, so RFIO0 becomes ON; word 0x04 has it clear, so
            // RFIO0 becomes OFF.
            if ((_MPAdapterOutputPort.Value & 0x0001) == 0x0001)
            {
                _MPAdapterOutputRFIO0.Value = OnOffValue.ON;
                // The early return leaves the OFF write below for the clear-bit case only.
                return;
            }
            _MPAdapterOutputRFIO0.Value = OnOffValue.OFF;
        }
    }

    /// <summary>
    /// Mirrors bit 1, mask 0x0002, of the port word into RFIO1, with the same superior and
    /// early-return shape as the RFIO0 node.
    /// </summary>
    public class MPAdapterOutputPortRFIO1DepInfo : DataObjDepInfo
    {
        private static string[] _superiors = new string[]
          {
              "Multiport Adapter Output Port"
          };

        private IIntParameter _MPAdapterOutputPort;
        private IEnumParameter _MPAdapterOutputRFIO1;

        public MPAdapterOutputPortRFIO1DepInfo(IDataDictionary dict) :
            base(dict.SafeGet<IOnOffParameter>("Multiport Adapter Output Port RFIO1"), dict, _superiors, "Multiport Adapter Output Port RFIO1")
        {
            _MPAdapterOutputRFIO1 = _externalObj as IOnOffParameter;
            _MPAdapterOutputPort = dict.SafeGet<IIntParameter>("Multiport Adapter Output Port");
        }

        public override void Adjust()
        {
            base.Adjust();

            // Example: word 0x03 sets RFIO1 ON; word 0x01 sets it OFF.
            if ((_MPAdapterOutputPort.Value & 0x0002) == 0x0002)
            {
                _MPAdapterOutputRFIO1.Value = OnOffValue.ON;
                return;
            }
            _MPAdapterOutputRFIO1.Value = OnOffValue.OFF;
        }
    }

    /// <summary>
    /// Mirrors bit 2, mask 0x0004, of the port word into RFIO2.
    /// </summary>
    public class MPAdapterOutputPortRFIO2DepInfo : DataObjDepInfo
    {
        private static string[] _superiors = new string[]
          {
              "Multiport Adapter Output Port"
          };

        private IIntParameter _MPAdapterOutputPort;
        private IEnumParameter _MPAdapterOutputRFIO2;

        public MPAdapterOutputPortRFIO2DepInfo(IDataDictionary dict) :
            base(dict.SafeGet<IOnOffParameter>("Multiport Adapter Output Port RFIO2"), dict, _superiors, "Multiport Adapter Output Port RFIO2")
        {
            _MPAdapterOutputRFIO2 = _externalObj as IOnOffParameter;
            _MPAdapterOutputPort = dict.SafeGet<IIntParameter>("Multiport Adapter Output Port");
        }

        public override void Adjust()
        {
            base.Adjust();

            // Example: word 0x06 gives ON; word 0x0B gives OFF, since 0x0B & 0x04 is 0.
            if ((_MPAdapterOutputPort.Value & 0x0004) == 0x0004)
            {
                _MPAdapterOutputRFIO2.Value = OnOffValue.ON;
                return;
            }
            _MPAdapterOutputRFIO2.Value = OnOffValue.OFF;
        }
    }

    /// <summary>
    /// Mirrors bit 3, mask 0x0008, of the port word into RFIO3.
    /// </summary>
    public class MPAdapterOutputPortRFIO3DepInfo : DataObjDepInfo
    {
        private static string[] _superiors = new string[]
          {
              "Multiport Adapter Output Port"
          };

        private IIntParameter _MPAdapterOutputPort;
        private IEnumParameter _MPAdapterOutputRFIO3;

        public MPAdapterOutputPortRFIO3DepInfo(IDataDictionary dict) :
            base(dict.SafeGet<IOnOffParameter>("Multiport Adapter Output Port RFIO3"), dict, _superiors, "Multiport Adapter Output Port RFIO3")
        {
            _MPAdapterOutputRFIO3 = _externalObj as IOnOffParameter;
            _MPAdapterOutputPort = dict.SafeGet<IIntParameter>("Multiport Adapter Output Port");
        }

        public override void Adjust()
        {
            base.Adjust();

            // Example: word 0x08 gives ON; word 0x07 gives OFF.
            if ((_MPAdapterOutputPort.Value & 0x0008) == 0x0008)
            {
                _MPAdapterOutputRFIO3.Value = OnOffValue.ON;
                return;
            }
            _MPAdapterOutputRFIO3.Value = OnOffValue.OFF;
        }
    }

    /// <summary>
    /// Mirrors bit 4, mask 0x0010, of the port word into RFIO4.
    /// </summary>
    public class MPAdapterOutputPortRFIO4DepInfo : DataObjDepInfo
    {
        private static string[] _superiors = new string[]
          {
              "Multiport Adapter Output Port"
          };

        private IIntParameter _MPAdapterOutputPort;
        private IEnumParameter _MPAdapterOutputRFIO4;

        public MPAdapterOutputPortRFIO4DepInfo(IDataDictionary dict) :
            base(dict.SafeGet<IOnOffParameter>("Multiport Adapter Output Port RFIO4"), dict, _superiors, "Multiport Adapter Output Port RFIO4")
        {
            _MPAdapterOutputRFIO4 = _externalObj as IOnOffParameter;
            _MPAdapterOutputPort = dict.SafeGet<IIntParameter>("Multiport Adapter Output Port");
        }

        public override void Adjust()
        {
            base.Adjust();

            // Example: the word 0x109 from the word node's example has bit 4 clear, so RFIO4
            // becomes OFF.
            if ((_MPAdapterOutputPort.Value & 0x0010) == 0x0010)
            {
                _MPAdapterOutputRFIO4.Value = OnOffValue.ON;
                return;
            }
            _MPAdapterOutputRFIO4.Value = OnOffValue.OFF;
        }
    }

    /// <summary>
    /// Mirrors bit 5, mask 0x0020, of the port word into RFIO5.
    /// </summary>
    public class MPAdapterOutputPortRFIO5DepInfo : DataObjDepInfo
    {
        private static string[] _superiors = new string[]
          {
              "Multiport Adapter Output Port"
          };

        private IIntParameter _MPAdapterOutputPort;
        private IEnumParameter _MPAdapterOutputRFIO5;

        public MPAdapterOutputPortRFIO5DepInfo(IDataDictionary dict) :
            base(dict.SafeGet<IOnOffParameter>("Multiport Adapter Output Port RFIO5"), dict, _superiors, "Multiport Adapter Output Port RFIO5")
        {
            _MPAdapterOutputRFIO5 = _externalObj as IOnOffParameter;
            _MPAdapterOutputPort = dict.SafeGet<IIntParameter>("Multiport Adapter Output Port");
        }

        public override void Adjust()
        {
            base.Adjust();

            // Bits above 7 do not matter here: word 0x120 gives ON through its 0x20 bit.
            if ((_MPAdapterOutputPort.Value & 0x0020) == 0x0020)
            {
                _MPAdapterOutputRFIO5.Value = OnOffValue.ON;
                return;
            }
            _MPAdapterOutputRFIO5.Value = OnOffValue.OFF;
        }
    }

    /// <summary>
    /// Mirrors bit 6, mask 0x0040, of the port word into RFIO6.
    /// </summary>
    public class MPAdapterOutputPortRFIO6DepInfo : DataObjDepInfo
    {
        private static string[] _superiors = new string[]
          {
              "Multiport Adapter Output Port"
          };

        private IIntParameter _MPAdapterOutputPort;
        private IEnumParameter _MPAdapterOutputRFIO6;

        public MPAdapterOutputPortRFIO6DepInfo(IDataDictionary dict) :
            base(dict.SafeGet<IOnOffParameter>("Multiport Adapter Output Port RFIO6"), dict, _superiors, "Multiport Adapter Output Port RFIO6")
        {
            _MPAdapterOutputRFIO6 = _externalObj as IOnOffParameter;
            _MPAdapterOutputPort = dict.SafeGet<IIntParameter>("Multiport Adapter Output Port");
        }

        public override void Adjust()
        {
            base.Adjust();

            // Example: word 0xC0 has both bit 6 and bit 7 set, so this node and the RFIO7 node
            // both set their switches ON.
            if ((_MPAdapterOutputPort.Value & 0x0040) == 0x0040)
            {
                _MPAdapterOutputRFIO6.Value = OnOffValue.ON;
                return;
            }
            _MPAdapterOutputRFIO6.Value = OnOffValue.OFF;
        }
    }

    /// <summary>
    /// Mirrors bit 7, mask 0x0080, the highest bit the word node writes, into RFIO7.
    /// </summary>
    public class MPAdapterOutputPortRFIO7DepInfo : DataObjDepInfo
    {
        private static string[] _superiors = new string[]
          {
              "Multiport Adapter Output Port"
          };

        private IIntParameter _MPAdapterOutputPort;
        private IEnumParameter _MPAdapterOutputRFIO7;

        public MPAdapterOutputPortRFIO7DepInfo(IDataDictionary dict) :
            base(dict.SafeGet<IOnOffParameter>("Multiport Adapter Output Port RFIO7"), dict, _superiors, "Multiport Adapter Output Port RFIO7")
        {
            _MPAdapterOutputRFIO7 = _externalObj as IOnOffParameter;
            _MPAdapterOutputPort = dict.SafeGet<IIntParameter>("Multiport Adapter Output Port");
        }

        public override void Adjust()
        {
            base.Adjust();

            // Example: word 0x80 gives ON; word 0x7F, with only the lower seven bits set, gives
            // OFF.
            if ((_MPAdapterOutputPort.Value & 0x0080) == 0x0080)
            {
                _MPAdapterOutputRFIO7.Value = OnOffValue.ON;
                return;
            }
            _MPAdapterOutputRFIO7.Value = OnOffValue.OFF;
        }
    }
}
