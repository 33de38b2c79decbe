using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;

namespace Agilent.SA.StateMachine
{
    /// <summary>
    /// Base class of the state machines. A derived class marks its state field with [SMState] and its
    /// handlers with [SMStateHandler] and [SMTransitionHandler]; the events are queued by PushEvent and
    /// handled one at a time, in order, on the thread of the SMProcessor.
    /// </summary>
    /// <remarks>
    /// For each event the transition handler of the current state is called, the one whose single parameter
    /// type is the event's type; OnSMEventDefault is called when there is none. If the handler changed the
    /// state, the Exit handler of the old state and then the Entry handler of the new state are called.
    /// </remarks>
    public abstract class StateMachine
    {
        // Debug Trace Switch
        protected internal static TraceSwitch m_debug =
            new TraceSwitch("StateMachine", "State Machine engine");

        /// <summary>
        /// Null until StartStateMachine; it is never reset, so a stopped machine cannot be started
        /// again.
        /// </summary>
        private SMProcessor _processor;
        private SMTypeInfo _typeInfo;

        /// <summary>
        /// The processor running this state machine; null until StartStateMachine is called.
        /// </summary>
        protected SMProcessor StateMachineProcessor
        {
            get { return _processor; }
        }

        /// <summary>
        /// The current state, as the int value of the [SMState] field.
        /// </summary>
        protected abstract int CurrentState { get; }

        /// <summary>
        /// Called on the state machine thread when it starts, before any event is handled.
        /// </summary>
        public virtual void OnSMEntry()
        {
        }

        /// <summary>
        /// Called for an event that the current state has no transition handler for.
        /// </summary>
        protected virtual void OnSMEventDefault(StateMachineEvent ev)
        {
            throw new UnhandledEventException(String.Format("Unhandled event {0} received in state {1}",
                ev.GetType().Name, StateName(CurrentState)));
        }

        /// <summary>
        /// Creates the processor and its thread, which calls OnSMEntry() and then handles the events.
        /// </summary>
        public void StartStateMachine()
        {
            if (_processor != null)
                throw new InvalidOperationException(GetType().Name + ": the state machine is already started");
            // Get throws for a type with no [SMState] enum field or a badly shaped handler;
            // _processor is still null then, so the machine stays unstarted.
            _typeInfo = SMTypeInfo.Get(GetType());
            _processor = new SMProcessor(this);
            _processor.Start();
        }

        /// <summary>
        /// Stops the state machine thread after the event it is handling; events still queued are not
        /// handled, but their waiters are released.
        /// </summary>
        /// <param name="millisecondsTimeout">how long to wait for the thread to end</param>
        /// <returns>true if the thread has ended</returns>
        public bool StopStateMachine(int millisecondsTimeout)
        {
            if (_processor == null)
                return true;
            return _processor.Stop(millisecondsTimeout);
        }

        /// <summary>
        /// Queues an event; it is handled on the state machine thread after the events queued before it.
        /// May be called from the handlers themselves.
        /// </summary>
        protected void PushEvent(StateMachineEvent ev)
        {
            if (ev == null)
                throw new ArgumentNullException("ev");
            if (_processor == null)
                throw new InvalidOperationException(GetType().Name + ": event " + ev.GetType().Name +
                                                    " pushed before the state machine was started");
            _processor.Enqueue(ev);
        }

        private string StateName(int state)
        {
            // Enum.GetName returns null for a value with no named member; such a state finds no
            // handlers, so every event goes to OnSMEventDefault.
            return _typeInfo != null ? Enum.GetName(_typeInfo.StateType, state) : state.ToString();
        }

