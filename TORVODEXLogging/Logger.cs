using System;
using System.Collections;
using System.Net.Mail;
using System.IO;
using System.Diagnostics;
using System.Threading;
using System.Text;

namespace TORVODEX.Logging
{
    /// <summary>
    /// The buckets to place a log entry. These should be set with an '|' when defining the criteria that the logging object
    /// will log to.
    /// </summary>
    [Flags]
    public enum LogBucket { LogInfo = 0x00000002, LogDebug = 0x00000004, LogWarning = 0x00000008, LogCritical = 0x00000010 };

    /// <summary>
    /// The base logging class. This class will provide the basic variables needed by
    /// all of the logging facilities in the library
    /// </summary>
    public abstract class Logger
    {
        #region Members

        /// <summary>
        /// Default bucket is LogInfo, the lowest flag value, so a logger left at the default
        /// receives every single-bucket message through CompositeLogger.
        /// </summary>
        protected string sLogName = "";
        protected SortedList slConfiguration = null;
        protected string sLogIdentity = "";
        protected LogBucket iLevel = LogBucket.LogInfo;
        protected bool Disposed = false;
        /// <summary>
        /// Each instance gets its own Mutex. CompositeLogger relies on it so that its list changes
        /// and its log calls do not overlap on this instance.
        /// </summary>
        protected Mutex mWait = null;

        #endregion

        #region Constructors

        /// <summary>
        /// Operator new - create and instance of the logging class.
        /// </summary>
        public Logger()
        {
            mWait = new Mutex();
        }

        /// <summary>
        /// Operator new - create and instance of the logging class.
        /// </summary>
        /// <param name="LogName">The name of the log. This should be defined as appropriate by
        /// the individual loggers. All identify where to send the log message.</param>
        /// <param name="LogIdent">String that identifies the logger instance. This could be the
        /// sender of the message, or a unique entity for the logger object.</param>
        public Logger(string LogName, string LogIdent)
        {
            sLogName = LogName;
            sLogIdentity = LogIdent;
            mWait = new Mutex();
        }

        /// <summary>
        /// Operator new - create an instance of the logger object.
        /// </summary>
        /// <param name="LogName">The name of the log. This should be defined as appropriate by
        /// the individual loggers. All identify where to send the log message.</param>
        /// <param name="LogIdent">String that identifies the logger instance. This could be the
        /// sender of the message, or a unique entity for the logger object.</param>
        /// <param name="Configuration">Configuration information required by the logger instance.
        /// </param>
        public Logger(string LogName, string LogIdent, SortedList Configuration)
        {
            sLogName = LogName;
            sLogIdentity = LogIdent;
            slConfiguration = Configuration;
            mWait = new Mutex();
        }
        
        /// <summary>
        /// Operator new - create an instance of the logger object.
        /// </summary>
        /// <param name="LogName">The name of the log. This should be defined as appropriate by
        /// the individual loggers. All identify where to send the log message.</param>
        /// <param name="LogIdent">String that identifies the logger instance. This could be the
        /// sender of the message, or a unique entity for the logger object.</param>
        /// <param name="Configuration">Configuration information required by the logger instance.
        /// </param>
        /// <param name="Level">The bucket to place messages on this logger instance.</param>
        public Logger(string LogName, string LogIdent, SortedList Configuration, LogBucket Level)
        {
            sLogName = LogName;
            sLogIdentity = LogIdent;
            slConfiguration = Configuration;
            iLevel = Level;
            mWait = new Mutex();
        }
        #endregion

        #region Accessor methods


        public LogBucket Level
        {
            get { return iLevel; }
            set { iLevel = value; }
        }

        public string LogName { get { return sLogName; } }
        public string Identity { get { return sLogIdentity; } }

        #endregion

