/*
 * Brings an existing database schema up to date by running raw SQL scripts. The constructor fills
 * a map from a starting schema version to the scripts that upgrade from it. Initialize reads the
 * DbVersion row from the Configuration table, takes the list whose key equals that version and
 * runs it in one transaction. Each list ends by recording the new version, so a later run finds no
 * matching list and changes nothing.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Lanletec.Core.Internal.Database;
using Lanletec.Core.Server.Database.Persistent;
using NLog;
using System;

namespace Lanletec.Core.Server.Database.Migration
{
    public class MigrationManager : IMigrationManager
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public MigrationManager()
        {
            // Both registrations must use distinct version keys, because adding a second list
            // under an existing key throws.
            Migrations = new Dictionary<Version, IList>();
            MigrationFromV1();
            MigrationFromV12();
        }

        /// <summary>
        /// Keys are the versions a database is upgraded from, and each value holds SQL strings that
        /// run in list order.
        /// </summary>
        public Dictionary<Version, IList> Migrations { get; private set; }

        public void Initialize()
        {
            Logger.Debug("Migration initialized");

            // Fallback used when no version can be read, so a database with no Configuration table
            // or no DbVersion row gets the oldest upgrade path.
            var version = new Version(0, 0, 0, 0);

            using (var ctx = new MigrationContext())
            {

                // A failure while reading, such as the table not existing yet, lands in the catch
                // below and leaves the version at 0.0.0.0.
                try
                {
                    if (ctx.Configurations != null)
                    {
                        Logger.Debug("Trying to read Configuration table");

                        var configVersion = ctx.Configurations.FirstOrDefault(x => x.Name == "DbVersion");

                        if (configVersion != null)
                        {
                            version = Version.Parse(configVersion.Value);
                            Logger.Debug("Current version: {0}", version.ToString());
                        }
                        else
                        {
                            Logger.Debug("Version absent, will be used default 0.0.0.0");
                        }
                    }
                }
                catch (Exception exp)
                {
                    Logger.Debug(string.Format("Can't read Configuration table, looks like version 1.0.0.0\n{0}", exp));
                }
                IList migrationList;
                if (Migrations.TryGetValue(version, out migrationList))
                {
                    Logger.Debug("Found {0} migrations", migrationList.Count);
                    using (var transaction = ctx.Database.BeginTransaction())
                    {
                        try
                        {
                            // Elements of the non-generic list are cast to string, so every entry
                            // must be a SQL string.
                            foreach (string migration in migrationList)
                            {
                                Logger.Debug("Trying to execute {0}", migration);
                                ctx.Database.ExecuteSqlCommand(migration);
                            }

                            ctx.SaveChanges();
                            transaction.Commit();
                            Logger.Debug("Migration successfully applied");
                        }
                        catch (Exception exp)
                        {
                            Logger.ErrorException("Can't apply transaction\n", exp);

                            transaction.Rollback();
                            // After the rollback, the exception propagates to the caller of
                            // Initialize.
                            throw;
                        }
                    }
                }
                else
                {
                    Logger.Debug("No migrations found");
                }
            }
        }

        /// <summary>
        /// Upgrade for a database without a readable version: adds two columns and four tables,
        /// then inserts DbVersion 1.2.1.0.
        /// </summary>
        private void MigrationFromV1()
        {
            var scripts = new List<string>
                          {
                              "ALTER TABLE DcLogonEvents ADD Type INTEGER DEFAULT 0",
                              "ALTER TABLE EventSources ADD Roles INTEGER DEFAULT 0",
                              "CREATE TABLE Configuration (Id INTEGER PRIMARY KEY, Name TEXT UNIQUE, Value TEXT)",
                              "CREATE TABLE FileSystemObjectsConfiguration (Id INTEGER PRIMARY KEY, Path TEXT, Server TEXT, LocalPath TEXT, State INTEGER, Type INTEGER, Verified DATETIME, AuditRights INTEGER, ErrorMessage TEXT)",
                              "CREATE TABLE ObjectAccessEvents (Id INTEGER PRIMARY KEY, EventSourceId INTEGER REFERENCES EventSources ( Id ), Time DATETIME, UserSid TEXT, UserDomain TEXT, UserName TEXT, Type INTEGER, AccessMask INTEGER, Name TEXT, Source TEXT, Server TEXT, IsSuccessful BOOLEAN, OldSd TEXT, NewSd TEXT)",
                              "CREATE TABLE Licenses (Id INTEGER PRIMARY KEY, Product TEXT UNIQUE, Data TEXT)",
                              "INSERT INTO Configuration (id, name, value) VALUES(1, \"DbVersion\", \"1.2.1.0\")"
                          };

            Migrations.Add(new Version(0, 0, 0, 0), scripts);
        }

        private void MigrationFromV12()
        {
            var scripts = new List<string>
                          {
                              "ALTER TABLE EventSources ADD Roles INTEGER DEFAULT 0",
                              "ALTER TABLE DcLogonEvents ADD Type INTEGER DEFAULT 0",
                              "CREATE TABLE Licenses (Id INTEGER PRIMARY KEY, Product TEXT UNIQUE, Data TEXT)",
                              "UPDATE Configuration SET Value=\"1.2.1.0\" WHERE Name=\"DbVersion\""
                          };
            Migrations.Add(new Version(1, 2, 0, 0), scripts);
        }
    }
}
