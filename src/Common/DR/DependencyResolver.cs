using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

using Agilent.SA.InstInterfaces;
using Keysight.SA.Data;

namespace Common.DR
{
    /// <summary>
    /// Keeps a set of dependency rules consistent. A change of a rule's object outside a resolve makes that
    /// rule the instigator: its FirstChange runs, then Adjust runs on every rule with a changed superior,
    /// superiors before dependents; a rule already visited in the resolve is not adjusted again. A rule is
    /// changed when it instigates or when its object changes (or is touched, where it hears touches) during
    /// the resolve, without a FirstChange of its own; only then are its dependents adjusted. One set of a
    /// parameter starts one resolve, though the rule hears both its change and its touch. While deferred, changes
    /// are only collected; Resolve adjusts every rule.
    /// </summary>
    public class DependencyResolver
    {
        private const int MaxAdjustsPerRule = 8;

        private static readonly TraceSwitch _traceSwitch = new TraceSwitch("DependencyResolver", "Dependency resolver trace");

        private readonly List<DependencyInfo> _infos = new List<DependencyInfo>();
        private readonly object _lock = new object();
        /// <summary>
        /// Null until BuildGraph runs; Add clears it so the next resolve re-reads every rule's
        /// superiors.
        /// </summary>
        private Dictionary<DependencyInfo, List<DependencyInfo>> _superiors;
        private Dictionary<DependencyInfo, int> _rank;
        /// <summary>
        /// Stamps from _sequence: a rule is due when a superior's change stamp exceeds its own
        /// adjust stamp.
        /// </summary>
        private Dictionary<DependencyInfo, int> _changedAt;
        private Dictionary<DependencyInfo, int> _adjustedAt;
        private Dictionary<DependencyInfo, int> _adjustCount;
        private int _sequence;
        private Thread _resolvingThread;
        private DependencyInfo _lastInstigator;
        private int _lastSet;

        public DependencyResolver()
        {
            DefaultResolveType = DependencyResolveType.External;
            DeferType = DependencyDeferType.NoDefer;
        }

        #region Properties
        /// <summary>The rule whose change started the current resolve; null for a full resolve.</summary>
        public DependencyInfo Instigator { get; private set; }

        public bool IsResolving
        {
            get { return _resolvingThread != null; }
        }

        public bool IsDeferResolve { get; private set; }

        /// <summary>The resolve type of the current resolve.</summary>
        public DependencyResolveType ResolveType { get; private set; }

        /// <summary>The defer type of the current resolve: NoDefer for an immediate resolve from an instigator.</summary>
        public DependencyDeferType DeferType { get; private set; }

        /// <summary>The resolve type given to resolves started by an instigator.</summary>
        public DependencyResolveType DefaultResolveType { get; set; }

        /// <summary>The lock held while resolving.</summary>
        public object StateLock { get; set; }

        #endregion

        #region Public methods
        public void Add(DependencyInfo info)
        {
            lock (Lock)
            {
                info.Resolver = this;
                _infos.Add(info);
                _superiors = null;
                if (IsResolving)
                {
                    // A running resolve looks up every rule in _superiors and _rank, so the new
                    // rule must be there before the next pick.
                    BuildGraph();
                }
            }
        }

        public void DeferResolve()
        {
            DeferResolve(DependencyDeferType.Default);
        }

        public void DeferResolve(DependencyDeferType type)
        {
            lock (Lock)
            {
                IsDeferResolve = true;
                DeferType = type;
            }
        }

        /// <summary>Ends a deferral and adjusts every rule, superiors first.</summary>
        public void Resolve(DependencyResolveType type)
        {
            lock (Lock)
            {
                IsDeferResolve = false;
                // The lock is reentrant, so this is reached while resolving only from the
                // resolving thread; the deferral still ends, but no nested resolve runs.
                if (IsResolving)
                {
                    return;
                }
                Run(null, type);
                // Reset only after the run, so rules still see the deferral's defer type during
                // it.
                DeferType = DependencyDeferType.NoDefer;
            }
        }

        /// <summary>Called by a rule whose object changed.</summary>
        public void OnDependencyChanged(DependencyInfo info, object sender)
        {
            lock (Lock)
            {
                // Changes raised on the resolving thread come from FirstChange or Adjust; they
                // only mark the rule changed so its dependents are picked up, and never start a
                // nested resolve.
                if (_resolvingThread == Thread.CurrentThread)
                {
                    MarkChanged(info);
                }
                else if (!IsDeferResolve && !(info == _lastInstigator && _lastSet != 0 && _lastSet == ParameterSet.Current))
                {
                    _lastInstigator = info;
                    _lastSet = ParameterSet.Current;
                    if (_traceSwitch.TraceVerbose)
                    {
                        Trace.WriteLine("Resolve from " + info.DebugFormatter.Describe(info, sender));
                    }
                    Run(info, DefaultResolveType);
                }
            }
        }
        #endregion

        #region Resolve
        private object Lock
        {
            get { return StateLock ?? _lock; }
        }