        #region Virtual and Base methods
        /// <summary>
        /// Sends a message to the logger at the specified log bucket.
        /// </summary>
        /// <param name="Message">The message to send to the log</param>
        /// <param name="Level">The log bucket for this message, relating to priority.</param>
        public abstract void Log(string Message, LogBucket Level);
        /// <summary>
        /// Sends a message to the logger at the Level of the logger instance.
        /// </summary>
        /// <param name="Message">The message to send to the log</param>
        public abstract void Log(string Message);
        /// <summary>
        /// Appends information to the message to give a fuller description of
        /// what occurred for the log.
        /// </summary>
        /// <param name="sMessage">The message to append to.</param>
        /// <param name="Level">The log bucket listed for this message.</param>
        /// <returns>String containing the fully qualified message, ready
        /// to be entered into the log.</returns>
        protected string FormatMessage(string sMessage, LogBucket Level)
        {
            // Builds "<long date> <long time> [<tag>] <identity> <message>". Level must be a
            // single bucket, because GetLogLevelString throws for combined flags such as
            // LogWarning|LogCritical.
            return DateTime.Now.ToLongDateString() + " " + DateTime.Now.ToLongTimeString()
                + " [" + GetLogLevelString(Level) + "] " + sLogIdentity + " " + sMessage;
        }

        /// <summary>
        /// Gets a human readable tag for the supplied log level.
        /// </summary>
        /// <param name="Level">The level to get the type of.</param>
        /// <returns></returns>
        protected string GetLogLevelString(LogBucket Level)
        {
            string strg = "";

            // A combined value like LogInfo|LogDebug (6) matches no case and throws
            // ArgumentOutOfRangeException.
            switch (Level)
            {
                case LogBucket.LogInfo:
                    strg = "Informational";
                break;
                case LogBucket.LogDebug:
                    strg = "Debug";
                    break;
                case LogBucket.LogWarning:
                    strg = "Warning";
                    break;
                case LogBucket.LogCritical:
                    strg = "Critical";
                    break;
                default:
                throw new ArgumentOutOfRangeException("Level", Level, "Invalid log level");

            }

            return strg;
        }


        /// <summary>
        /// Returns the given type specified in the string.
        /// </summary>
        /// <param name="LogType">The logging class type.</param>
        /// <returns>Returns the class type.</returns>
        protected Type GetLoggerTypeFromString(string LogType)
        {
            Type objType = null;
            
            // The names here must match the ones AppendLogger accepts, or RemoveChild could not
            // find loggers created by AddChild. Matching ignores case.
            switch (LogType.ToLower())
            {
                // Type.GetType with a namespace-qualified name and no assembly name resolves
                // against the calling assembly and mscorlib. These types are declared in this
                // assembly.
                case "file": objType = Type.GetType("TORVODEX.Logging.FileLogger");
                    break;
                case "email": objType = Type.GetType("TORVODEX.Logging.EmailLogger");
                    break;
                case "emailqueue": objType = Type.GetType("TORVODEX.Logging.EmailQueueLogger");
                    break;
                case "xml": objType = Type.GetType("TORVODEX.Logging.XmlLogger");
                    break;
                case "event": objType = Type.GetType("TORVODEX.Logging.EventLogger");
                    break;
            default:
                    throw new ArgumentOutOfRangeException("LogType");
            }

            return objType;
        }
        #endregion
        #region Overridden methods

        /// <summary>
        /// Two loggers are equal when they have the same concrete type, LogName and identity.
        /// AppendLogger uses this to share one instance between composites that ask for the same
        /// log.
        /// </summary>
        public override bool Equals(object Obj)
        {
            Logger objLog = null;

            if (Obj is Logger)
            {
                objLog = (Logger)Obj;

                if (objLog.LogName == sLogName && objLog.GetType() == this.GetType() 
                    && objLog.sLogIdentity == sLogIdentity)
                {
                    return true;
                }

            }

            return false;
        }
        #endregion

    }

