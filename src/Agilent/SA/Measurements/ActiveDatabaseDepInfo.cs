/*
 * Ties a dependency node to the active database so that changes to its watched keys reach the
 * dependency resolver. The constructor subscribes two handlers: one for value changes and one for
 * the end of a batch of changes. When a change touches any watched key, the change handler defers
 * resolution if nothing else has already deferred it. It then lets the subclass react through
 * ActiveValueChanged and raises the changed notification. The finish handler later resolves, with
 * one backward rebuild, only a deferral this instance started.
 */
using System;
using Common.DR;
using Agilent.SA.Types;
using Keysight.SA.Data;
using Agilent.SA.InstInterfaces;
using Agilent.SA.Serialize;

namespace Agilent.SA.Measurements
{
    public abstract class ActiveDatabaseDepInfo : SADepInfo
    {
        private string[] _targetKeys;
        protected IDataDictionary _dic;
        /// <summary>
        /// Set only by the change handler that itself opened the deferral, and cleared by the
        /// finish handler after it resolves. It is volatile so that each handler reads the latest
        /// value the other one wrote.
        /// </summary>
        private volatile bool _drDiffered = false;

        protected ActiveDatabaseDepInfo(string targetKey, IDataDictionary dic)
            : this(new string[] { targetKey }, dic)
        {
        }
        protected ActiveDatabaseDepInfo(string[] targetKeys, IDataDictionary dic)
        {
            _targetKeys = targetKeys;
            _dic = dic;

            ActiveDatabase tempADB = _dic.SafeGet<ActiveDatabase>("ActiveDB");
            // Both subscriptions are registered under the Name of the dictionary's parent, so that
            // parent must implement ISaveRecallable or the cast throws.
            tempADB.SubscriveToValueChangedEvent(new EventHandler<ActiveDatabase.ActiveDatabaseEventArgs>(AdbValueChangedHandler), ((ISaveRecallable)_dic.Parent).Name);
            tempADB.SubscriveToFinishValueChangedEvent(new EventHandler(FinishValueChangedHandler), ((ISaveRecallable)_dic.Parent).Name);
        }

        private void AdbValueChangedHandler(Object sender, ActiveDatabase.ActiveDatabaseEventArgs args)
        {
            bool found = false;
            foreach (string tk in _targetKeys)
            {
                // A change that touches several watched keys still runs the body below only once,
                // because the loop stops at the first match.
                if (args.ChangedKeysValues.ContainsKey(tk))
                {
                    found = true;
                    break;
                }
            }
            if (found)
            {
                // If resolution is already deferred, the flag stays false, so this instance's
                // finish handler will not call Resolve for this change.
                if (!_dependencyResolver.IsDeferResolve)
                {
                    _dependencyResolver.DeferResolve(DependencyDeferType.PluralSources);
                    _drDiffered = true;
                }
                ActiveValueChanged(args);
                OnChanged(null, EventArgs.Empty);
            }
        }
        private void FinishValueChangedHandler(Object sender, EventArgs args)
        {
            if (_drDiffered)
            {
                _dependencyResolver.Resolve(DependencyResolveType.BackwardRebuild);
                _drDiffered = false;
            }
        }
        public abstract void ActiveValueChanged(ActiveDatabase.ActiveDatabaseEventArgs args);

        /// <summary>
        /// Both overrides are sealed as empty, so subclasses respond only through
        /// ActiveValueChanged.
        /// </summary>
        public sealed override void FirstChange()
        {
        }
        public sealed override void Adjust()
        {
        }
    }
}
