// Stand-in for the instrument's user-interface components (Agilent.SA.Components): the container form, whose
// login dialog here asks for the user and the code on the console.
using System;

using Agilent.SA.IACUI;

namespace Agilent.SA.Components
{
    /// <summary>The instrument's main form.</summary>
    public interface IContainerForm
    {
        /// <summary>Shows the login dialog; true when the user logged in.</summary>
        bool ShowLogin();
    }

    public class ConsoleContainerForm : IContainerForm
    {
        public bool ShowLogin()
        {
            Console.Error.Write("Login user: ");
            string user = Console.ReadLine();
            Console.Error.Write("Code: ");
            string code = Console.ReadLine();
            return Account.ValidateUser(user, code);
        }
    }
}