    /// <summary>
    /// Built into the mail sub system for the dot net framework, this class will send log
    /// messages as email. Email will be sent upon destruction of the object.
    /// </summary>
    public class EmailLogger : Logger
    {
        protected MailMessage Message = null;
        protected string sSmtpServer = "";

        /// <summary>
        /// Builds an instance of the EmailLogger. This instance will use the SMTP server
        /// defined in the configuration to send the message. It will send an email to
        /// each address defined as LogName. LogName should be a comma separated list of
        /// email addresses.
        /// </summary>
        /// <param name="LogName"></param>
        /// <param name="LogIdent"></param>
        /// <param name="Configuration"></param>
        public EmailLogger(string LogName, string LogIdent, SortedList Configuration, LogBucket Level)
            : base(LogName, LogIdent, Configuration, Level)
        {
            // The body starts empty and each Log call appends one line. Nothing is sent until the
            // finalizer runs.
            Message = new MailMessage();

            this.iLevel = Level;

            Message.To.Add(LogName);
            Message.Subject = "Unknown Error";
            Message.IsBodyHtml = false;

            // Configuration must not be null: every lookup here indexes it. A missing key gives
            // null and the default is kept.
            if (Configuration["from"] is string && ((string)Configuration["from"]) != "")
            {
                Message.From = new MailAddress((string)Configuration["from"]);
            }
            else
            {
                Message.From = new MailAddress("support@logger.example");
            }

            if (Configuration["subject"] is string && ((string)Configuration["subject"]) != "")
            {
                Message.Subject = (string)Configuration["subject"];
            }

            // Only an actual MailPriority value is used. A string such as "High" fails the type
            // test and is ignored.
            if (Configuration["priority"] is MailPriority )
            {

                Message.Priority = (MailPriority)Configuration["priority"];
            }

            // With no "smtp" entry the server stays empty and the finalizer never sends, so the
            // accumulated body is discarded.
            if (Configuration["smtp"] is string && ((string)Configuration["smtp"]) != "")
            {
                sSmtpServer = (string)Configuration["smtp"];
            }

        }

        public override void Log(string sMessage, LogBucket Level)
        {
            // Each entry is one line, so the mail body reads like a file log.
            Message.Body += FormatMessage(sMessage, Level) + "\n";
        }
        public override void Log(string sMessage)
        {
            Message.Body += FormatMessage(sMessage, iLevel) + "\n";
        }

        /// <summary>
        /// Sending happens only when the garbage collector finalizes the object. The mail time is
        /// therefore not deterministic, and it may not happen at all if the process ends abruptly.
        /// </summary>
        ~EmailLogger()
        {
            // Skips sending when nothing was logged, so an unused logger sends no empty mail.
            if (Message.Body != null && Message.Body.Length > 0)
            {
                try
                {
                    if (sSmtpServer != "")
                    {
                        using (SmtpClient objMail = new SmtpClient(sSmtpServer))
                        {
                            objMail.Send(Message);
                        }
                    }
                }
                catch
                {
                    // if the email doesn't send, then the log data is lost.
                }
            }

            Message.Dispose();
            Message = null;

        }
    }

    /// <summary>
    /// The XmlLogger has not yet been implemented.
    /// </summary>
    public class XmlLogger : Logger
    {
        public XmlLogger(string LogName, string LogIdent, SortedList Configuration, LogBucket Level)
            : base(LogName, LogIdent, Configuration, Level)
        { }

        public override void Log(string sMessage, LogBucket iLevel)
        { }
        public override void Log(string sMessage)
        { }
    }

    /// <summary>
    /// Composite Logger method of a log. This class allows many different logging methods to be tied to
    /// a single geometric log. A single logging call will be sent to all files linked to this composite log.
    /// </summary>
    public class CompositeLogger : Logger
    {
        #region Members
        /// <summary>
        /// Static, so one list is shared by every CompositeLogger in the AppDomain. It holds every
        /// child ever added, and AppendLogger looks for an existing equal logger there before
        /// adding a new one, under a lock on the list.
        /// </summary>
        static protected LogCollection LogList = new LogCollection();
        /// <summary>
        /// Per-instance list of the children this composite actually writes to. Entries may be
        /// shared with other composites through LogList.
        /// </summary>
        protected LogCollection InternalLogList = null;
        #endregion

