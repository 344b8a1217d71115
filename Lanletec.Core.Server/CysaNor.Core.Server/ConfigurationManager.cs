/*
 * Routes configuration reads and writes either to a database-backed key-value store or, for one
 * reserved key, to the diagnostic level in two NLog XML files. ConfigurationManager sends every
 * change through the event aggregator after storing it. Getting or setting the diagnostic flag
 * makes LoggerConfiguration re-read the XML files, and setting it rewrites them. The files are
 * located next to the assembly. No state is cached between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Lanletec.Core;

using Lanletec.Core.Internal.Configuration;
using Lanletec.Core.Internal.Database;
using Lanletec.Core.Internal.EventAggregator;

using Lanletec.Core.Interchange;
using Lanletec.Core.Interchange.Configuration;
using Lanletec.Core.Interchange.Messages;

using Lanletec.Core.Common;

namespace CysaNor.Core.Server
{
    /// <summary>
    /// Менеджер конфигурации
    /// </summary>
    public class ConfigurationManager : IConfigurationManager
    {
        readonly IDatabaseManager _databaseManager;
        readonly IEventAggregator _eventAggregator;
        readonly ILoggerConfiguration _loggerConfiguration;

        /// <summary>
        /// All three collaborators are kept as given, with no null checks, so each must be supplied
        /// for the methods that use it.
        /// </summary>
        public ConfigurationManager(IDatabaseManager databaseManager,
                                    IEventAggregator eventAggregator,
                                    ILoggerConfiguration loggerConfiguration)
        {
            _databaseManager = databaseManager;
            _eventAggregator = eventAggregator;
            _loggerConfiguration = loggerConfiguration;
        }

        #region Configuration

        #region General

        /// <summary>
        /// Выдает значение конфигурации по его имени
        /// </summary>
        /// <param name="name">Имя параметра конфигурации</param>
        /// <returns>Строковое представление</returns>
        public string Get(string name)
        {
            // The reserved key never reaches the database; its value comes back as "True" or
            // "False" from bool.ToString, so a round trip through Add with Convert.ToBoolean
            // works.
            if (name == "UseDiagnosticLoggingKey")
                return _loggerConfiguration.UseDiagnosticLogging.ToString();
            return _databaseManager.GetFromConfiguration(name);
        }

        /// <summary>
        /// Добавляет параметр конфигурации в формате ключ-значение
        /// </summary>
        /// <param name="name">Имя параметра</param>
        /// <param name="value">Значение в строковом представлении</param>
        public void Add(string name, string value)
        {
            // Convert.ToBoolean accepts "true"/"false" in any case and maps null to false, but
            // throws FormatException on other text, in which case nothing is published. Either
            // branch is followed by a SettingsConfigurationChangedMessage carrying the raw name
            // and value.
            if (name == "UseDiagnosticLoggingKey")
            {
                _loggerConfiguration.UseDiagnosticLogging = Convert.ToBoolean(value);
            }
            else
            {
                _databaseManager.AddToConfiguration(name, value);
            }

            // публикуем сообщение об успешной смене конфигурации
            _eventAggregator.Publish(new SettingsConfigurationChangedMessage{Name = name,Value = value});
        }

        #endregion

        #region Fs configuration

        /// <summary>
        /// Добавляет объект в конфигурацию
        /// </summary>
        /// <param name="id">Id</param>
        /// <param name="server">Имя сервера, зарегистрированного в конфигурации</param>
        /// <param name="path">Адрес объекта на сервере</param>
        /// <param name="localPath">Адрес файла на файловой системе</param>
        /// <param name="type">Тип объекта</param>
        /// <param name="auditRights">Права для аудирования</param>
        public void AddFsObject(long id, string server, string path, string localPath, ObjectTypes type, int auditRights)
        {
            // The change message is published only after the database call returns, so a throwing
            // insert publishes nothing; the message carries no details, so listeners must
            // re-query.
            _databaseManager.AddFsObject(id, server, path, localPath, type, auditRights);
            _eventAggregator.Publish(new FsConfigurationChangedMessage());
        }

        /// <summary>
        /// Удаляет объект из конфигурации
        /// </summary>
        /// <param name="id">Id объекта в конфигурации</param>
        public void DeleteFsObject(long id)
        {
            _databaseManager.DeleteFsObject(id);
            _eventAggregator.Publish(new FsConfigurationChangedMessage());
        }

        /// <summary>
        /// Выдает список объектов из конфигурации
        /// </summary>
        /// <param name="server">Если задано, то имя сервера</param>
        /// <param name="path">Если не <c>null</c>, то путь объекта</param>
        /// <param name="type">Если не <c>null</c>, то тип объекта</param>
        /// <param name="localpath">Если не <c>null</c>, то путь объекта на файловой системе</param>
        /// <param name="state">Если не <c>null</c>, то состояние объекта в конфигурации</param>
        /// <param name="skip">Сколько объектов списка пропустить</param>
        /// <param name="take">Сколько элементов списка выдать</param>
        /// <returns>Список объектов, зарегистрированных в конфигурации</returns>
        public IEnumerable<FsObject> GetFsObjects
            (
                string server = null,
                string path = null,
                ObjectTypes? type = null,
                string localpath = null,
                FsObjectStates? state = null,
                int skip = 0,
                int take = 100
            )
        {
            // Null filters mean "no restriction"; with the defaults the first 100 matching objects
            // are returned.
            return _databaseManager.GetFsObjects(server, path, type, localpath, state, skip, take);
        }

        /// <summary>
        /// Takes the same filters as GetFsObjects but no paging, so it gives the total a pager
        /// needs alongside skip/take.
        /// </summary>
        public long GetFsObjectsCount
            (
                string server,
                string path,
                ObjectTypes? type,
                string localpath,
                FsObjectStates? state
            )
        {
            return _databaseManager.GetFsObjectsCount(server, path, type, localpath, state);
        }
        #endregion

        #endregion
    }

    /// <summary>
    /// Treats diagnostic logging as on when every catch-all logger in both config files is at Trace
    /// level, and switches it by rewriting their minlevel to Trace or Error.
    /// </summary>
    public class LoggerConfiguration : ILoggerConfiguration
    {
        #region Constants

        const string TraceLevel = "Trace";
        const string ErrorLevel = "Error";
        /// <summary>
        /// Only this attribute is read and written; other logger attributes are left untouched.
        /// </summary>
        const string LevelAttribute = "minlevel";

        #endregion

        #region Logger

        /// <summary>
        /// Логгер класса
        /// </summary>
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        #endregion

        #region Public members

        public bool UseDiagnosticLogging
        {
            get
            {
                Logger.Debug("Trying to check if diagnostic logging enabled");
                var result = CheckLoggingEnabled();
                Logger.Debug("Diagnostic logging {0}", 
                    result ? "enabled" : "disabled");
                return result;
            }

            set
            {
                Logger.Debug("Trying to set diagnostic logging state");
                SetLoggingEnabled(value);
                Logger.Debug("Diagnostic logging {0}",
                    value ? "enabled" : "disabled");

            }
        }

        #endregion

        #region Private members

        bool CheckLoggingEnabled()
        {
            // With && the console file is not read when the server file already reports disabled.
            // The LINQ All call returns true for an empty sequence, so a file with no catch-all
            // loggers counts as enabled.
            return CheckLoggingEnabled("Server.NLog.config") &&
                   CheckLoggingEnabled("AdministrativeConsole.NLog.config");
        }

        void SetLoggingEnabled(bool value)
        {
            // The files are written one after the other, so if the second write fails, the server
            // file has already been changed.
            SetLoggingEnabled("Server.NLog.config", value);
            SetLoggingEnabled("AdministrativeConsole.NLog.config", value);
        }

        IEnumerable<System.Xml.XmlNode> GetLoggers(System.Xml.XmlDocument xmlDoc)
        {
            // Matches "logger" elements anywhere in the document, not just under a particular
            // parent.
            var loggers = xmlDoc.GetElementsByTagName("logger");
            
            for (var i = 0; i < loggers.Count; i++)
            {
                // Only loggers whose name attribute is exactly "*" are yielded; named loggers keep
                // their own levels.
                if (loggers[i] != null && 
                    loggers[i].Attributes != null &&
                    loggers[i].Attributes["name"].Value == "*")
                {
                    yield return loggers[i];
                }
            }
        }

        System.Xml.XmlDocument GetXmlDocument(string path)
        {
            var result = new System.Xml.XmlDocument();
            // Load reads the file from disk on every call and throws if it is missing or is not
            // well-formed XML.
            result.Load(path);

            return result;
        }

        bool CheckLoggingEnabled(string fileName)
        {
            var path = System.IO.Path.Combine(Lanletec.Core.Common.Utils.GetAssemblyLocation(),
                fileName);
            var loggers = GetLoggers(GetXmlDocument(path));

            // A level other than exactly "Trace" (e.g. "Debug" or "trace") makes the whole check
            // false.
            return loggers.All(logger => 
                logger.Attributes != null &&
                logger.Attributes[LevelAttribute].Value == TraceLevel);
        }

        void SetLoggingEnabled(string fileName, bool enabled)
        { 
            var path = System.IO.Path.Combine(Lanletec.Core.Common.Utils.GetAssemblyLocation(),
                fileName);

            var xmlDoc = GetXmlDocument(path);
            var loggers = GetLoggers(xmlDoc);

            // Enabling sets minlevel to Trace and disabling sets it to Error, so any other level
            // written by hand is lost after the first set.
            loggers.ForEach(logger =>
            {
                if (logger.Attributes != null)
                    logger.Attributes[LevelAttribute].Value =
                        enabled ? TraceLevel : ErrorLevel;
            });

            // The file is overwritten in place as UTF-8 without a byte order mark, indented; the
            // using block closes the writer so the file is flushed before the next file is
            // handled.
            using (var writer = new System.Xml.XmlTextWriter(path,
                new System.Text.UTF8Encoding(false)))
            {
                writer.Formatting = System.Xml.Formatting.Indented;
                xmlDoc.Save(writer);
            }
        }

        #endregion
    }
}
