using System;
using System.Collections.Generic;

namespace Common.DR
{
    /// <summary>
    /// A dependency rule ("DepInfo"): it names its superiors, by type or by name, and is told by the
    /// resolver when its own object changed (FirstChange) or when a superior changed (Adjust).
    /// </summary>
    public abstract class DependencyInfo
    {
        #region Fields
        protected DependencyResolver _dependencyResolver;
        protected string _name;
        private readonly Type[] _superiorTypes;
        private readonly string[] _superiorNames;
        /// <summary>
        /// One formatter shared by every rule that does not override DebugFormatter.
        /// </summary>
        private static readonly Debug.InfoFormatter _defaultFormatter = new Debug.InfoFormatter();
        #endregion

        #region Inheritance
        protected DependencyInfo()
        {
            _name = GetType().Name;
        }

        protected DependencyInfo(Type[] superiors) : this()
        {
            _superiorTypes = superiors;
        }

        protected DependencyInfo(string[] superiors) : this(superiors, null)
        {
        }

        /// <summary>
        /// Does not chain to the parameterless constructor; a null name falls back to the class
        /// name here.
        /// </summary>
        protected DependencyInfo(string[] superiors, string name)
        {
            _superiorNames = superiors;
            _name = name ?? GetType().Name;
        }
        #endregion

        #region Properties
        /// <summary>The name superiors are matched by; the class name unless one is given.</summary>
        public string Name
        {
            get { return _name; }
        }

        /// <summary>True once the resolver has handled this rule in the current resolve.</summary>
        public bool Visited { get; set; }

        public virtual Debug.InfoFormatter DebugFormatter
        {
            get { return _defaultFormatter; }
        }

        internal DependencyResolver Resolver
        {
            get { return _dependencyResolver; }
            set { _dependencyResolver = value; }
        }
        #endregion

        #region Public methods
        /// <summary>Called when this rule's own object was changed from outside a resolve.</summary>
        public virtual void FirstChange()
        {
        }

        /// <summary>Called when a superior changed.</summary>
        public virtual void Adjust()
        {
        }

        /// <summary>Handler for the watched object's change events.</summary>
        public virtual void OnChanged(object sender, EventArgs e)
        {
            // A rule not attached to a resolver ignores change events.
            if (_dependencyResolver != null)
            {
                _dependencyResolver.OnDependencyChanged(this, sender);
            }
        }

        public virtual void DisconnectEvents()
        {
        }

        /// <summary>
        /// Null arrays count as empty, items of first come before those of second, and duplicates
        /// are kept. For example {A} and null give {A}, and null and null give an empty array.
        /// </summary>
        public static T[] GenerateMergedSuperiors<T>(T[] first, T[] second)
        {
            List<T> merged = new List<T>();
            if (first != null)
            {
                merged.AddRange(first);
            }
            if (second != null)
            {
                merged.AddRange(second);
            }
            return merged.ToArray();
        }
        #endregion

        /// <summary>True when superior is one of this rule's superiors, by type or by name.</summary>
        internal bool HasSuperior(DependencyInfo superior)
        {
            // A rule is never its own superior, even when its type or name is listed.
            if (superior == this)
            {
                return false;
            }
            if (_superiorTypes != null)
            {
                foreach (Type type in _superiorTypes)
                {
                    // IsInstanceOfType also matches derived types; null entries are skipped.
                    if (type != null && type.IsInstanceOfType(superior))
                    {
                        return true;
                    }
                }
            }
            if (_superiorNames != null)
            {
                foreach (string name in _superiorNames)
                {
                    // Ordinal, case-sensitive comparison of names.
                    if (name == superior.Name)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}

namespace Common.DR.Debug
{
    /// <summary>Describes a rule and the object that changed for the resolver's trace output.</summary>
    public class InfoFormatter
    {
        public string Describe(DependencyInfo depInfo, object parameter)
        {
            // Ignored parameters give only the rule name.
            if (IgnoreType(parameter))
            {
                return depInfo.Name;
            }
            // With the default overrides, rule "Limits" and parameter 5 give "Limits []
            // Int32=<NULL>".
            return string.Format("{0} [{1}] {2}={3}", depInfo.Name, GetDictName(depInfo),
                GetParamKey(depInfo, parameter), GetParamValue(depInfo, parameter));
        }

        protected virtual string GetDictName(DependencyInfo depInfo)
        {
            return string.Empty;
        }

        protected virtual string GetParamKey(DependencyInfo depInfo, object parameter)
        {
            return parameter == null ? "<NULL>" : parameter.GetType().Name;
        }

        protected virtual string GetParamValue(DependencyInfo depInfo, object parameter)
        {
            return "<NULL>";
        }

        public virtual bool IgnoreType(object param)
        {
            return false;
        }
    }
}