        // Handles one event; called on the processor thread only.
        internal void Dispatch(StateMachineEvent ev)
        {
            // Read before the handler runs so that a state change made by the handler can be
            // detected; states are compared as int values.
            int oldState = CurrentState;
            string oldName = StateName(oldState);
            if (m_debug.TraceVerbose)
                Trace.WriteLine("Dispatch " + ev.GetType().Name + " in state " + oldName, GetType().Name);

            // Looked up by the exact event type; a handler whose parameter is a base event type is
            // not used for derived event types.
            MethodInfo handler = _typeInfo.FindTransition(oldName, ev.GetType());
            try
            {
                if (handler != null)
                    handler.Invoke(this, new object[] { ev });
                else
                    OnSMEventDefault(ev);
            }
            catch (Exception ex)
            {
                // Handler exceptions, including UnhandledEventException from OnSMEventDefault, are
                // traced and not rethrown. A state change made before the throw still gets its
                // Exit and Entry calls.
                TraceHandlerException(ex, ev, oldName);
            }

            int newState = CurrentState;
            if (newState == oldState)
                return;
            string newName = StateName(newState);
            // Exit of the old state runs before Entry of the new one. Each runs in its own try, so
            // a failing Exit does not skip Entry.
            MethodInfo exit = _typeInfo.FindStateHandler(oldName, EStateHandlerType.Exit);
            if (exit != null)
            {
                try
                {
                    exit.Invoke(this, new object[] { ev });
                }
                catch (Exception ex)
                {
                    TraceHandlerException(ex, ev, oldName);
                }
            }
            MethodInfo entry = _typeInfo.FindStateHandler(newName, EStateHandlerType.Entry);
            if (entry != null)
            {
                try
                {
                    // The old state is passed boxed as its enum type. The second parameter's type
                    // is not checked at load, so a mismatch fails only here and is traced.
                    entry.Invoke(this, new object[] { ev, Enum.ToObject(_typeInfo.StateType, oldState) });
                }
                catch (Exception ex)
                {
                    TraceHandlerException(ex, ev, newName);
                }
            }
        }

        private void TraceHandlerException(Exception ex, StateMachineEvent ev, string stateName)
        {
            // Invoke wraps what the handler threw in TargetInvocationException; unwrapping traces
            // the handler's own exception.
            if (ex is TargetInvocationException && ex.InnerException != null)
                ex = ex.InnerException;
            Trace.WriteLine(String.Format("{0} while handling {1} in state {2}: {3}",
                ex.GetType().Name, ev.GetType().Name, stateName, ex), GetType().Name);
        }

        /// <summary>
        /// The reflected handlers of one state machine type, looked up once per type.
        /// </summary>
        private class SMTypeInfo
        {
            /// <summary>
            /// Shared by all machines of a type across threads; only Get touches it, under its
            /// lock.
            /// </summary>
            private static readonly Dictionary<Type, SMTypeInfo> s_cache = new Dictionary<Type, SMTypeInfo>();

            private readonly Dictionary<string, Dictionary<Type, MethodInfo>> _transitions =
                new Dictionary<string, Dictionary<Type, MethodInfo>>();
            private readonly Dictionary<string, MethodInfo> _entries = new Dictionary<string, MethodInfo>();
            private readonly Dictionary<string, MethodInfo> _exits = new Dictionary<string, MethodInfo>();
            private Type _stateType;

            public Type StateType
            {
                get { return _stateType; }
            }

            public static SMTypeInfo Get(Type smType)
            {
                lock (s_cache)
                {
                    SMTypeInfo info;
                    // A constructor that throws adds nothing, so an invalid type throws again at
                    // every start.
                    if (!s_cache.TryGetValue(smType, out info))
                    {
                        info = new SMTypeInfo(smType);
                        s_cache.Add(smType, info);
                    }
                    return info;
                }
            }

            public MethodInfo FindTransition(string stateName, Type eventType)
            {
                Dictionary<Type, MethodInfo> handlers;
                MethodInfo handler;
                if (stateName != null
                    && _transitions.TryGetValue(stateName, out handlers)
                    && handlers.TryGetValue(eventType, out handler))
                    return handler;
                return null;
            }

            public MethodInfo FindStateHandler(string stateName, EStateHandlerType type)
            {
                MethodInfo handler;
                Dictionary<string, MethodInfo> handlers = type == EStateHandlerType.Entry ? _entries : _exits;
                if (stateName != null && handlers.TryGetValue(stateName, out handler))
                    return handler;
                return null;
            }