        private void Run(DependencyInfo instigator, DependencyResolveType type)
        {
            BuildGraph();
            Instigator = instigator;
            ResolveType = type;
            // Set before FirstChange so changes it causes are marked, not taken as a new
            // instigator.
            _resolvingThread = Thread.CurrentThread;
            _changedAt = new Dictionary<DependencyInfo, int>();
            _adjustedAt = new Dictionary<DependencyInfo, int>();
            _adjustCount = new Dictionary<DependencyInfo, int>();
            _sequence = 0;
            try
            {
                foreach (DependencyInfo info in _infos)
                {
                    info.Visited = false;
                }
                if (instigator != null)
                {
                    // Visited keeps the instigator from being adjusted in its own resolve; its
                    // mark makes its dependents due even when FirstChange changes nothing.
                    instigator.Visited = true;
                    MarkChanged(instigator);
                    instigator.FirstChange();
                }
                DependencyInfo next;
                while ((next = NextToAdjust(instigator == null)) != null)
                {
                    next.Visited = true;
                    // Stamped before Adjust so that changes Adjust makes get later stamps and
                    // reach dependents. Example: instigator A is stamped 1, its dependent C is
                    // adjusted at 2, C's own change inside Adjust stamps C 3, and D under C, with
                    // no adjust stamp (0 < 3), is picked next.
                    _adjustedAt[next] = ++_sequence;
                    int count;
                    _adjustCount.TryGetValue(next, out count);
                    _adjustCount[next] = count + 1;
                    next.Adjust();
                }
            }
            finally
            {
                // Cleared even when Adjust throws, so later changes can start resolves again.
                _resolvingThread = null;
                Instigator = null;
            }
        }

        private void MarkChanged(DependencyInfo info)
        {
            if (_changedAt != null)
            {
                _changedAt[info] = ++_sequence;
            }
        }

        /// <summary>
        /// The unvisited rule of lowest rank that has a superior changed since its last adjust
        /// (or, in a full resolve, that was not adjusted yet).
        /// </summary>
        private DependencyInfo NextToAdjust(bool full)
        {
            DependencyInfo best = null;
            foreach (DependencyInfo info in _infos)
            {
                if (info.Visited || Adjusts(info) >= MaxAdjustsPerRule)
                {
                    continue;
                }
                // A full resolve takes every rule once; otherwise a rule needs a superior changed
                // after its last adjust.
                if (!(full && Adjusts(info) == 0) && !SuperiorChanged(info))
                {
                    continue;
                }
                if (best == null || _rank[info] < _rank[best])
                {
                    best = info;
                }
            }
            return best;
        }

        private int Adjusts(DependencyInfo info)
        {
            int count;
            _adjustCount.TryGetValue(info, out count);
            return count;
        }

        private bool SuperiorChanged(DependencyInfo info)
        {
            int adjusted;
            // A missing stamp reads 0 and stamps start at 1, so any recorded superior change
            // counts for a rule not yet adjusted.
            _adjustedAt.TryGetValue(info, out adjusted);
            foreach (DependencyInfo superior in _superiors[info])
            {
                int changed;
                if (_changedAt.TryGetValue(superior, out changed) && changed > adjusted)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>Finds each rule's superiors and ranks the rules so that superiors come first (cycles broken).</summary>
        private void BuildGraph()
        {
            if (_superiors != null)
            {
                return;
            }
            _superiors = new Dictionary<DependencyInfo, List<DependencyInfo>>();
            foreach (DependencyInfo info in _infos)
            {
                _superiors[info] = _infos.FindAll(s => info.HasSuperior(s));
            }
            _rank = new Dictionary<DependencyInfo, int>();
            HashSet<DependencyInfo> entered = new HashSet<DependencyInfo>();
            foreach (DependencyInfo info in _infos)
            {
                Rank(info, entered);
            }
        }

        private void Rank(DependencyInfo info, HashSet<DependencyInfo> entered)
        {
            if (!entered.Add(info))
            {
                return;
            }
            foreach (DependencyInfo superior in _superiors[info])
            {
                Rank(superior, entered);
            }
            // Assigned only after every superior is ranked, so a superior always ranks lower.
            // Example: ranking B first, with A its superior, gives A 0 and B 1. In a cycle the
            // rule met again is skipped, so order inside the cycle follows _infos.
            _rank[info] = _rank.Count;
        }
        #endregion
    }
}

namespace Agilent.SA.InstInterfaces
{
    // The resolve and defer types are named by callers that import Agilent.SA.InstInterfaces but not Common.DR.

    [Flags]
    public enum DependencyResolveType
    {
        MaintainingDependency = 0x1,
        Defer = 0x2,
        BackwardRebuild = 0x4,
        ConnectEvents = 0x8,
        ConnectPrefactory = 0x10,
        ConfigStateSharingBasedOnCurrentMeasSwap = 0x20,
        RecallVirtualViewState = 0x40,
        External = 0x80,
        Local = 0x100,
        View = 0x200,
    }

    public enum DependencyDeferType
    {
        NoDefer,
        Default,
        DisconnectEvents,
        PluralSources,
    }
}
