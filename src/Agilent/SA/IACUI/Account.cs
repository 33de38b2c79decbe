using System.Windows.Forms;
using Agilent.SA.InstInterfaces;
using Agilent.SA.Utils;
using System.Collections;
using System;
using Agilent.SA.Components;
using Agilent.SA.Application;
using Agilent.SA.Instrument.Shared;

namespace Agilent.SA.IACUI

{
    /// <summary>
    /// Account object, static...
    /// 
    /// Authorize is true if user is in Factory or service mode
    /// 
    /// </summary>

    public class Account
    {
        //
        // True if currently authorized
        //
        static bool _loggedIn = false;

        private class ServiceAccess
        {
            const string UserInstrument = "instrument";

            static Hashtable _userData;

            static ServiceAccess()
            {
                // Add throws on a duplicate key, which would fail type initialization, so every
                // user name must be unique.
                _userData = new Hashtable();
                _userData.Add("saservice", "<service-code>");
                _userData.Add("advanceduser", "<user-code>");
                _userData.Add(UserInstrument, "<user-code>");
                _userData.Add("administrator", "<user-code>");
                _userData.Add("agilentonly", "<user-code>");
                _userData.Add("fieldtech", "<user-code>");
            }
            //
            // Find user
            //
            public static bool Find(string user, string code)
            {
                // Missing user or code never authorizes.
                if (user == null || code == null)
                {
                    return false;
                }
                // Keys are looked up lowercased, so table keys must be lowercase.
                if (_userData.ContainsKey(user.ToLower()))
                {
                    string codeFromTable = _userData[user.ToLower()] as string;
                    // Codes are lowercased before comparing, so stored codes must be lowercase to
                    // ever match; the comparison is ordinal-insensitive only through that
                    // lowering.
                    if (code.ToLower().CompareTo(codeFromTable) == 0)
                    {
                        return true;
                    }
                }
                else if (Account.IsAgilent)
                {
                    string codeFromTable = _userData[UserInstrument] as string;
                    if (code.ToLower().CompareTo(codeFromTable) == 0)
                    {
                        return true;
                    }
                }
                return false;
            }
        }
        
        public static bool Authorize // external
        {
            get
            {
                return AuthorizeInternal;
            }
        }

        /// <summary>
        /// Depends only on factory or service mode; a successful login does not make this true.
        /// </summary>
        internal static bool AuthorizeInternal // internal
        {
            get
            {
                //always authorize if we are in Factory or Service mode
                //
                if (AccountUtils.IsFactory || AccountUtils.IsService)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// True if  Admin only features are allowed
        /// </summary>
        public static bool IsAgilent
        {
            get
            {
                return AccountUtils.IsAgilent;
            }
        }

        /// <summary>
        /// True if in factory mode
        /// </summary>
        public static bool IsFactory
        {
            get
            {
                return AccountUtils.IsFactory;
            }
        }

        public static bool AuthorizeWithLogin
        {
            get
            {
                // Once a login succeeds, it is not asked for again until ValidateUser fails.
                if (AccountUtils.IsFactory || _loggedIn || AccountUtils.IsAgilent)
                {
                    return true;
                }
                else
                {
                    
                    // With an empty user name no login prompt is shown and the result is false.
                    if (AccountUtils.UserName.Length > 0)
                    {
                        IContainerForm container = InstrumentServiceProvider.GetService<IContainerForm>();
                        if (container != null)
                        {
                            // A refused or cancelled login clears any earlier authorization.
                            _loggedIn = container.ShowLogin();
                            return _loggedIn;
                        }
                        else return false;
                    }
                }
                return false;
            }
        }
        /// <summary>
        /// Is authorized flag
        /// </summary>
        public static bool IsAuthorized
        {
            get
            {
                return _loggedIn;
            }
        }

        /// <summary>
        /// Validates the user credentials and sets the authorized flag
        /// </summary>
        public static bool ValidateUser(string user, string code)
        {
            // Each call replaces the flag, so a failed attempt logs the user out.
            _loggedIn = ServiceAccess.Find(user, code);
            return _loggedIn;
        }
    }

    /// <summary>
    /// Used to manage events that are relavent to the event log.
    /// </summary>
    public class LxiEventLogEvents
    {
        #region Event "Properties"

        /// <summary>
        /// Triggers the code to clear the event log.
        /// </summary>
        public static event EventHandler ClearEventLog;

        /// <summary>
        /// Triggered when any form that has a graph on it becomes the active form thus making the event log associated with the
        /// graph become the active event log.
        /// </summary>
        public static event EventHandler ActiveFunctionSelected;

        /// <summary>
        /// Triggered when the Event log gets focus
        /// </summary>
        public static event EventHandler LogFocused;

        #endregion

        #region Firers

        /// <summary>
        /// Triggers the code to clear the event log.
        /// </summary>
        public static void RaiseEventLogClear()
        {
            // Handlers get a null sender and null arguments; with no subscribers nothing happens.
            if (ClearEventLog != null)
                ClearEventLog(null, null);
        }
        /// <summary>
        /// Raises the ActiveFunctionSelected event.
        /// </summary>
        public static void RaiseActiveFunction()
        {
            if (ActiveFunctionSelected != null)
                ActiveFunctionSelected(null, null);
        }
        /// <summary>
        /// Raises the LogFocused event.
        /// </summary>
        public static void RaiseLogFocused()
        {
            if (LogFocused != null)
                LogFocused(null, null);
        }
        #endregion

    }// class
}