        #region Class Constructors
        /// <summary>
        /// Default constructor, nothing. This logger will not work.
        /// </summary>
        public CompositeLogger() { InitalizeList(); }

        /// <summary>
        /// Operator new - create an instance of the composite logger.
        /// </summary>
        /// <param name="LogIdent">The value to use to identify entries to the log.</param>
        public CompositeLogger(string LogIdent) : base("", LogIdent, new SortedList()) { InitalizeList(); }

        /// <summary>
        /// Operator new - create an instance of the composite logger.
        /// </summary>
        /// <param name="LogIdent">The value to use to identify entries to the log.</param>
        /// <param name="Configuration">Configuration information to configure the log. The individual
        /// logging methods need to validate that they have the configuration information that they need
        /// before entering the message to their buckets.</param>
        public CompositeLogger(string LogIdent, SortedList Configuration) : base("", LogIdent, Configuration, LogBucket.LogInfo) { InitalizeList(); }
        /// <summary>
        /// Operator new - create an instance of the composite logger.
        /// </summary>
        /// <param name="LogIdent">The value to use to identify entries to the log.</param>
        /// <param name="Configuration">Configuration information to configure the log. The individual
        /// logging methods need to validate that they have the configuration information that they need
        /// before entering the message to their buckets.</param>
        /// <param name="Level">The log bucket to place messages in.</param>
        public CompositeLogger(string LogIdent, SortedList Configuration, LogBucket Level) : base("", LogIdent, Configuration, Level) { InitalizeList(); }

        #endregion

        #region Log Methods

        /// <summary>
        /// Log a message. This method will force the logger to only send an item bucket to those
        /// logging methods which are paying attention to the, and only the specified, bucket.
        /// </summary>
        /// <param name="Message">The value to send to the log.</param>
        /// <param name="Level">The bucket to submit this log entry into.</param>
        /// <param name="AtLevelOnly">This is ignored.</param>
        public void Log(string Message, LogBucket Level, bool AtLevelOnly)
        {
            mWait.WaitOne();

            // Only this composite's children whose Level equals the given bucket exactly receive
            // the message.
            foreach (Logger lg in InternalLogList)
            {
                if (lg.Level == Level)
                {
                    try
                    {
                        lg.Log(Message, Level);
                    }
                    catch
                    {
                    }
                }
            }

            mWait.ReleaseMutex();
        }

