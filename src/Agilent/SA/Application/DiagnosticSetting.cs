using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Configuration;
using System.Reflection;

namespace Agilent.SA.Application
{
    /// <summary>
    /// Class designed to read data set by the installer from the CFG file
    /// data set will be in this format 
    /// <assemblySettings>
    ///		<add key="CFGnumber" value="1KB1F00055-1B334"/>
    ///		<add key="VersionNumber" value="B.01.00"/>	//this must always be there, it is initialized and stored as part of the app constructor
    ///		<add key="BuildDate" value="2010-02-06.23_00"/>
    ///		<add key="ESPinstalled" value="true"/>
    ///		<add key="TinySAinstalled" value="true"/>
    ///		<add key="N901xA-130" value="false"/>
    ///	</assemblySettings>
    /// </summary>
    public class AssemblySettings
    {
        /// <summary>
        /// Can be null after the file-path constructor when the file cannot be read; the indexer
        /// guards against that.
        /// </summary>
        private IDictionary settings;

        /// <summary>
        /// Reads the config of the assembly whose code calls this constructor, not this assembly's
        /// own.
        /// </summary>
        public AssemblySettings()
            : this(Assembly.GetCallingAssembly())
        { }

        public AssemblySettings(string cfgFile)
        {
            //manditory inforamtion
            settings = GetConfig(cfgFile);
        }

        public AssemblySettings(System.Reflection.Assembly asm)
        {
            //manditory inforamtion
            settings = GetConfig(asm);
            // Never left null here, so the version entry below can always be stored.
            if (settings == null)
            {
                settings = new Hashtable();
            }

            // Always set, and written after the file is read, so it overrides any
            // ApplicationVersion entry in the config.
            settings["ApplicationVersion"] = asm.GetName().Version.ToString();
        }

        public string this[string key]
        {
            get
            {
                string value = null;

                if (settings != null)
                {                  
                    value = settings[key] as string;
                }

                // A missing key, a non-string value or an unread file all give "" rather than
                // null.
                return value == null ? "" : value;
            }
        }

        public bool TryGetInt(string key, out int value)
        {
            return int.TryParse(this[key], out value);
        }

        public bool TryGetLong(string key, out long value)
        {
            return long.TryParse(this[key], out value);
        }
        /// <summary>
        /// Returns 0 when the key is missing or not a valid number, since TryParse sets the out
        /// value to 0 on failure; use TryGetInt to tell that apart from a stored 0.
        /// </summary>
        public int GetInt(string key)
        {
            int value;
            TryGetInt(key, out value);
            return value;
        }        

        public long GetLong(string key)
        {
            long value;
            TryGetLong(key, out value);
            return value;
        }        

        /// <summary>
        /// StartupParameters are stored in .config of the Application
        /// </summary>
        public static IDictionary GetConfig()
        {
            return GetConfig(Assembly.GetCallingAssembly());
        }
        
        /// <summary>
        ///  StartupParameters are stored in .config of the Application
        ///  When an app is built, the config file is not generated, they are generated at installation time
        /// </summary>
        public static System.Collections.IDictionary GetConfig(System.Reflection.Assembly asm)
        {
            IDictionary result = null;
            // Any failure, such as a missing file or malformed XML, is swallowed and the method
            // returns null instead of throwing.
            try
            {
                String strCodeBase = asm.CodeBase + ".config";
                
                //Xml
                XmlDocument doc = new XmlDocument();
                using (XmlTextReader xReader = new XmlTextReader(strCodeBase))
                {
                    // A DOCTYPE in the file makes Load throw, which ends in the catch and a null
                    // result.
                    xReader.DtdProcessing = DtdProcessing.Prohibit;
                    doc.Load(xReader);
                }

                //Find our section by name
                XmlNodeList nodeList = doc.GetElementsByTagName("assemblySettings");
                foreach (XmlNode node in nodeList)
                {
                    if (node.LocalName == "assemblySettings")
                    {
                        DictionarySectionHandler handler = new DictionarySectionHandler();
                        result = (IDictionary)handler.Create(null, null, node);
                        // Only the first matching section is read; later ones are ignored.
                        break;
                    }
                }
            }
            catch
            {
                //can come from reading the file, the calling assembly may not have the data.
            }

            return result;
        }

        public static System.Collections.IDictionary GetConfig(string cfgFile)
        {
            return GetConfig(cfgFile,"assemblySettings");
        }

        public static System.Collections.IDictionary GetConfig(string cfgFile,string configSection)
        {
            IDictionary result = null;
            try
            {
                //Xml
                XmlDocument doc = new XmlDocument();
                using (XmlTextReader xReader = new XmlTextReader(cfgFile))
                {
                    xReader.DtdProcessing = DtdProcessing.Prohibit;
                    doc.Load(xReader);
                }

                //Find our section by name
                XmlNodeList nodeList = doc.GetElementsByTagName(configSection);
                foreach (XmlNode node in nodeList)
                {
                    if (node.LocalName == configSection)
                    {
                        DictionarySectionHandler handler = new DictionarySectionHandler();
                        result = (IDictionary)handler.Create(null, null, node);
                        break;
                    }
                }
            }
            catch
            {
                //can come from reading the file, the calling assembly may not have the data.
            }

            return result;
        }
    }
}
