/*
 * Builds data-model objects directly, without the program, and checks how they behave. The tests
 * cover the order of events on each set, clipping by limits, how defaults interact with limits,
 * parsing enums by member number, copying arrays, and how save/recall and preset flags choose
 * parameters. They also cover reparenting after Clear and what remains when a state factory is
 * removed.
 */
using System.Collections;
using Agilent.SA.Application;
using Agilent.SA.Serialize;
using Keysight.SA.AppCommon;
using Keysight.SA.Data;
using Xunit;

namespace Xsa.Tests
{
    public class DataModelTests
    {
        [Fact]
        public void ChangeEventsFollowRealChangesAndTouchesFollowEverySet()
        {
            IntParameter p = new IntParameter { DefaultValue = 3 };
            string events = "";
            p.ValueChanged += (s, e) => events += "V";
            p.AfterValueChanged += (s, e) => events += "A";
            p.DataTouched += (s, e) => events += "T";

            // Setting 3, which equals the default, fires only DataTouched ("T"). Setting 5 fires
            // ValueChanged, AfterValueChanged and then DataTouched, so the log reads "TVAT" and
            // PreviousValue keeps 3.
            p.Value = 3;
            p.Value = 5;

            Assert.Equal("TVAT", events);
            Assert.Equal(3, ((IParameter)p).PreviousValue);
        }

        [Fact]
        public void LimitsClipTheValueAndMayNotCross()
        {
            FrequencyParameter f = new FrequencyParameter { Value = 5e9 };

            // Lowering MaxValue clips 5e9 down to 3e9. The value -1 is then kept, because MinValue
            // stays negative infinity until it is set. Raising MinValue to 1e6 clips -1 up to 1e6,
            // and a MaxValue of 1, below that minimum, throws.
            f.MaxValue = 3e9;
            f.Value = -1;

            Assert.Equal(double.NegativeInfinity, f.MinValue);
            f.MinValue = 1e6;
            Assert.Equal(1e6, f.Value);
            Assert.Throws<System.ArgumentOutOfRangeException>(() => f.MaxValue = 1);
        }

        [Fact]
        public void LimitsSetBeforeTheDefaultLeaveTheValueToTheDefault()
        {
            FrequencyParameter f = new FrequencyParameter();
            int touches = 0;
            f.DataTouched += (s, e) => touches++;

            // Because no value was ever set, the limits do not touch the parameter, and the
            // default of 1e9 then becomes the value with no DataTouched event.
            f.MinValue = 1e6;
            f.MaxValue = 3e9;
            f.DefaultValue = 1e9;

            Assert.Equal(1e9, f.Value);
            Assert.Equal(0, touches);
        }

        [Fact]
        public void EnumParseTakesAMemberNumber()
        {
            OnOffParameter p = new OnOffParameter();

            // "1" is read as a member number, which gives ON.
            p.Parse("1");

            Assert.Equal(OnOffValue.ON, p.Value);
        }

        [Fact]
        public void ASimilarArrayIsOfTheSameKind()
        {
            BooleanParameterArray flags = new BooleanParameterArray(2);
            flags[1].Value = true;

            // The copy has the same array interface, and with both arguments true it keeps element
            // 1's value.
            IBooleanParameterArray copy = Assert.IsAssignableFrom<IBooleanParameterArray>(flags.CreateSimilarParameterArray(true, true));

            Assert.True(copy[1].Value);
        }

        [Fact]
        public void SaveRecallAndPresetFollowTheFlags()
        {
            DataDictionary app = new DataDictionary("App");
            DataDictionary meas = new DataDictionary("Meas");
            app.Add("Meas", meas);
            BooleanParameter saved = new BooleanParameter { DefaultValue = true };
            // SaveRecallType 0 leaves Transient out of the State collection and out of preset.
            // Preset returns Saved to its default of true but keeps 9, and SetDataCollection puts
            // back the captured false.
            IntParameter transient = new IntParameter { SaveRecallType = 0 };
            meas.Add("Saved", saved);
            meas.Add("Transient", transient);
            saved.Value = false;
            transient.Value = 9;

            // The collection nests one Hashtable for each child dictionary, keyed by that
            // dictionary's name, so "Meas" holds its own parameters.
            Hashtable state = app.GetDataCollection((int)SaveRecallType.State);
            Assert.Equal(false, ((Hashtable)state["Meas"])["Saved"]);
            Assert.False(((Hashtable)state["Meas"]).ContainsKey("Transient"));

            app.PresetDataObjects(SaveRecallType.Preset);
            Assert.True(saved.Value);
            Assert.Equal(9, transient.Value);

            app.SetDataCollection(state);
            Assert.False(saved.Value);
        }

        [Fact]
        public void ChildrenOfAClearedDictionaryJoinTheNextOne()
        {
            DataDictionary old = new DataDictionary("Old"), app = new DataDictionary("App"), meas = new DataDictionary("Meas");
            old.Add("Meas", meas);
            app.Add("Span", new IntParameter { Value = 5 });

            // After Clear, meas can be added to another dictionary. Its Parent becomes app, and
            // SafeGet on meas finds Span through that parent.
            old.Clear();
            app.Add("Meas", meas);

            Assert.Same(app, meas.Parent);
            Assert.NotNull(meas.SafeGet("Span"));
        }

        [Fact]
        public void RemovingAFactoryLeavesTheStatesAnotherPutInItsPlace()
        {
            DataDictionary app = new DataDictionary("App");
            ScpiExtender scpi = new ScpiExtender();
            StateFactoryBase first = new StateFactoryBase("First"), second = new StateFactoryBase("Second");
            IntParameter older = new IntParameter { Key = "Points" }, newer = new IntParameter { Key = "Points" };
            first.DataDictionary.Add("Points", older);
            second.DataDictionary.Add("Points", newer);
            second.SetScpiCommand(newer, ":SWEep:POINts");
            StateFactoryManager manager = new StateFactoryManager(app, scpi);
            manager.Add(first);
            manager.Add(second);

            // Removing First leaves the Points parameter that Second registered in the application
            // dictionary, along with its SCPI entry.
            manager.Remove("First");

            Assert.Same(newer, app["Points"]);
            Assert.True(scpi.ScpiTable.Contains(newer));
        }
    }
}