        /// <summary>
        /// Log a method. This is the main method for entering a log message. All logger methods paying
        /// attention to the specified bucket will append the log message to their respective documents.
        /// </summary>
        /// <param name="Message">The value to send to the log.</param>
        /// <param name="Level">The bucket to send this message to.</param>
        public override void Log(string Message, LogBucket Level)
        {
            // The single-bucket values. Anything else passed in is treated as a combination of
            // flags.
            LogBucket[] SingleBuckets = { LogBucket.LogInfo, LogBucket.LogDebug, LogBucket.LogWarning, LogBucket.LogCritical };

            mWait.WaitOne();

            try
            {
                // Single bucket: severity filtering applies. For example, a message at LogWarning
                // (8) reaches children at Info (2), Debug (4) and Warning (8), but not a child at
                // Critical (16).
                if (Array.IndexOf(SingleBuckets, Level) >= 0) // means it's a single bucket
                {
                    foreach (Logger lg1 in InternalLogList)
                    {
                        // Each child is passed the original single bucket, so FormatMessage can
                        // tag it.
                        if (lg1.Level <= Level)
                        {
                            lg1.Log(Message, Level);
                        }
                    }
                }
                else
                {
                    // see if bucket is in the list
                    if ((Level & LogBucket.LogInfo) == LogBucket.LogInfo)
                    {
                        foreach (Logger lg1 in InternalLogList)
                        {
                            if (lg1.Level == LogBucket.LogInfo)
                            {
                                lg1.Log(Message, LogBucket.LogInfo);
                            }
                        }
                    }
                    if ((Level & LogBucket.LogDebug) == LogBucket.LogDebug)
                    {
                        foreach (Logger lg1 in InternalLogList)
                        {
                            if (lg1.Level == LogBucket.LogDebug)
                            {
                                lg1.Log(Message, LogBucket.LogDebug);
                            }
                        }
                    }
                    if ((Level & LogBucket.LogWarning) == LogBucket.LogWarning)
                    {
                        foreach (Logger lg1 in InternalLogList)
                        {
                            if (lg1.Level == LogBucket.LogWarning)
                            {
                                lg1.Log(Message, LogBucket.LogWarning);
                            }
                        }
                    }
                    if ((Level & LogBucket.LogCritical) == LogBucket.LogCritical)
                    {
                        foreach (Logger lg1 in InternalLogList)
                        {
                            if (lg1.Level == LogBucket.LogCritical)
                            {
                                lg1.Log(Message, LogBucket.LogCritical);
                            }
                        }
                    }

                }
            }
            catch
            {
            }
            finally
            {
                mWait.ReleaseMutex();
            }
        }
        /// <summary>
        /// Log to the log name supplied. This method will submit the message to all the loggers
        /// in the logger list.
        /// </summary>
        /// <param name="Message">The value to log.</param>
        public override void Log(string Message)
        {
            mWait.WaitOne();

            foreach (Logger lg in InternalLogList)
            {
                // Uses the composite's own Level as the message bucket. If that Level is a
                // combination of flags, each child's FormatMessage throws, and the error is
                // swallowed per child below.
                if (lg.Level <= iLevel)
                {
                    try
                    {
                        lg.Log(Message, iLevel);
                    }
                    catch
                    {
                    }
                }
            }

            mWait.ReleaseMutex();
        }

        #endregion

        #region MemberMethods
        /// <summary>
        /// Adds another log instance to this class for the specified bucket.
        /// </summary>
        /// <param name="LogType"></param>
        /// <param name="LogName"></param>
        /// <param name="Configuration"></param>
        /// <param name="Level"></param>
        public void AddChild(string LogType, string LogName, SortedList Configuration, LogBucket Level)
        {
            // Children inherit this composite's identity, so their entries carry the same tag.
            AppendLogger(LogType, LogName, sLogIdentity, Configuration, Level);
        }

        /// <summary>
        /// Adds another log instance to this class for the bucket defined by the class.
        /// </summary>
        /// <param name="LogType"></param>
        /// <param name="LogName"></param>
        /// <param name="Configuration"></param>
        public void AddChild(string LogType, string LogName, SortedList Configuration)
        {
            AppendLogger(LogType, LogName, sLogIdentity, Configuration, iLevel);
        }

        /// <summary>
        /// Adds another log instance to this class for the specified bucket.
        /// </summary>
        /// <param name="LogType">The type of the logger to create.</param>
        /// <param name="LogName">The name of the log. (required by most loggers)</param>
        /// <param name="Level">The bucket to place messages in.</param>
        public void AddChild(string LogType, string LogName, LogBucket Level)
        {
            AppendLogger(LogType, LogName, sLogIdentity, slConfiguration, Level);
        }

        /// <summary>
        /// Adds another log instance to this class for the bucket defined by the class.
        /// </summary>
        /// <param name="LogType">The type of the logger to create.</param>
        /// <param name="LogName">The name of the log. (required by most loggers)</param>
        public void AddChild(string LogType, string LogName)
        {
            AppendLogger(LogType, LogName, sLogIdentity, slConfiguration, iLevel);
        }

