using System;

namespace DataBase
{
    /// <summary>
    /// Static entry point that hands a program a connected DBCommon object, and the settings the
    /// database objects read.
    /// </summary>
    public static class DBProvider
    {
        /// <summary>
        /// Property determining whether objects for the same server share one connection buffer.
        /// </summary>
        public static bool Singleton { get; set; } = false;
        /// <summary>
        /// Property determining whether auto queries find rows by the primary key parameters.
        /// </summary>
        public static bool AutoDiscoverSearchKeys { get; set; } = true;
        /// <summary>
        /// Property determining whether built connection strings ask for pooling.
        /// </summary>
        public static bool PoolConnections { get; set; } = true;
        /// <summary>
        /// Property with the connection timeout, in seconds, for built connection strings.
        /// </summary>
        public static int ConnectionTimeOut { get; set; } = 15;
        /// <summary>
        /// Property with the ODBC driver name for built connection strings.
        /// </summary>
        public static string Provider { get; set; } = "";
        /// <summary>
        /// Property with the ODBC Extensions value for built connection strings.
        /// </summary>
        public static string Extensions { get; set; } = "";
        /// <summary>
        /// Property determining whether built ODBC connection strings carry the security, pooling
        /// and timeout options.
        /// </summary>
        public static bool AdvancedConnectionOptions { get; set; } = false;
        /// <summary>
        /// Property with the ODBC Persist Security Info option.
        /// </summary>
        public static bool PersistSecurity { get; set; } = false;
        /// <summary>
        /// Property with the ODBC Integrated Security option.
        /// </summary>
        public static bool IntegratedSecurity { get; set; } = false;

        /// <summary>
        /// Method to create a connected database object from the server entry in DBConfig.xml.
        /// </summary>
        /// <param name="Server">The alpha name of the server connection to be loaded.</param>
        /// <param name="Environment">The config environment section, or "default".</param>
        /// <param name="Path">The directory holding DBConfig.xml.</param>
        /// <exception cref="DBConnectException">The configuration is invalid, the server is inactive or the connection failed.</exception>
        public static DBCommon GetDBObject(string Server, string Environment, string Path)
        {
            DBConfiguration Config = new DBConfiguration(Server, Environment, Path);
            if (!Config.Active)
            {
                throw new DBConnectException("Server " + Server + " is not active", null, DBError.InactiveServer);
            }
            DBCommon retVal = GetDBObject(Config);
            if (Config.LogLocation != "")
            {
                retVal.AddLogger(Config.LogLocation + (Config.LogLocation.EndsWith("\\") ? "" : "\\") + Server + ".log", Config.QueryType);
            }
            return retVal;
        }

        /// <summary>
        /// Method to create a connected database object from the given values.
        /// </summary>
        /// <param name="ServerType">The connection type, "MySql" or "ODBC".</param>
        /// <param name="Server">The alpha server name.</param>
        /// <param name="Host">The host address or name.</param>
        /// <param name="Database">The database name.</param>
        /// <param name="Username">The query username.</param>
        /// <param name="Password">The query user password.</param>
        /// <exception cref="DBConnectException">The type is unknown or the connection failed.</exception>
        public static DBCommon GetDBObject(string ServerType, string Server, string Host, string Database, string Username, string Password)
        {
            return GetDBObject(new DBConfiguration(ServerType, Server, Host, Database, Username, Password));
        }

        /// <summary>
        /// Internal method to create the provider specific object and connect it.
        /// </summary>
        private static DBCommon GetDBObject(DBConfiguration Config)
        {
            DBCommon retVal = null;
            switch (Config.Type.ToLower())
            {
                case "mysql":
                    {
                        retVal = new DBMySql();
                        break;
                    }
                case "odbc":
                    {
                        retVal = new DBOdbc();
                        break;
                    }
                default:
                    {
                        throw new DBConnectException("Unknown provider type " + Config.Type);
                    }
            }
            try
            {
                retVal.Connect(Config);
            }
            catch (Exception ex)
            {
                DBConnectException dbce = new DBConnectException("Unable to connect to server " + Config.Server, ex);
                dbce.SetDBServer(Config.Server);
                dbce.SetHost(Config.Host);
                dbce.SetUsername(Config.Username);
                dbce.SetPassword(Config.Password);
                throw dbce;
            }
            return retVal;
        }
    }
}
