// Stand-in for the instrument's remote-control API library (Agilent.Instrument.Api): the base classes of an
// application's and a measurement's API objects. The base keeps the settable properties with their metadata and the
// actions with their delegates, runs an action by name and tells clients of a changed property.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Agilent.Instrument.Api
{
    /// <summary>An application as API clients see it: properties by name, actions by name.</summary>
    public abstract class Application
    {
        protected readonly List<string> _settables = new List<string>();
        protected readonly Hashtable _propsMetadata = new Hashtable();
        protected readonly List<string> _actions = new List<string>();
        protected readonly Hashtable _actionsMetadata = new Hashtable();
        protected readonly Dictionary<string, Delegate> _actionDelegates = new Dictionary<string, Delegate>();
        protected readonly object _syncLock = new object();

        /// <summary>Raised with the API name and the new value of a changed property.</summary>
        public event Action<string, object> PropertyChanged;

        /// <summary>The names of the actions a client may run.</summary>
        public IList<string> Actions
        {
            get { return _actions.AsReadOnly(); }
        }

        /// <summary>Offers each delegate as an action under its method's name.</summary>
        protected void ProcessActions(List<Delegate> delegates)
        {
            foreach (Delegate action in delegates)
            {
                string name = action.Method.Name;
                if (!_actionDelegates.ContainsKey(name))
                {
                    _actions.Add(name);
                }
                _actionDelegates[name] = action;
            }
        }

        protected void RaisePropertyChanged(string propName, object value)
        {
            Action<string, object> handler = PropertyChanged;
            if (handler != null)
            {
                handler(propName, value);
            }
        }

        /// <summary>A property the application does not handle is unknown.</summary>
        public virtual bool SetProperty<T>(string propName, T val)
        {
            throw new ArgumentException("Unknown property " + propName, "propName");
        }

        public virtual T GetProperty<T>(string propName)
        {
            throw new ArgumentException("Unknown property " + propName, "propName");
        }

        /// <summary>Runs the action offered under the name with the arguments.</summary>
        public virtual void DoAction(string actionName, object[] args)
        {
            Delegate action;
            if (!_actionDelegates.TryGetValue(actionName, out action))
            {
                throw new ArgumentException("Unknown action " + actionName, "actionName");
            }
            action.DynamicInvoke(args);
        }
    }

    /// <summary>A measurement as API clients see it.</summary>
    public abstract class Measurement
    {
    }
}