        /// <summary>
        /// Removes any logger classes that match the parameters supplied.
        /// </summary>
        /// <param name="LogType">The type of log to remove.</param>
        /// <param name="LogName">The name of the log to remove.</param>
        public void RemoveChild(string LogType, string LogName)
        {
            RemoveChildLogger(LogType, LogName);
        }

        /// <summary>
        /// Removes any logger classes that match the parameters supplied.
        /// </summary>
        /// <param name="LogType">The type of log to remove.</param>
        public void RemoveChild(string LogType)
        {
            RemoveChildLogger(LogType, "");
        }

        #endregion
        #region LogMethods
        /// <summary>
        /// Adds a logger class to the class list.
        /// </summary>
        /// <param name="LogType">String that represents the class type.</param>
        /// <param name="LogName">String containing the log name.</param>
        /// <param name="LogIdent">Cross reference to the that of the base log.</param>
        /// <param name="Configuration">Configuration of the base class.</param>
        /// <param name="Level">The Log Bucket for the messages.</param>
        protected void AppendLogger(string LogType, string LogName, 
            string LogIdent, SortedList Configuration, LogBucket Level)
        {
            // The concrete logger is built before the lookup, so its constructor side effects
            // (creating a directory, opening a file stream, building an EventLog) occur even when
            // an equal logger already exists.
            Logger objLogger = null;
            
            switch (LogType.ToLower())
            {
                // An unknown type throws here, before the mutex is taken.
                case "file": objLogger = new FileLogger(LogName, LogIdent, Configuration, Level);
                    break;
                case "email": objLogger = new EmailLogger(LogName, LogIdent, Configuration, Level);
                    break;
                case "emailqueue": objLogger = new EmailQueueLogger(LogName, LogIdent, Configuration, Level);
                    break;
                case "xml": objLogger = new XmlLogger(LogName, LogIdent, Configuration, Level);
                    break;
                case "event": objLogger = new EventLogger(LogName, LogIdent, Configuration, Level);
                    break;
            default:
                    throw new ArgumentOutOfRangeException("LogType");
            }

                // This instance's list is updated under this instance's mutex, and the shared
                // LogList under a lock on it, which every CompositeLogger instance takes.
                mWait.WaitOne();
                lock (LogList)
                {
                    // Contains uses the overridden Equals (type, name and identity). A second request
                    // for the same log therefore reuses the existing instance instead of registering
                    // the new one.
                    if (!LogList.Contains(objLogger))
                    {
                        LogList.Add(objLogger);
                        InternalLogList.Add(objLogger);
                    }
                    else
                    {
                        // Finds the existing equal instance so this composite writes through the same
                        // object, for example the same FileStream, as the others. A composite that
                        // already has it does not add it twice.
                        foreach (Logger lg in LogList)
                        {
                            if (objLogger.Equals(lg))
                            {
                                if (!InternalLogList.Contains(lg)) InternalLogList.Add(lg);
                                break;
                            }
                        }
                    }
                }
                mWait.ReleaseMutex();

        }

        /// <summary>
        /// Removes a child logger fron this logger's list.
        /// </summary>
        /// <param name="LogType">The type of log entry to remove.</param>
        /// <param name="LogName">The name of the log entry to remove.</param>
        protected void RemoveChildLogger(string LogType, string LogName)
        {
            Type TypeToRemove = null;

            // LogType must be one of the names in GetLoggerTypeFromString. Otherwise that call
            // throws, before the mutex is taken.
            TypeToRemove = GetLoggerTypeFromString(LogType);

            mWait.WaitOne();

            // Iterates backwards so removing an entry does not shift the entries still to be
            // visited.
            for (int x = InternalLogList.Count - 1; x >= 0; x--)
            {
                Logger lg = InternalLogList[x];
                // An empty LogName matches every logger of the type. Otherwise both type and name
                // must match.
                if (lg.GetType() == TypeToRemove && (LogName != "" && LogName == lg.LogName || LogName == ""))
                {
                    try
                    {
                        // Removes only from this composite's list. The instance stays in the
                        // shared LogList, so later AddChild calls for the same log find it again.
                        InternalLogList.Remove(lg);
                    }
                    catch
                    {
                        // lets just go on to the next, who cares if it couldn't be removed.
                    }
                }
            }

            mWait.ReleaseMutex();
        }
        /// <summary>
        /// Performs static initalization of the object lists.
        /// </summary>
        protected void InitalizeList()
        {
            // The shared list is created with the class and kept for every composite.
            if (LogList == null)
            {
                LogList = new LogCollection();
            }

            InternalLogList = new LogCollection();
        }
        #endregion
    }

