/*
 * Brings the database schema up to the newest version by replaying a chain of SQL migrations. The
 * constructor registers each migration under the version it starts from. Initialize reads the
 * current version from the DbVersion row of Configuration. It then looks up the migration for that
 * version, runs its statements in one transaction and moves to the version it reaches, repeating
 * until no migration starts at the current version. Each migration's last statement writes its
 * target version into Configuration, so a later run resumes where this one stopped.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using NLog;
using Lanletec.Core.Internal.Database;

namespace Lanletec.Core.Server.Database.Migration
{
    public class Manager: IMigrationManager
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public Manager()
        {
            // Registration order doesn't matter, because Initialize follows dictionary keys rather
            // than insertion order.
            Migrations = new Dictionary<Version, Migration>();
            MigrationFromV1();
            MigrationFromV12();
            MigrationFromV121();
            MigrationFromV122();
        }

        public Dictionary<Version, Migration> Migrations { get; private set; }

        public void Initialize()
        {
            Logger.Debug("Migration initialized");
            var ver = new Version(1, 0, 0, 0);
            using (var ctx = new Context())
            {
                try
                {
                    if (ctx.Configurations != null)
                    {
                        Logger.Debug("Trying to read Configuration table");
                        // If the Configuration table is missing, this query throws; the catch
                        // below then keeps 1.0.0.0.
                        var configVersion = ctx.Configurations.FirstOrDefault(x => x.Name == "DbVersion");
                        if (configVersion != null)
                        {
                            ver = Version.Parse(configVersion.Value);
                            Logger.Debug("Current version: {0}", ver);
                        }
                        else
                            Logger.Debug("Version absent, will be used default 1.0.0.0");
                    }
                }
                catch (Exception ex)
                {
                    Logger.Debug(string.Format("Can't read Configuration table, looks like version 1.0.0.0\n{0}", ex));
                }

                Migration mig;
                while (Migrations.TryGetValue(ver, out mig))
                {
                    Logger.Debug("Found migration '{0}' from '{1}'", mig.Version, ver);
                    using (var tr = ctx.Database.BeginTransaction())
                    {
                        try
                        {
                            foreach (var step in mig.Steps)
                            {
                                Logger.Debug("Trying to execute {0}", step);
                                // Steps is an untyped IList, so each entry is cast to string. The
                                // statements run in list order inside the one transaction.
                                ctx.Database.ExecuteSqlCommand((string)step);
                            }
                            ctx.SaveChanges();
                            tr.Commit();
                            // The version advances only after the commit, so the next lookup uses
                            // the version the final step has just stored.
                            ver = mig.Version;
                            Logger.Debug("Migration '{0}' successfully applied, new DB version '{1}'", mig.Version, ver);
                        }
                        catch (Exception ex)
                        {
                            Logger.Error(ex, "Can't apply transaction");
                            tr.Rollback();
                            // Rethrowing after the rollback keeps migrations committed in earlier
                            // iterations. The stored version still names the failed migration's
                            // start, so the next run retries it.
                            throw;
                        }
                    }
                }
            }
        }

        private void MigrationFromV1()
        {
            Migration mig = new Migration
            {
                Steps = new List<string>
                {
                    "CREATE TABLE Configuration (Id INTEGER PRIMARY KEY, Name TEXT UNIQUE, Value TEXT)",
                    "CREATE TABLE FileSystemObjectsConfiguration (Id INTEGER PRIMARY KEY, Path TEXT, Server TEXT, LocalPath TEXT, State INTEGER, Type INTEGER, Verified DATETIME, AuditRights INTEGER, ErrorMessage TEXT)",
                    "CREATE TABLE ObjectAccessEvents (Id INTEGER PRIMARY KEY, EventSourceId INTEGER REFERENCES EventSources ( Id ), Time DATETIME, UserSid TEXT, UserDomain TEXT, UserName TEXT, Type INTEGER, AccessMask INTEGER, Name TEXT, Source TEXT, Server TEXT, IsSuccessful BOOLEAN, OldSd TEXT, NewSd TEXT)",
                    "INSERT INTO Configuration (id, name, value) VALUES(1, \"DbVersion\", \"1.2.0.0\")",
                },
                Version = new Version(1, 2, 0, 0),
            };
            // Keyed by starting version. Dictionary.Add throws if two migrations share a start
            // version.
            Migrations.Add(new Version(1, 0, 0, 0), mig);
        }

        private void MigrationFromV12()
        {
            Migration mig = new Migration
            {
                Steps = new List<string>
                {
                    "ALTER TABLE EventSources ADD Roles INTEGER DEFAULT 0",
                    "ALTER TABLE DcLogonEvents ADD Type INTEGER DEFAULT 0",
                    "CREATE TABLE Licenses (Id INTEGER PRIMARY KEY, Product TEXT UNIQUE, Data TEXT)",
                    "UPDATE Configuration SET Value=\"1.2.1.0\" WHERE Name=\"DbVersion\"",
                },
                Version = new Version(1, 2, 1, 0),
            };
            Migrations.Add(new Version(1, 2, 0, 0), mig);
        }

        private void MigrationFromV121()
        {
            Migration mig = new Migration
            {
                Steps = new List<string>
                {
                    "ALTER TABLE DcLogonEvents ADD NonBusinessHours BOOLEAN DEFAULT NULL",
                    "UPDATE Configuration SET Value=\"1.2.2.0\" WHERE Name=\"DbVersion\"",
                },
                Version = new Version(1, 2, 2, 0),
            };
            Migrations.Add(new Version(1, 2, 1, 0), mig);
        }

        private void MigrationFromV122()
        {
            Migration mig = new Migration
            {
                Steps = new List<string>
                {
                    "ALTER TABLE ObjectAccessEvents ADD NonBusinessHours BOOLEAN DEFAULT NULL",
                    "UPDATE Configuration SET Value=\"1.3.0.0\" WHERE Name=\"DbVersion\"",
                },
                Version = new Version(1, 3, 0, 0),
            };
            Migrations.Add(new Version(1, 2, 2, 0), mig);
        }
    }
}
