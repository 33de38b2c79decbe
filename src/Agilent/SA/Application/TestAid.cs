/*
 * Counts how often named calls are reported, grouped by the simple name of the assembly that made
 * the report, and turns the counts into a text summary. RegisterMethodCall adds a new entry or
 * bumps an existing one and then raises MethodRegistered. GetCalledInfo looks up one entry for the
 * calling assembly, and GetMessages formats every entry. All three share one static table and take
 * the same lock, so reports from several threads are serialized.
 */
using System;
using System.Collections;
using System.Text;
using System.Reflection;


namespace Agilent.SA.Application
{
    public class TestAid
    {

        /// <summary>
        /// Raised after each registration with the updated CalledInfo as the sender, boxed, and
        /// empty args; handlers run while myLock is still held.
        /// </summary>
        public static event System.EventHandler MethodRegistered;

        public struct CalledInfo
        {
            string mAssemName;
            string mMethod;
            int mHitCount;

            public CalledInfo(string msg, string assemName)
            {
                mAssemName = assemName;
                mMethod = msg;
                // A null message gives a hit count of 0, which is how GetCalledInfo returns a "not
                // found" entry instead of null.
                mHitCount = msg == null ? 0 : 1;
            }

            public string AssemblyName
            {
                get
                {
                    return mAssemName;
                }
            }

            public int HitCount
            {
                get
                {
                    return mHitCount;
                }

                set
                {
                    mHitCount = value;
                }
            }

            public String Method
            {
                get
                {
                    return mMethod;
                }
            }
        }

        /// <summary>
        /// Maps an assembly's simple name to an ArrayList of CalledInfo values in
        /// first-registration order; only read or written under myLock.
        /// </summary>
        static Hashtable mCalledAssem = new Hashtable();
        static StringBuilder mSb = new StringBuilder();
        static object myLock = new object();

        public static void RegisterMethodCall(string msg)
        {
            lock(myLock)
            {
                // GetCallingAssembly resolves to the assembly whose code called
                // RegisterMethodCall, so two assemblies reporting the same message are counted
                // separately.
                string assName = System.Reflection.Assembly.GetCallingAssembly().GetName().Name;
                if (!mCalledAssem.Contains(assName))
                {
                    ArrayList calledMethods = new ArrayList();
                    CalledInfo info = new CalledInfo(msg, assName);
                    calledMethods.Add(info);

                    mCalledAssem.Add(assName, calledMethods);

                    if (MethodRegistered != null)
                    {
                        MethodRegistered(info, EventArgs.Empty);
                    }
                }
                else
                {
                    ArrayList calledMethods = (ArrayList)mCalledAssem[assName];
                    for (int i = 0; i < calledMethods.Count; i++)
                    {
                        // Unboxing from the ArrayList gives a copy of the struct, so the
                        // incremented copy must be stored back at index i or the new count is
                        // lost.
                        CalledInfo info = (CalledInfo)calledMethods[i];
                        if (msg.Equals(info.Method))
                        {
                            info.HitCount++;
                            calledMethods[i] = info;

                            if (MethodRegistered != null)
                            {
                                MethodRegistered(info, EventArgs.Empty);
                            }

                            return;
                        }
                    }
                    // Reached only when no existing entry matches, so each message appears at most
                    // once per assembly and starts at a count of 1.
                    CalledInfo ci = new CalledInfo(msg, assName);
                    calledMethods.Add(ci);

                    if (MethodRegistered != null)
                    {
                        MethodRegistered(ci, EventArgs.Empty);
                    }
                }
            }
        }

        public static string GetMessages()
        {
            lock(myLock)
            {
                StringBuilder msg = new StringBuilder();
                // Hashtable enumeration order is not defined, so the order of assembly sections
                // can vary; entries inside a section keep insertion order, e.g. "#### Foo.dll
                // ####\n\nStart called : 3 times\n".
                foreach (string key in mCalledAssem.Keys)
                {
                    msg.Append("#### ");
                    msg.Append(key + ".dll");
                    msg.Append(" ####\n\n");

                    ArrayList calledMethods = (ArrayList)mCalledAssem[key];
                    for (int i = 0; i < calledMethods.Count; i++)
                    {
                        msg.Append(((CalledInfo)calledMethods[i]).Method + " called : ");
                        msg.Append(((CalledInfo)calledMethods[i]).HitCount + " times\n");
                    }
                }

                return msg.ToString();
            }
        }

        public static CalledInfo GetCalledInfo(string methodName)
        {

            // Read before taking the lock, so the lookup uses the assembly that called
            // GetCalledInfo, not RegisterMethodCall.
            string assName = System.Reflection.Assembly.GetCallingAssembly().GetName().Name;
            lock(myLock)
            {
                if (!mCalledAssem.Contains(assName))
                {
                    return new CalledInfo(null, assName);
                }

                ArrayList calledMethods = (ArrayList)mCalledAssem[assName];
                for (int i = 0; i < calledMethods.Count; i++)
                {
                    CalledInfo info = (CalledInfo)calledMethods[i];
                    if (methodName.Equals(info.Method))
                    {
                        return info;
                    }
                }
                // An unmatched name returns a HitCount of 0 and a null Method rather than failing.
                return new CalledInfo(null, assName);
            }

        }

    }
}