    /// <summary>
    /// Logger class for the file system. This object provides a method for logging data directly to a 
    /// file on the file system. Simply specify the file name as the LogName.
    /// </summary>
    public class FileLogger : Logger
    {
        #region Members
        protected FileStream fStream = null;
        protected string LogFilePath = "";
        #endregion
        #region Constructors
        /// <summary>
        /// Constructor for the FileLogger.
        /// </summary>
        /// <param name="LogName"></param>
        /// <param name="LogIdent"></param>
        /// <param name="Configuration"></param>
        public FileLogger(string LogName, string LogIdent, SortedList Configuration, LogBucket Level) : base(LogName, LogIdent, Configuration, Level)
        {
            sLogIdentity = LogIdent;

            // determine the path the logger, create directory if it doesn't exist
            string Path = "";

            // Takes everything before the last backslash as the directory. For example,
            // "C:\logs\app.log" gives "C:\logs". A name with no backslash leaves Path empty and
            // the file is opened relative to the current directory.
            for (int x = LogName.Length - 1; x >= 0; x--)
            {
                if (LogName[x] == '\\')
                {
                    Path = LogName.Substring(0, x);
                    break;
                }
            }

            // CreateDirectory also creates any missing parent directories.
            if (Path != "" && !System.IO.Directory.Exists(Path))
            {
                System.IO.Directory.CreateDirectory(Path);
            }

            LogFilePath = Path;

            // Append mode creates the file if it is missing and writes at its end.
            // FileShare.ReadWrite lets other processes, and other FileLogger instances on the same
            // file, read and write it while it is open.
            fStream = new FileStream(LogName, FileMode.Append, System.IO.FileAccess.Write, System.IO.FileShare.ReadWrite);

        }
        #endregion
        #region LoggerMethods
        /// <summary>
        /// Appends the passed message to the file object with the log bucket.
        /// </summary>
        /// <param name="Message">Message to sent to the log.</param>
        /// <param name="Level">The bucket to place the message in.</param>
        public override void Log(string Message, LogBucket Level)
        {
            try
            {
                // Encoded as UTF-16 little endian without a byte order mark. A file written this
                // way from the start has two bytes per character and no BOM.
                byte[] sBuffer = System.Text.UnicodeEncoding.Unicode.GetBytes(FormatMessage(Message, Level) + "\r\n");
                fStream.Write(sBuffer, 0, sBuffer.Length);
                // Flushed on every entry so the data reaches the file even if the stream is never
                // closed.
                fStream.Flush();
            }
            catch
            {
                // doesn't matter if it doesn't go. 
            }

        }

        /// <summary>
        /// Appends the passed message to the file object.
        /// </summary>
        /// <param name="Message">Message to send to the log.</param>
        public override void Log(string Message)
        {
            try
            {
                byte[] sBuffer = UnicodeEncoding.Unicode.GetBytes(FormatMessage(Message, Level) + "\r\n");
                fStream.Write(sBuffer, 0, sBuffer.Length);
                fStream.Flush();
            }
            catch
            {
                // doesn't matter if it doesn't go.
            }

        }
        #endregion
    }
    
