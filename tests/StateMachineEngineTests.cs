/*
 * Runs a small state machine on the StateMachine engine and checks how its processor thread
 * dispatches events. The tests cover the order of transition, exit and entry handlers, unhandled
 * events and handler exceptions, completion signals, where events pushed from handlers queue, and
 * pausing, resuming and stopping. ToyStateMachine marks its states, handlers and state field with
 * the engine's attributes and records every handler call in a locked log that the tests compare.
 * Each test builds a fresh machine, starts it in the constructor and stops it in Dispose, pushing
 * events and waiting on them through Handled, WaitDone and PushAndWait.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Agilent.SA.StateMachine;
using Xunit;

namespace Xsa.Tests
{
    public class SwitchOnEvent : StateMachineEvent { }
    public class WorkEvent : StateMachineEvent { }
    public class FailEvent : StateMachineEvent { }
    /// <summary>
    /// The synch constructor takes an object that is pulsed once the event is done, as
    /// WaitIsDoneAndSynchPulse shows.
    /// </summary>
    public class PingEvent : StateMachineEvent
    {
        public PingEvent() { }
        public PingEvent(object synch) : base(synch) { }
    }

    /// <summary>A toy state machine coded like MeasStateMachine.</summary>
    [SMCodingAttribute(ECodingType.SmcMethods)]
    public class ToyStateMachine : StateMachine
    {
        public enum ToyState { Off, On, Busy }

        /// <summary>
        /// The state the engine reads through CurrentState; handlers write it on the processor
        /// thread while other threads may read it.
        /// </summary>
        [SMState]
        private volatile ToyState _currentState;
        /// <summary>
        /// Handlers append here on the processor thread while tests read Log from theirs, so both
        /// go through lock(_log) and Log hands out a copy.
        /// </summary>
        private readonly List<string> _log = new List<string>();

        private class StepEvent : StateMachineEvent { }

        public string[] Log { get { lock (_log) return _log.ToArray(); } }
        public SMProcessor Processor { get { return StateMachineProcessor; } }
        public void Push(StateMachineEvent ev) { PushEvent(ev); }
        private void Add(string s) { lock (_log) _log.Add(s); }

        protected override int CurrentState { get { return (int)_currentState; } }
        public override void OnSMEntry() { Add("SMEntry"); }

        /// <summary>
        /// Logs the event and throws UnhandledEventException;
        /// DefaultHandlerAndHandlerExceptionsDoNotStopTheEngine expects the engine to go on with
        /// the next event.
        /// </summary>
        protected override void OnSMEventDefault(StateMachineEvent ev)
        {
            Add("default " + ev.GetType().Name + " in " + _currentState);
            throw new UnhandledEventException("Unhandled event " + ev.GetType().Name);
        }

        [SMStateHandler("Off", EStateHandlerType.Exit)]
        private void Off_Exit(StateMachineEvent ev) { Add("exit Off"); }

        /// <summary>
        /// The log in DispatchesToTheStateHandlerThenExitThenEntry shows this transition handler
        /// runs first, then the Off exit, then the On entry with Off as the old state.
        /// </summary>
        [SMTransitionHandler("Off")]
        private void Off_OnSwitchOnEvent(SwitchOnEvent ev) { Add("Off:SwitchOn"); _currentState = ToyState.On; }

        [SMStateHandler("On", EStateHandlerType.Entry)]
        private void On_Entry(StateMachineEvent ev, ToyState oldState) { Add("enter On from " + oldState); }

        [SMTransitionHandler("On")]
        private void On_OnPingEvent(PingEvent ev) { Add("On:Ping"); }

        [SMTransitionHandler("On")]
        private void On_OnWorkEvent(WorkEvent ev) { Add("On:Work"); _currentState = ToyState.Busy; }

        /// <summary>
        /// Throws without changing state, so the machine stays On and the next ping reaches
        /// On_OnPingEvent.
        /// </summary>
        [SMTransitionHandler("On")]
        private void On_OnFailEvent(FailEvent ev) { Add("On:Fail"); throw new InvalidOperationException("fail"); }

        /// <summary>
        /// Pushes a StepEvent from inside the handler; it joins the back of the queue, so events
        /// already waiting run first in Busy.
        /// </summary>
        [SMStateHandler("Busy", EStateHandlerType.Entry)]
        private void Busy_Entry(StateMachineEvent ev, ToyState oldState) { Add("enter Busy"); PushEvent(new StepEvent()); }

        /// <summary>
        /// When a pause has been requested, the processor thread is suspended here, between leaving
        /// Busy and entering On, until Resume; the log marks both sides.
        /// </summary>
        [SMStateHandler("Busy", EStateHandlerType.Exit)]
        private void Busy_Exit(StateMachineEvent ev)
        {
            if (StateMachineProcessor.IsPauseRequested)
            {
                Add("paused");
                StateMachineProcessor.Suspend();
                Add("resumed");
            }
        }

        [SMTransitionHandler("Busy")]
        private void Busy_OnPingEvent(PingEvent ev) { Add("Busy:Ping"); }

        /// <summary>
        /// Returns to On, which runs Busy_Exit and then On_Entry with Busy as the old state.
        /// </summary>
        [SMTransitionHandler("Busy")]
        private void Busy_OnStepEvent(StepEvent ev) { Add("Busy:Step"); _currentState = ToyState.On; }
    }

    public class StateMachineEngineTests : IDisposable
    {
        private readonly ToyStateMachine _sm = new ToyStateMachine();

        /// <summary>
        /// Each test gets a running machine, and Dispose gives its thread up to 5000 ms to stop.
        /// </summary>
        public StateMachineEngineTests() { _sm.StartStateMachine(); }
        public void Dispose() { _sm.StopStateMachine(5000); }

        /// <summary>
        /// Runs the event's blocking Wait on a pool task and reports whether it returned in time,
        /// so a wait that never ends fails a test instead of hanging it.
        /// </summary>
        private static bool Handled(StateMachineEvent ev, int milliseconds)
        {
            return Task.Run(() => ev.Wait()).Wait(milliseconds);
        }

        private static void WaitDone(StateMachineEvent ev)
        {
            Assert.True(Handled(ev, 5000), "event not handled");
        }

        private StateMachineEvent PushAndWait(StateMachineEvent ev)
        {
            _sm.Push(ev);
            WaitDone(ev);
            return ev;
        }

        [Fact]
        public void DispatchesToTheStateHandlerThenExitThenEntry()
        {
            PushAndWait(new SwitchOnEvent());
            PushAndWait(new PingEvent());
            Assert.Equal(new[] { "SMEntry", "Off:SwitchOn", "exit Off", "enter On from Off", "On:Ping" }, _sm.Log);
        }

        [Fact]
        public void DefaultHandlerAndHandlerExceptionsDoNotStopTheEngine()
        {
            // Pushed without waiting: the ping in Off reaches the default handler and the fail in
            // On throws, and waiting on the last ping, handled after them in queue order, shows
            // both were survived.
            _sm.Push(new PingEvent());
            _sm.Push(new SwitchOnEvent());
            _sm.Push(new FailEvent());
            PushAndWait(new PingEvent());
            Assert.Equal(new[] { "SMEntry", "default PingEvent in Off", "Off:SwitchOn", "exit Off", "enter On from Off",
                                 "On:Fail", "On:Ping" }, _sm.Log);
            // The processor thread is still alive after both exceptions.
            Assert.True(_sm.Processor.Thread.IsAlive);
        }

        [Fact]
        public void WaitIsDoneAndSynchPulse()
        {
            var plain = new SwitchOnEvent();
            // IsDone starts false and is true once PushAndWait returns.
            Assert.False(plain.IsDone);
            PushAndWait(plain);
            Assert.True(plain.IsDone);

            object synch = new object();
            var ev = new PingEvent(synch);
            // The lock is taken before pushing; Monitor.Pulse needs the same lock, so the pulse
            // can only come after Monitor.Wait has released it and cannot be missed.
            lock (synch)
            {
                _sm.Push(ev);
                Assert.True(Monitor.Wait(synch, 5000));
                Assert.True(ev.IsDone);
            }
        }

        [Fact]
        public void EventsPushedByHandlersQueueBehindEarlierOnes()
        {
            PushAndWait(new SwitchOnEvent());
            var ping = new PingEvent();
            // While the queue's SyncRoot is held both pushed events are expected to be still
            // queued; after release Work runs, Busy_Entry's StepEvent lands behind the ping, and
            // the log reads Busy:Ping before Busy:Step.
            lock (_sm.Processor.JobQueue.SyncRoot)
            {
                _sm.Push(new WorkEvent());
                _sm.Push(ping);
                Assert.Equal(2, _sm.Processor.JobQueue.Count);
            }
            WaitDone(ping);
            PushAndWait(new PingEvent());
            // Skip(4) drops SMEntry and the three lines of switching on.
            Assert.Equal(new[] { "On:Work", "enter Busy", "Busy:Ping", "Busy:Step", "enter On from Busy", "On:Ping" },
                         _sm.Log.Skip(4).ToArray());
        }

        /// <summary>Switches on, pauses inside a Work step and pushes a ping, which waits behind the pause.</summary>
        private PingEvent PingWhilePaused()
        {
            PushAndWait(new SwitchOnEvent());
            // The pause is requested before Work, so the Busy exit reached through Work, Busy
            // entry and Step suspends; the test spins until paused is logged, then pushes the
            // ping, which waits behind the suspended thread.
            _sm.Processor.IsPauseRequested = true;
            _sm.Push(new WorkEvent());
            Assert.True(SpinWait.SpinUntil(() => _sm.Log.Contains("paused"), 5000));
            var ping = new PingEvent();
            _sm.Push(ping);
            return ping;
        }

        [Fact]
        public void SuspendBlocksUntilResume()
        {
            _sm.Processor.Resume(); // nothing suspended: harmless
            PingEvent ping = PingWhilePaused();
            // For 300 ms the ping stays unhandled; after Resume the log goes on with resumed, the
            // On entry and the ping.
            Assert.False(Handled(ping, 300));
            _sm.Processor.Resume();
            WaitDone(ping);
            // Skip(7) drops SMEntry, Off:SwitchOn, exit Off, enter On from Off, On:Work, enter
            // Busy and Busy:Step.
            Assert.Equal(new[] { "paused", "resumed", "enter On from Busy", "On:Ping" }, _sm.Log.Skip(7).ToArray());
        }

        [Fact]
        public void StopEndsTheThreadAndReleasesWaiters()
        {
            PingEvent ping = PingWhilePaused();
            // Stopping while suspended ends the thread, and the ping's Wait still returns although
            // On:Ping never ran.
            Assert.True(_sm.StopStateMachine(5000));
            Assert.False(_sm.Processor.Thread.IsAlive);
            WaitDone(ping);
            Assert.DoesNotContain("On:Ping", _sm.Log);
        }
    }
}
