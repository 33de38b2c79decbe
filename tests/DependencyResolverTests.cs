/*
 * Checks the order in which DependencyResolver calls FirstChange and Adjust. Rule logs every call
 * to _log. Add puts an IntParameter in the shared dictionary and registers a rule under the same
 * key with its superiors. Set writes a value, which starts a resolve with that parameter's rule as
 * instigator. OnAdjust lets a rule write values or add rules while a resolve is running.
 */
using System;
using System.Collections.Generic;
using Agilent.SA.InstInterfaces;
using Common.DR;
using Keysight.SA.Data;
using Xunit;

namespace Xsa.Tests
{
    public class DependencyResolverTests
    {
        private readonly List<string> _log = new List<string>();
        private readonly DependencyResolver _resolver = new DependencyResolver();
        private readonly DataDictionary _data = new DataDictionary("meas");

        /// <summary>
        /// Logs "Name.FirstChange by Instigator" and "Name.Adjust by Instigator's name" (or "none"
        /// when no rule instigated). Superiors can be given either as keys or as rule types.
        /// </summary>
        private class Rule : DataObjDepInfo
        {
            private readonly DependencyResolverTests _test;
            public Action OnAdjust;

            public Rule(DependencyResolverTests test, string key, string[] superiors)
                : base(test._data.SafeGet<IParameter>(key), test._data, superiors, key)
            {
                _test = test;
            }

            public Rule(DependencyResolverTests test, string key, Type[] superiors)
                : base(test._data.SafeGet<IParameter>(key), test._data, superiors, key)
            {
                _test = test;
            }

            public override void FirstChange()
            {
                _test._log.Add(Name + ".FirstChange by " + Instigator);
            }

            public override void Adjust()
            {
                _test._log.Add(Name + ".Adjust by " + (Instigator == null ? "none" : Instigator.Name));
                if (OnAdjust != null)
                {
                    OnAdjust();
                }
            }
        }

        /// <summary>
        /// Rules are registered in the order of the calls, not the dependency order, so the
        /// resolver's own ordering is what the logs show.
        /// </summary>
        private Rule Add(string key, params string[] superiors)
        {
            _data.Add(key, new IntParameter { Key = key });
            Rule rule = new Rule(this, key, superiors);
            _resolver.Add(rule);
            return rule;
        }

        private void Set(string key, int value)
        {
            _data.SafeGet<IIntParameter>(key).Value = value;
        }

        [Fact]
        public void InstigatorChangesFirstThenDependentsOfChangedRulesAdjustSuperiorsFirst()
        {
            // A instigates, so only A gets FirstChange. B and D adjust because A changed, and C
            // adjusts because B's adjust writes 2 to B. E depends only on C, whose Adjust writes
            // nothing, so E stays silent, and Other is unrelated. D comes after C because C is one
            // of its superiors.
            Add("D", "A", "C");
            Add("C", "B");
            Rule b = Add("B", "A");
            Add("A");
            Add("Other");
            Add("E", "C");
            b.OnAdjust = () => Set("B", 2);

            Set("A", 1);

            Assert.Equal(new[] { "A.FirstChange by A", "B.Adjust by A", "C.Adjust by A", "D.Adjust by A" }, _log);
        }

        [Fact]
        public void OneSetStartsOneResolveThoughTheRuleHearsChangeAndTouch()
        {
            Rule a = Add("A");
            Add("B", "A");
            // A now hears touches as well as changes. The first set fires both and still yields
            // one resolve. The second set of the same 1 fires only a touch, and that alone starts
            // another resolve.
            a.ConnectDataTouchedEvent();

            Set("A", 1);
            Set("A", 1);

            Assert.Equal(new[] { "A.FirstChange by A", "B.Adjust by A", "A.FirstChange by A", "B.Adjust by A" }, _log);
        }

        [Fact]
        public void SuperiorsMatchByTypeAsWellAsByName()
        {
            _data.Add("X", new IntParameter());
            _data.Add("Y", new IntParameter());
            _resolver.Add(new Rule(this, "Y", new[] { typeof(PureSuperiorDepInfo) }));
            _resolver.Add(new PureSuperiorDepInfo(_data, "X"));

            Set("X", 1);

            Assert.Equal(new[] { "Y.Adjust by X" }, _log);
        }

        [Fact]
        public void WritesDuringAResolvePropagateWithoutAFirstChange()
        {
            Add("A");
            Rule b = Add("B", "A");
            Add("C");
            Add("D", "C");
            // C is written inside the resolve started by A. C gets no FirstChange, yet its
            // dependent D adjusts with A still logged as the instigator.
            b.OnAdjust = () => Set("C", 5);

            Set("A", 1);

            Assert.Equal(new[] { "A.FirstChange by A", "B.Adjust by A", "D.Adjust by A" }, _log);
        }

        [Fact]
        public void VisitedBreaksACycle()
        {
            // A and B are each other's superior. B's write to A does not restart A, because A has
            // already been visited in this resolve.
            Add("A", "B");
            Rule b = Add("B", "A");
            b.OnAdjust = () => Set("A", 7);

            Set("A", 1);

            Assert.Equal(new[] { "A.FirstChange by A", "B.Adjust by A" }, _log);
        }

        [Fact]
        public void ARuleAddedByAnAdjustJoinsTheRunningResolve()
        {
            Add("A");
            Rule b = Add("B", "A");
            // OnAdjust is cleared first, so E is added only once. E depends on A and is adjusted
            // in the same resolve.
            b.OnAdjust = () => { b.OnAdjust = null; Add("E", "A"); };

            Set("A", 1);

            Assert.Equal(new[] { "A.FirstChange by A", "B.Adjust by A", "E.Adjust by A" }, _log);
        }

        [Fact]
        public void AResolveWithoutInstigatorAdjustsEveryRuleAfterADeferral()
        {
            Add("B", "A");
            Add("A");
            // While resolving is deferred, the set logs nothing. Resolve then runs with no
            // instigator, adjusts every rule (A before its dependent B, although B was added
            // first) and ends the deferral.
            _resolver.DeferResolve(DependencyDeferType.PluralSources);

            Set("A", 1);
            Assert.Empty(_log);
            Assert.True(_resolver.IsDeferResolve);

            _resolver.Resolve(DependencyResolveType.BackwardRebuild);

            Assert.Equal(new[] { "A.Adjust by none", "B.Adjust by none" }, _log);
            Assert.False(_resolver.IsDeferResolve);
        }

        [Fact]
        public void AutoSwitchTurnsAutoOffWhenASuperiorInstigates()
        {
            Add("Span");
            BooleanParameter auto = new BooleanParameter { Key = "Auto", Value = true };
            // When Span instigates as the superior, the rule sets Auto to false.
            _resolver.Add(new AutoSwitchDepInfo(auto, new[] { "Span" }));

            Set("Span", 3);

            Assert.False(auto.Value);
        }

        [Fact]
        public void SetDefaultCopiesTheDefaultWhileAutoIsOn()
        {
            Add("Points");
            BooleanParameter auto = new BooleanParameter { Value = true };
            IntParameter target = new IntParameter();
            _data.Add("Target", target);
            // The superiors are given by type, so Target follows Points' Rule. While auto is true
            // Target copies 401; after auto is turned off it keeps 401 when Points changes to 11.
            _resolver.Add(new SetIntDefaultDepInfo(auto, target, _data.SafeGet<IIntParameter>("Points"), new[] { typeof(Rule) }));

            Set("Points", 401);
            Assert.Equal(401, target.Value);

            auto.Value = false;
            Set("Points", 11);
            Assert.Equal(401, target.Value);
        }
    }
}