            private SMTypeInfo(Type smType)
            {
                const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic
                                           | BindingFlags.DeclaredOnly;
                // the most derived class first: its handlers win over those of its base classes
                for (Type t = smType; t != null && t != typeof(StateMachine); t = t.BaseType)
                {
                    // Only the first [SMState] enum field found, from the most derived class down,
                    // counts; marked fields of non-enum type are skipped.
                    if (_stateType == null)
                    {
                        foreach (FieldInfo field in t.GetFields(flags))
                        {
                            if (field.IsDefined(typeof(SMStateAttribute), false) && field.FieldType.IsEnum)
                            {
                                _stateType = field.FieldType;
                                break;
                            }
                        }
                    }
                    // Per class level, so a duplicate within one class throws, while the same key
                    // in a base class is an override. Keys look like "T:Idle:Ns.StartEvent" or
                    // "Entry:Idle"; the prefix keeps kinds apart.
                    var declared = new HashSet<string>();
                    foreach (MethodInfo method in t.GetMethods(flags))
                    {
                        ParameterInfo[] parameters = method.GetParameters();
                        foreach (SMTransitionHandlerAttribute attr in
                                 method.GetCustomAttributes(typeof(SMTransitionHandlerAttribute), false))
                        {
                            if (parameters.Length != 1
                                || !typeof(StateMachineEvent).IsAssignableFrom(parameters[0].ParameterType))
                                throw BadHandler(method, "one StateMachineEvent parameter");
                            Dictionary<Type, MethodInfo> handlers;
                            if (!_transitions.TryGetValue(attr.StateName, out handlers))
                            {
                                handlers = new Dictionary<Type, MethodInfo>();
                                _transitions.Add(attr.StateName, handlers);
                            }
                            Type eventType = parameters[0].ParameterType;
                            if (!declared.Add("T:" + attr.StateName + ":" + eventType.FullName))
                                throw BadHandler(method, "a single transition handler for " + eventType.Name);
                            // An entry already present came from a more derived class, which was
                            // visited first, so the base class handler is ignored.
                            if (!handlers.ContainsKey(eventType))
                                handlers.Add(eventType, method);
                        }
                        foreach (SMStateHandlerAttribute attr in
                                 method.GetCustomAttributes(typeof(SMStateHandlerAttribute), false))
                        {
                            bool isEntry = attr.HandlerType == EStateHandlerType.Entry;
                            // Only the first parameter's type is checked; an Entry handler's state
                            // parameter is checked only when it is invoked.
                            if (parameters.Length != (isEntry ? 2 : 1)
                                || !typeof(StateMachineEvent).IsAssignableFrom(parameters[0].ParameterType))
                                throw BadHandler(method, isEntry ? "parameters (StateMachineEvent, state)"
                                                                 : "one StateMachineEvent parameter");
                            if (!declared.Add(attr.HandlerType + ":" + attr.StateName))
                                throw BadHandler(method, "a single " + attr.HandlerType + " handler");
                            Dictionary<string, MethodInfo> handlers = isEntry ? _entries : _exits;
                            if (!handlers.ContainsKey(attr.StateName))
                                handlers.Add(attr.StateName, method);
                        }
                    }
                }
                if (_stateType == null)
                    throw new InvalidOperationException(smType.Name + " has no enum field marked [SMState]");
            }

            private static InvalidOperationException BadHandler(MethodInfo method, string expected)
            {
                return new InvalidOperationException(String.Format("State machine handler {0}.{1} must have {2}",
                    method.DeclaringType.Name, method.Name, expected));
            }
        }
    }

    /// <summary>
    /// Runs a state machine: one FIFO queue of events and one thread that handles them.
    /// </summary>
    public class SMProcessor
    {
        private readonly StateMachine _sm;
        private readonly Queue _jobQueue = new Queue();
        private readonly object _pauseLock = new object();
        private readonly Thread _thread;
        private volatile bool _isRunning;
        private volatile bool _isPauseRequested;
        private volatile bool _stopRequested;

