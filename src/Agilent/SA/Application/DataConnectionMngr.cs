/*
 * Groups event subscriptions so they can be attached and detached together, and replays handlers
 * for changes that happened while detached. Callers register parameters, or arbitrary objects with
 * an event name, through the Add overloads; each registration goes to one shared
 * EventBindingManager together with the current connected flag. For parameters, a value snapshot
 * is stored with each registration. DisconnectEvents unbinds everything and refreshes those
 * snapshots; ConnectEvents rebinds, compares each snapshot with the live value and then calls the
 * matching handlers once. All work on the binding list and the flag happens under one lock.
 */
using Agilent.SA.Utils;
using Keysight.SA.Data;
using System;
using System.Collections.Generic;

namespace Agilent.SA.Application
{
    public class EventConnectionManager
    {
        private readonly Agilent.SA.Utils.EventBindingManager _eventManager;
        private const string ValueChanged = "ValueChanged";
        private const string AfterValueChanged = "AfterValueChanged";
        private const string DataTouched = "DataTouched";

        /// <summary>
        /// Every method that reads or changes the binding list or the connected flag locks on this
        /// object, so adds, removes, connects and disconnects never interleave.
        /// </summary>
        private volatile object _lockValue = new object();

        /// <summary>
        /// True while the bindings are attached. Each Add passes this flag to the binding manager,
        /// so registrations made while connected are handed over in the connected state.
        /// </summary>
        private volatile bool _isConnected;

        /// <summary>
        /// Fixed at construction. It picks the event name, AfterValueChanged or ValueChanged, that
        /// the IParameter Add and Remove overloads use.
        /// </summary>
        private readonly bool _useAfterValueChanged;

        /// <summary>
        /// The default instance listens to AfterValueChanged and starts disconnected.
        /// </summary>
        public EventConnectionManager() : this(true, false)
        {
        }

        //recommend to use useAfterValueChanged as default value true.
        public EventConnectionManager(bool useAfterValueChanged, bool connectWhenAdd)
        {
            _eventManager = new EventBindingManager();
            _useAfterValueChanged = useAfterValueChanged;
            // When connectWhenAdd is true, the instance starts as connected. A later ConnectEvents
            // call then returns at once without replaying anything.
            _isConnected = connectWhenAdd;
        }

        public void Add(IParameter data, EventHandler valueChangedHandler)
        {
            lock (_lockValue)
            {
                // The parameter's current value is stored as the baseline that ConnectEvents
                // compares against to find changes it missed.
                _eventManager.Add(_useAfterValueChanged
                                      ? new EventConnectionInfo(data, valueChangedHandler, AfterValueChanged,
                                                             data.Value)
                                      : new EventConnectionInfo(data, valueChangedHandler, ValueChanged,
                                                             data.Value), _isConnected);
            }
        }

        /// <summary>
        /// Each element is registered on its own with the same handler. The lock is taken once per
        /// element, not once for the whole array.
        /// </summary>
        public void Add(IParameterArray array, EventHandler valueChangedHandler)
        {
            foreach (IParameter parameter in array)
            {
                Add(parameter, valueChangedHandler);
            }
        }

        public void Remove(IParameter data)
        {
            lock (_lockValue)
            {
                // The match uses the parameter and the event name this instance chose for Add.
                // DataTouched registrations for the same parameter are left in place.
                _eventManager.Remove(data, _useAfterValueChanged ? AfterValueChanged : ValueChanged);
            }
        }

        /// <summary>
        /// A binding record that also carries a snapshot of the parameter value, used to detect
        /// changes made while disconnected.
        /// </summary>
        internal class EventConnectionInfo : EventBindingManager.EventBindingInfo
        {
            internal object DataValue { get; private set; }

            public EventConnectionInfo(IParameter target, EventHandler eh, string name, object dataValue) : base(target, eh, name)
            {
                DataValue = dataValue;
            }

            /// <summary>
            /// If the target is not an IParameter, the old snapshot is kept.
            /// </summary>
            public void UpdateValue()
            {
                IParameter parameter = Target as IParameter;
                if (null != parameter)
                {
                    DataValue = parameter.Value;
                }
            }
        }

        public void AddToDataTouched(IParameter data, EventHandler dataTouchedHandler)
        {
            // The snapshot taken here is the baseline for the DataTouched check in ConnectEvents.
            lock (_lockValue)
                _eventManager.Add(new EventConnectionInfo(data, dataTouchedHandler, DataTouched, data.Value), _isConnected);
        }