    /// <summary>
    /// Email Queue based logger. This logger has not yet been implemented.
    /// </summary>
    public class EmailQueueLogger : Logger
    {
        public EmailQueueLogger(string LogName, string LogIdent, SortedList Configuration, LogBucket Level) : base(LogName, LogIdent, Configuration, Level)
        {

        }

        public override void Log(string Message, LogBucket Level)
        {

        }
        public override void Log(string Message)
        {

        }

        ~EmailQueueLogger()
        {

        }
    }

    /// <summary>
    /// The EventLogger provides a means to append logging entries into the Windows System logs.
    /// This lets the log entries be viewed alongside existing applications and operating systems
    /// entries.
    /// </summary>
    public class EventLogger : Logger
    {
        protected EventLog eLog = null;
        protected string sLogSource = "";
        protected string sEventLog = "";
        protected string sMachineName = ".";
        protected EventLogEntryType eType = EventLogEntryType.Information;

        /// <summary>
        /// Constructor for the EventLogger.
        /// </summary>
        /// <param name="LogName"></param>
        /// <param name="LogIdent"></param>
        /// <param name="Configuration"></param>
        public EventLogger(string LogName, string LogIdent, SortedList Configuration, LogBucket Level) : base(LogName, LogIdent, Configuration, Level)
        {
            // LogName must contain exactly one dot: "{source}.{log}", e.g. "MyApp.Application". A
            // source name containing a dot is rejected.
            string[] Parts = LogName.Split('.');

            if (Parts.Length != 2)
            {
                throw new ArgumentOutOfRangeException("LogName", LogName, "Proper log name format: {source}.{log}");
            }

            sLogSource = Parts[0];
            sEventLog = Parts[1];

            // "." means the local machine and is kept when no machine_name is configured.
            if (Configuration["machine_name"] is string && !((string)Configuration["machine_name"] == ""))
            {
                sMachineName = (string)Configuration["machine_name"];
            }

            // A single entry type applies to every message, whatever its bucket. The bucket
            // appears only as text inside the message.
            if (Configuration["entry_type"] is EventLogEntryType)
            {
                eType = (EventLogEntryType)Configuration["entry_type"];
            }

            // create the event log
            eLog = new EventLog(sEventLog, sMachineName, sLogSource);
        }

        /// <summary>
        /// Logs an entry into log.
        /// </summary>
        /// <param name="Message">Message to send to the log.</param>
        /// <param name="Level">The bucket to place the messsage.</param>
        public override void Log(string Message, LogBucket Level)
        {
            try
            {
                // Errors from writing the entry, such as an unregistered source or missing
                // permissions, are swallowed, and the entry is lost.
                eLog.WriteEntry(FormatMessage(Message, Level), eType);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Logs an entry in the log.
        /// </summary>
        /// <param name="Message">The message to send to the log.</param>
        public override void Log(string Message)
        {
            try
            {
                eLog.WriteEntry(FormatMessage(Message, iLevel), eType);
            }
            catch
            {
            }

        }


    }
    #region CollectionClasses
    /// <summary>
    /// This is a custom collection class. It's a wrapper to the ICollection class
    /// and will allow the object to contain strongly typed name spaces.
    /// </summary>
    public class LogCollection : System.Collections.CollectionBase
    {

        public LogCollection() { }

        public Logger this[int index]
        {
            get { return (Logger)this.List[index]; }
            set { this.List[index] = value; }
        }

        public int Add(Logger Log)
        {
            return this.List.Add(Log);
        }

        public void Insert(int index, Logger Log)
        {
            this.List.Insert(index, Log);
        }

        public void Remove(Logger Log)
        {
            // Removes the first element equal to Log by Logger.Equals. A missing element is
            // ignored by CollectionBase.
            this.List.Remove(Log);
        }

        public bool Contains(Logger Log)
        {
            return this.List.Contains(Log);
        }


    }

    #endregion
}