        internal SMProcessor(StateMachine sm)
        {
            _sm = sm;
            _thread = new Thread(Run);
            _thread.Name = sm.GetType().Name + " SM";
            // A background thread does not keep the process alive if the machine is never stopped.
            _thread.IsBackground = true;
        }

        /// <summary>
        /// The queue of events not yet handled. Lock its SyncRoot to read Count together with other state.
        /// </summary>
        public Queue JobQueue
        {
            get { return _jobQueue; }
        }

        /// <summary>
        /// True while an event is being handled.
        /// </summary>
        public bool IsRunning
        {
            get { return _isRunning; }
        }

        /// <summary>
        /// The state machine thread.
        /// </summary>
        public Thread Thread
        {
            get { return _thread; }
        }

        /// <summary>
        /// Set by another thread to ask the state machine to pause; Suspend() blocks while it is set.
        /// </summary>
        public bool IsPauseRequested
        {
            get { return _isPauseRequested; }
            set
            {
                // Only clearing the request wakes waiters; setting it takes effect at the next
                // Suspend call.
                lock (_pauseLock)
                {
                    _isPauseRequested = value;
                    if (!value)
                        Monitor.PulseAll(_pauseLock);
                }
            }
        }

        /// <summary>
        /// Called on the state machine thread: blocks while a pause is requested, i.e. until Resume().
        /// </summary>
        public void Suspend()
        {
            lock (_pauseLock)
            {
                // Also ends on stop, so Stop never leaves the thread blocked here.
                while (_isPauseRequested && !_stopRequested)
                    Monitor.Wait(_pauseLock);
            }
        }

        /// <summary>
        /// Clears the pause request and lets a suspended state machine thread go on; harmless otherwise.
        /// </summary>
        public void Resume()
        {
            IsPauseRequested = false;
        }

        internal void Start()
        {
            _thread.Start();
        }

        internal void Enqueue(StateMachineEvent ev)
        {
            lock (_jobQueue.SyncRoot)
            {
                // After Stop the event is completed at once instead of queued, so its waiters are
                // not left blocked.
                if (!_stopRequested)
                {
                    _jobQueue.Enqueue(ev);
                    Monitor.Pulse(_jobQueue.SyncRoot);
                    return;
                }
            }
            Trace.WriteLine("Event " + ev.GetType().Name + " dropped: the state machine is stopped", _thread.Name);
            ev.Complete();
        }

        internal bool Stop(int millisecondsTimeout)
        {
            object[] dropped;
            lock (_jobQueue.SyncRoot)
            {
                // Setting the flag and emptying the queue under the lock Enqueue takes means every
                // event is either dropped here or completed by Enqueue; none is left in the queue
                // unhandled.
                _stopRequested = true;
                dropped = _jobQueue.ToArray();
                _jobQueue.Clear();
                Monitor.PulseAll(_jobQueue.SyncRoot);
            }
            lock (_pauseLock)
            {
                Monitor.PulseAll(_pauseLock);
            }
            // Completed after the queue lock is released, so senders' synch objects are never
            // locked while holding it.
            foreach (StateMachineEvent ev in dropped)
                ev.Complete();
            // From a handler on the machine thread the thread cannot join itself; it is still
            // alive, so this returns false, and the loop ends once Dispatch returns.
            if (Thread.CurrentThread == _thread || !_thread.IsAlive)
                return !_thread.IsAlive;
            return _thread.Join(millisecondsTimeout);
        }