        public void AddToDataTouched(IParameterArray array, EventHandler dataTouchedHandler)
        {
            foreach (IParameter parameter in array)
            {
                AddToDataTouched(parameter, dataTouchedHandler);
            }
        }

        public void RemoveFromDataTouched(IParameter data)
        {
            lock (_lockValue)
                _eventManager.Remove(data, DataTouched);
        }

        public bool IsConnected
        {
            get { return _isConnected; }
        }

        //we don't want to see double threads executed.

        public void ConnectEvents()
        {
            lock (_lockValue)
            {
                // A repeated call does nothing, so missed-change handlers are never replayed twice
                // for the same disconnect.
                if (_isConnected)
                    return;

                _eventManager.Bind();
                List<EventConnectionInfo> traceMissed = new List<EventConnectionInfo>();
                foreach (var item in _eventManager.InfoList)
                {
                    EventConnectionInfo eventInfo = item as EventConnectionInfo;
                    if (null != eventInfo)
                    {
                        IParameter data = eventInfo.Target as IParameter;
                        if (data != null)
                        {
                            // For ValueChanged and AfterValueChanged, a handler is replayed when
                            // the live value differs from the snapshot. For example, with a
                            // snapshot of 10 and a live value of 20, the handler fires once. For
                            // DataTouched, the handler is replayed when the value is unchanged.
                            // Plain EventBindingInfo entries carry no snapshot and are skipped.
                            if ((eventInfo.EventName == ValueChanged || eventInfo.EventName == AfterValueChanged) && !data.Value.Equals(eventInfo.DataValue) ||
                                eventInfo.EventName == DataTouched && data.Value.Equals(eventInfo.DataValue))
                            {
                                traceMissed.Add(eventInfo);
                            }
                        }
                    }

                }
                // The flag is set before the handlers run, so they see IsConnected as true. The
                // handlers run inside the lock: a handler calling back into this manager on the
                // same thread re-enters the lock, while other threads wait.
                _isConnected = true;
                foreach (EventConnectionInfo eci in traceMissed)
                {
                    // The target is passed as the sender, with EventArgs.Empty as the arguments.
                    // The cast holds because every EventConnectionInfo is built from an
                    // EventHandler.
                    object target = eci.Target;
                    ((EventHandler)eci.Callback)(target, EventArgs.Empty);
                }
            }
        }

        public void DisconnectEvents()
        {
            lock (_lockValue)
            {
            // When already disconnected, nothing happens, and the snapshots keep their older
            // values.
            if (_isConnected)
            {
                //we need to unbind all the events first, then update the values;
                _eventManager.Unbind();
                foreach (var item in _eventManager.InfoList)
                {
                    EventConnectionInfo connectionInfo = item as EventConnectionInfo;
                    if (connectionInfo != null)
                    {
                        // The snapshot is taken after unbinding, so any change made from here on
                        // is caught by the comparison on the next ConnectEvents.
                        connectionInfo.UpdateValue();
                    }
                }
                _isConnected = false;
            }
}
        }

        public void DisconnectClearEvents()
        {
            lock (_lockValue)
            {
                // Taking the lock again inside DisconnectEvents works because C# locks are
                // reentrant on the same thread. Clearing the list afterwards leaves nothing for a
                // later ConnectEvents to bind.
                DisconnectEvents();
                _eventManager.InfoList.Clear();
            }
        }

        public void Add(object evtObject, EventHandler handler, string evtName = "ValueChanged")
        {
            Add(evtObject, (Delegate)handler, evtName);
        }

        /// <summary>
        /// This uses a plain EventBindingInfo with no value snapshot, so these subscriptions are
        /// bound and unbound but never replayed by ConnectEvents.
        /// </summary>
        public void Add(object evtObject, Delegate handler, string evtName = "ValueChanged")
        {
            lock (_lockValue)
            {
                _eventManager.Add(new EventBindingManager.EventBindingInfo(evtObject, handler, evtName), _isConnected);
            }
        }
        public void Remove(object evtObject, EventHandler handlerToRemove, string evtName = "ValueChanged")
        {
            Remove(evtObject, (Delegate)handlerToRemove, evtName);
        }

        /// <summary>
        /// A new info holding the target, handler and event name is passed to the binding manager
        /// to identify the entry to remove.
        /// </summary>
        public void Remove(object evtObject, Delegate handlerToRemove, string evtName = "ValueChanged")
        {
            lock (_lockValue)
                _eventManager.Remove(new EventBindingManager.EventBindingInfo(evtObject, handlerToRemove, evtName));
        }
    }
}
