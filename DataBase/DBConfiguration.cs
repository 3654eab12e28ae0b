using System;
using System.IO;
using System.Xml;
using System.Security.Cryptography;
namespace DataBase
{
    /// <summary>
    /// Helper class for specifying the configuration information for a given server connection type.
    /// </summary>
    internal class DBConfiguration
    {
        /// <summary>
        /// Protected string to contain the host name or IP address for the given server.
        /// </summary>
        private string sHost = "";
        /// <summary>
        /// Protected string to contain the name of the database to be changed to post connection.
        /// </summary>
        private string sDefaultDB = "";
        /// <summary>
        /// Protected string to contain the username of the query user.
        /// </summary>
        private string sUserName = "";
        /// <summary>
        /// Protected string to contain the password of the query user.
        /// </summary>
        private string sPassword = "";
        /// <summary>
        /// Protected string to contain the output directory for query logging.
        /// </summary>
        private string sLogLocation = "";
        /// <summary>
        /// Protected string to contain the server type.
        /// </summary>
        private string dbtType = "";
        /// <summary>
        /// Protected string to contain fully customized connection string if available.
        /// </summary>
        private string sConnectionString = "";
        /// <summary>
        /// Protected string to contain alpha name for server connection.
        /// </summary>
        private string sServer = "";
        /// <summary>
        /// Protected bool value determining whether this connection type should ever be enabled.
        /// </summary>
        private bool bActive = false;
        /// <summary>
        /// Private value to determine what type of queries should be logged by this config.
        /// </summary>
        private DBQueryType qtQuery = DBQueryType.Unknown;

        /// <summary>
        /// Constructor to initialize the configuration structure and process an xml configuration file.
        /// </summary>
        /// <param name="Server">The alpha name of the server connection to be loaded.</param>
        /// <param name="Environment">The config environment section to be processed.</param>
        /// <param name="Path">The path for the configuration file.</param>
        public DBConfiguration(string Server, string Environment, string Path)
        {
            // Stored before the file is read, so the value is set even if a later step throws.
            sServer = Server;
            XmlDocument Doc = new XmlDocument();
            // With no resolver, external DTDs and entities are not fetched while the file is
            // loaded.
            Doc.XmlResolver = null;
            try
            {
                // The file name is always DBConfig.xml inside the given directory. A path such as
                // "C:\cfg" becomes "C:\cfg\DBConfig.xml".
                if (!Path.EndsWith("\\"))
                {
                    Path += "\\";
                }
                Doc.Load(Path + "DBConfig.xml");
            }
            catch (Exception ex) when (ex is XmlException || ex is IOException)
            {
                // A file that is not valid XML and a missing file or folder are both wrapped.
                throw new DBConnectException("Configuration file not found", ex);
            }

            string sEnvironment = "";

            // "default" in any letter case is replaced by the DefaultEnvironment value from the
            // file; any other name must match EnvironmentName exactly, case included.
            if (Environment.ToLower() == "default")
            {
                sEnvironment = Doc.SelectSingleNode("DBConfig/DefaultEnvironment").InnerText;
            }
            else
            {
                sEnvironment = Environment;
            }
            XmlNodeList nlEnvironments = Doc.SelectNodes("DBConfig/Environments/Environment");

            if (nlEnvironments == null || nlEnvironments.Count == 0)
            {
                throw new DBConnectException("XML configuration file did not contain valid environment information");
            }
            XmlNode xnEnviron = null;
            foreach (XmlNode xn in nlEnvironments)
            {
                // The first matching environment wins. An Environment element without
                // EnvironmentName throws a NullReferenceException here.
                if (xn.SelectSingleNode("EnvironmentName").InnerText == sEnvironment)
                {
                    // Found the node
                    xnEnviron = xn;
                    break;
                }
            }
            if (xnEnviron == null)
            {
                throw new DBConnectException("Environment [" + sEnvironment + "] not deffined in the configuration file");
            }

            XmlNode nConfig = null;
            XmlNodeList nlConfigs = xnEnviron.SelectNodes("ServerList/Server");
            // Without a break, the last Server element with a matching name wins when names
            // repeat.
            foreach (XmlNode xn in nlConfigs)
            {
                if (xn.SelectSingleNode("ServerName").InnerText == Server.ToString())
                {
                    nConfig = xn;
                }
            }
            if (nConfig == null)
            {
                throw new DBConnectException("Unable to find server " + Server);
            }

            // Found the node
            sHost = nConfig.SelectSingleNode("Host").InnerText;

            // These elements are required. If one is missing, SelectSingleNode returns null and
            // the InnerText access throws.
            sDefaultDB = nConfig.SelectSingleNode("DefaultDatabase").InnerText;
            sUserName = nConfig.SelectSingleNode("UserName").InnerText;
            sPassword = nConfig.SelectSingleNode("UserPassword").InnerText;
            // Convert.ToBoolean accepts only "True" or "False" in any case; any other text throws
            // a FormatException.
            bActive = Convert.ToBoolean(nConfig.SelectSingleNode("Active").InnerText);
            XmlNode xnConnString = nConfig.SelectSingleNode("ConnectionString");
            // ConnectionString is optional and stays "" when the element is absent.
            if (xnConnString != null) sConnectionString = xnConnString.InnerText;
            dbtType = nConfig.SelectSingleNode("ProviderType").InnerText;

            XmlNode nLog = nConfig.SelectSingleNode("Logging");
            if (nLog != null)
            {
                sLogLocation = nLog.InnerText;
                // A Logging element with no LoggingType, or an empty one, logs AllUpdates.
                qtQuery = DBQueryType.AllUpdates;
                if (nLog.Attributes["LoggingType"] != null && !string.IsNullOrEmpty(nLog.Attributes["LoggingType"].InnerText))
                {
                    qtQuery = DBQueryType.Unknown;
                    // The values are OR-ed flags separated by '|'. "select|ins" logs Select and
                    // Insert, and unrecognised names add nothing.
                    string[] query = nLog.Attributes["LoggingType"].InnerText.Split('|');
                    foreach (string s in query)
                    {
                        qtQuery |= StringToQueryType(s);
                    }
                }
            }
        }