        private void Run()
        {
            try
            {
                // A failing OnSMEntry is traced and events are still handled.
                _sm.OnSMEntry();
            }
            catch (Exception ex)
            {
                Trace.WriteLine("OnSMEntry failed: " + ex, _thread.Name);
            }
            while (true)
            {
                StateMachineEvent ev;
                lock (_jobQueue.SyncRoot)
                {
                    while (_jobQueue.Count == 0 && !_stopRequested)
                        Monitor.Wait(_jobQueue.SyncRoot);
                    // Stop wins over events still queued; they were already taken out and
                    // completed by Stop.
                    if (_stopRequested)
                        return;
                    ev = (StateMachineEvent)_jobQueue.Dequeue();
                    // Set under the same lock as Dequeue, so a caller holding SyncRoot that sees
                    // Count 0 and IsRunning false knows the machine is idle.
                    _isRunning = true;
                }
                try
                {
                    _sm.Dispatch(ev);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("Dispatch of " + ev.GetType().Name + " failed: " + ex, _thread.Name);
                }
                finally
                {
                    lock (_jobQueue.SyncRoot)
                    {
                        _isRunning = false;
                    }
                    // In finally, so waiters are released even when Dispatch throws.
                    ev.Complete();
                }
            }
        }
    }

    /// <summary>
    /// Base class of the events handled by a state machine.
    /// </summary>
    public class StateMachineEvent
    {
        private readonly object _synch;
        private readonly object _doneLock = new object();
        private volatile bool _isDone;

        public StateMachineEvent()
        {
        }

        /// <summary>
        /// An event whose sender waits on synch: the state machine pulses synch once the event is handled.
        /// </summary>
        /// <param name="synch">Synchronization object</param>
        public StateMachineEvent(object synch)
        {
            _synch = synch;
        }

        /// <summary>
        /// True once the state machine has handled the event.
        /// </summary>
        public bool IsDone
        {
            get { return _isDone; }
        }

        /// <summary>
        /// Blocks until the event is handled. Must not be called on the state machine thread.
        /// </summary>
        public void Wait()
        {
            // On the machine thread this blocks forever, since Complete runs on that thread after
            // the handler returns.
            lock (_doneLock)
            {
                while (!_isDone)
                    Monitor.Wait(_doneLock);
            }
        }

        internal void Complete()
        {
            lock (_doneLock)
            {
                // Set under the lock before pulsing, so a Wait that starts later sees it and does
                // not block.
                _isDone = true;
                Monitor.PulseAll(_doneLock);
            }
            if (_synch != null)
            {
                // A pulse with no waiter is lost. IsDone is already true here, so a sender that
                // tests IsDone while holding synch before waiting cannot miss it.
                lock (_synch)
                {
                    Monitor.PulseAll(_synch);
                }
            }
        }
    }

    public enum ECodingType
    {
        SmcMethods
    }

    /// <summary>
    /// Tells how a state machine class codes its states and transitions.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class SMCodingAttribute : Attribute
    {
        private readonly ECodingType _codingType;

        public SMCodingAttribute(ECodingType codingType)
        {
            _codingType = codingType;
        }

        public ECodingType CodingType
        {
            get { return _codingType; }
        }
    }

    /// <summary>
    /// Marks the enum field that holds the current state.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class SMStateAttribute : Attribute
    {
    }

    public enum EStateHandlerType
    {
        Entry,
        Exit
    }

    /// <summary>
    /// Marks the Entry handler (StateMachineEvent ev, state oldState) or the Exit handler (StateMachineEvent ev) of a state.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class SMStateHandlerAttribute : Attribute
    {
        private readonly string _stateName;
        private readonly EStateHandlerType _handlerType;

        public SMStateHandlerAttribute(string stateName, EStateHandlerType handlerType)
        {
            _stateName = stateName;
            _handlerType = handlerType;
        }

        public string StateName
        {
            get { return _stateName; }
        }

        public EStateHandlerType HandlerType
        {
            get { return _handlerType; }
        }
    }

    /// <summary>
    /// Marks the handler of one event type (its single parameter) in a state.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class SMTransitionHandlerAttribute : Attribute
    {
        private readonly string _stateName;

        public SMTransitionHandlerAttribute(string stateName)
        {
            _stateName = stateName;
        }

        public string StateName
        {
            get { return _stateName; }
        }
    }

    /// <summary>
    /// Thrown when a state machine receives an event that it does not handle in its current state.
    /// </summary>
    public class UnhandledEventException : ApplicationException
    {
        public UnhandledEventException(string message) : base(message)
        {
        }
    }
}
