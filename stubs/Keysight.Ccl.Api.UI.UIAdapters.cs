// Stands in for the Keysight CCL UI adapters (namespace Keysight.Ccl.Api.UI.UIAdapters): the actions a SCPI
// command or query calls, and the event an overlapped operation (INITiate) sets when it is done.
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace Keysight.Ccl.Api.UI.UIAdapters
{
    /// <summary>
    /// What a SCPI command does: calls its delegate with the values of its settings, in their order.
    /// </summary>
    public class CommandUIAction
    {
        /// <summary>An action that does nothing; the command only stores its parameters.</summary>
        public static readonly CommandUIAction Empty = new CommandUIAction();

        private readonly Delegate _handler;
        private readonly IScpiSetting[] _settings;

        private CommandUIAction()
        {
            _settings = new IScpiSetting[0];
        }

        public CommandUIAction(Delegate handler)
            : this(handler, null)
        {
        }

        /// <param name="handler">Called with the settings' values; ref and out parameters are written back.</param>
        /// <param name="state">Always null in the callers; not kept.</param>
        /// <param name="settings">The values handed to the delegate, in its parameter order.</param>
        public CommandUIAction(Delegate handler, object state, params IScpiSetting[] settings)
        {
            if (handler == null)
            {
                throw new ArgumentNullException("handler");
            }
            _handler = handler;
            _settings = settings ?? new IScpiSetting[0];
        }

        internal virtual void Execute()
        {
            if (_handler != null)
            {
                UIActionCall.Invoke(_handler, _settings);
            }
        }
    }

    /// <summary>
    /// A command that starts an overlapped operation: its OverlappedOperationEventDataElement setting
    /// hands the delegate a new OverlappedOperationEvent, which the operation sets when it is done.
    /// </summary>
    public class OverlappedOperationUIAction : CommandUIAction
    {
        public OverlappedOperationUIAction(Delegate handler, object state, params IScpiSetting[] settings)
            : base(handler, state, settings)
        {
        }

        internal override void Execute()
        {
            OverlappedOperationEventDataElement.Instance.Value = new OverlappedOperationEvent();
            base.Execute();
        }
    }

    /// <summary>
    /// What a SCPI query does: calls its delegate with the values of its settings and stores the return
    /// value in the result element.
    /// </summary>
    public class QueryUIAction
    {
        /// <summary>An action that calls nothing; the query replies the values its elements hold.</summary>
        public static readonly QueryUIAction Empty = new QueryUIAction();

        private readonly Delegate _handler;
        private readonly DataElement _result;
        private readonly IScpiSetting[] _settings;

        private QueryUIAction()
        {
            _settings = new IScpiSetting[0];
        }

        /// <param name="handler">Called with the settings' values; ref and out parameters are written back.</param>
        /// <param name="result">Receives the return value; may be null.</param>
        /// <param name="settings">The values handed to the delegate, in its parameter order.</param>
        public QueryUIAction(Delegate handler, DataElement result, params IScpiSetting[] settings)
        {
            if (handler == null)
            {
                throw new ArgumentNullException("handler");
            }
            _handler = handler;
            _result = result;
            _settings = settings ?? new IScpiSetting[0];
        }

        public bool IsEmpty()
        {
            return _handler == null;
        }

        /// <summary>Calls the delegate and returns its return value (null for Empty or a void delegate).</summary>
        internal object Execute()
        {
            if (_handler == null)
            {
                return null;
            }
            object value = UIActionCall.Invoke(_handler, _settings);
            if (_result != null && UIActionCall.ReturnsValue(_handler))
            {
                _result.Value = value;
            }
            return value;
        }
    }

    /// <summary>
    /// Set by an overlapped operation when it is done.
    /// </summary>
    public class OverlappedOperationEvent
    {
        private volatile bool _isSet;

        public bool IsSet
        {
            get { return _isSet; }
        }

        public void Set()
        {
            _isSet = true;
        }
    }

    /// <summary>
    /// The setting that hands an overlapped operation its OverlappedOperationEvent.
    /// </summary>
    public sealed class OverlappedOperationEventDataElement : DataElement
    {
        public static readonly OverlappedOperationEventDataElement Instance = new OverlappedOperationEventDataElement();

        private OverlappedOperationEventDataElement()
            : base(null)
        {
        }

        protected internal override object Parse(string text)
        {
            throw new InvalidOperationException("An overlapped-operation event is no SCPI parameter.");
        }
    }

    internal static class UIActionCall
    {
        /// <summary>
        /// Calls the delegate with the settings' values, numbers converted to the delegate's parameter types, and
        /// writes ref and out parameters back to their settings. An exception of the delegate comes out as itself.
        /// </summary>
        internal static object Invoke(Delegate handler, IScpiSetting[] settings)
        {
            ParameterInfo[] parameters = handler.GetType().GetMethod("Invoke").GetParameters();
            object[] arguments = settings.Select(setting => setting.Value).ToArray();
            for (int i = 0; i < arguments.Length && i < parameters.Length; i++)
            {
                Type type = parameters[i].ParameterType.IsByRef ? parameters[i].ParameterType.GetElementType() : parameters[i].ParameterType;
                if (arguments[i] is IConvertible && !(arguments[i] is Enum) && type.IsPrimitive && !type.IsInstanceOfType(arguments[i]))
                {
                    arguments[i] = Convert.ChangeType(arguments[i], type, System.Globalization.CultureInfo.InvariantCulture);
                }
            }
            object value;
            try
            {
                value = handler.DynamicInvoke(arguments);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
            for (int i = 0; i < parameters.Length; i++)
            {
                if (parameters[i].ParameterType.IsByRef)
                {
                    settings[i].Value = arguments[i];
                }
            }
            return value;
        }

        internal static bool ReturnsValue(Delegate handler)
        {
            return handler.GetType().GetMethod("Invoke").ReturnType != typeof(void);
        }
    }
}