        /// <summary>
        /// Configuration constructor for building a configuration without the use of an xml file.
        /// </summary>
        /// <param name="ServerType">The connection type.</param>
        /// <param name="Server">The alpha server name.</param>
        /// <param name="Host">The host address or name.</param>
        /// <param name="Database">The database name.</param>
        /// <param name="Username">The query username.</param>
        /// <param name="Password">The query user password.</param>
        public DBConfiguration(string ServerType, string Server, string Host, string Database, string Username, string Password)
        {
            // This path never reads the file, so Active stays false, ConnectionString stays "",
            // and QueryType stays Unknown.
            dbtType = ServerType;
            sServer = Server;
            sHost = Host;
            sDefaultDB = Database;
            sUserName = Username;
            sPassword = Password;
        }

        /// <summary>
        /// Internal method to convert and string to its DBQueryType equivalent.
        /// </summary>
        private DBQueryType StringToQueryType(string QueryString)
        {
            // Matching ignores case and surrounding spaces, and each short alias maps to the same
            // flag as its full name.
            switch (QueryString.ToLower().Trim())
            {
                case "select":
                case "sel":
                    {
                        return DBQueryType.Select;
                    }
                case "describe":
                case "desc":
                    {
                        return DBQueryType.Describe;
                    }
                case "show":
                    {
                        return DBQueryType.Show;
                    }
                case "explain":
                case "exp":
                    {
                        return DBQueryType.Explain;
                    }
                case "insert":
                case "ins":
                    {
                        return DBQueryType.Insert;
                    }
                case "update":
                case "upd":
                    {
                        return DBQueryType.Update;
                    }
                case "delete":
                case "del":
                    {
                        return DBQueryType.Delete;
                    }
                case "lock":
                    {
                        return DBQueryType.Lock;
                    }
                case "unlock":
                    {
                        return DBQueryType.Unlock;
                    }
                case "replace":
                    {
                        return DBQueryType.Replace;
                    }
                case "storedprocedure":
                case "sp":
                    {
                        return DBQueryType.StoredProcedure;
                    }
                case "allselects":
                    {
                        return DBQueryType.AllSelects;
                    }
                case "allupdates":
                    {
                        return DBQueryType.AllUpdates;
                    }
                case "alltypes":
                case "all":
                    {
                        return DBQueryType.AllTypes;
                    }
                default:
                    {
                        return DBQueryType.Unknown;
                    }
            }
        }

        /// <summary>
        /// Property with the database connection string.
        /// </summary>
        public string ConnectionString
        {
            get
            {
                return sConnectionString;
            }
        }

        /// <summary>
        /// Property with the host value.
        /// </summary>
        public string Host
        {
            get
            {
                return sHost;
            }
        }

        /// <summary>
        /// Property with the default database.
        /// </summary>
        public string DefaultDatabase
        {
            get
            {
                return sDefaultDB;
            }
        }

        /// <summary>
        /// Property with the query username.
        /// </summary>
        public string Username
        {
            get
            {
                return sUserName;
            }
        }

        /// <summary>
        /// Property with the query user password.
        /// </summary>
        public string Password
        {
            get
            {
                return sPassword;
            }
        }

        /// <summary>
        /// Property with the server type.
        /// </summary>
        public string Type
        {
            get
            {
                return dbtType;
            }
        }

        /// <summary>
        /// Property with the active value for this configuration.
        /// </summary>
        public bool Active
        {
            get
            {
                return bActive;
            }
        }

        /// <summary>
        /// Property with the output directory for query logs.
        /// </summary>
        public string LogLocation
        {
            get
            {
                return sLogLocation;
            }
        }

        /// <summary>
        /// Property with the alpha server value.
        /// </summary>
        public string Server
        {
            get
            {
                return sServer;
            }
        }

        /// <summary>
        /// Property with the query types that should be logged.
        /// </summary>
        public DBQueryType QueryType
        {
            get
            {
                return qtQuery;
            }
        }
    }
}
