/*
 * Manages product licenses. Add checks a license's signature and stores it in the database. Get
 * scans the stored licenses for the requested product and, when none matches, builds a trial whose
 * start time comes from a registry value. It then fills in how many computers, and for one product
 * how many users, are in use. Start reads the three trial start times before running the
 * invalidate task, and Stop cancels that same task. The user count is cached under a lock for an
 * hour.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using NLog;
using Lanletec.Core.Interchange.AD;
using Lanletec.Core.Interchange.EventSources;
using Lanletec.Core.Interchange.License;
using Lanletec.Core.Internal;
using Lanletec.Core.Internal.AD;
using IAdManager = Lanletec.Core.Internal.AD.IAdManager;
using Lanletec.Core.Internal.Database;
using Lanletec.Core.Internal.Managers;
using Lanletec.Core.Internal.Tasks;
using Lanletec.Core.LicenseLibrary;
using Lanletec.Core.LicenseLibrary.Validation;
using License = Lanletec.Core.LicenseLibrary.License;
using LicenseState = Lanletec.Core.Interchange.License.LicenseState;
using LicenseType = Lanletec.Core.Interchange.License.LicenseType;

namespace Lanletec.Core.Server
{
    public class LicenseManager : ILicenseManager, IControlAssembly, IInvalidate
    {
        #region Constants

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// A trial is valid while it started no more than this many days ago. For example, a start
        /// 29 days ago is valid and one 31 days ago is expired.
        /// </summary>
        private static readonly int TrialLicenseLifetimeDays = 30;

        /// <summary>
        /// Name of the registry value, under each product key, that holds the trial start as
        /// DateTime ticks.
        /// </summary>
        private static readonly string LicenseRegNameKey = "#id";
        /// <summary>
        /// One key per product under HKEY_CLASSES_ROOT, read and created by GetInstallationTime.
        /// </summary>
        private static readonly string LicenseRegPathLogonReporterKey = "CLSID\\{C9ABAC80-598A-472C-956A-8E8A0CD29100}";
        private static readonly string LicenseRegPathFileSystemAuditorKey = "CLSID\\{C959C46B-0605-4537-9556-BFEBD2E93BEE}";
        private static readonly string LicenseRegPathGroupsReporterKey = "CLSID\\{A9A3C95D-86FE-4366-BF92-F1F7FBB0F804}";
        
        #endregion

        #region Fields

        /// <summary>
        /// Guards _userCount and _lastUserCountTime, so concurrent Get calls share one directory
        /// query.
        /// </summary>
        private readonly object _syncRoot = new object();

        /// <summary>
        /// Trial start times, set in Start. Until they are read they hold DateTime.MinValue, which
        /// GetTrialExpiredState reports as Expired.
        /// </summary>
        private DateTime _lrInstallationTime;
        private DateTime _fsaInstallationTime;
        private DateTime _grInstallationTime;

        /// <summary>
        /// Zero means no cached count, so a forest with no matching users is queried again on every
        /// call.
        /// </summary>
        private long _userCount = 0;
        private DateTime _lastUserCountTime;
        #endregion

        #region Dependencies

        private readonly IDatabaseManager _databaseManager;
        private readonly IAdManager _adManager;
        private readonly ITaskManager _taskManager;

        #endregion

        /// <summary>
        /// Created once in the constructor so that Start and Stop hand the same instance to the
        /// task manager.
        /// </summary>
        private InvalidateTask _invalidateTask;

        #region Constructors

        public LicenseManager(IDatabaseManager databaseManager, IAdManager adManager, ITaskManager taskManager)
        {
            _invalidateTask = new InvalidateTask(this); 
            _databaseManager = databaseManager;
            _adManager = adManager;
            _taskManager = taskManager;
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Validate throws on the first failure, so a license that fails the check is never stored.
        /// It is stored under the product name taken from the license itself.
        /// </summary>
        public void Add(string license)
        {
            Logger.Debug("Trying to add license");

            var licenseObject = License.Load(license);
            Validate(licenseObject);

            _databaseManager.AddLicense(licenseObject.Product.Name, license);
        }

        public void Delete(string product)
        {
            Logger.Debug("Trying to delete license '{0}'", product);

            _databaseManager.DeleteLicense(product);
        }

        /// <summary>
        /// The first stored license for the product wins. Stored entries that fail to load or
        /// convert are logged and skipped. With no match a trial is returned, and an unknown
        /// product name throws from GetTrialLicenses.
        /// </summary>
        public LicenseInfo Get(string product)
        {
            Logger.Debug("Trying to get license '{0}'", product);

            LicenseInfo license = null;

            var licenses = _databaseManager.GetLicenses();

            foreach (var l in licenses)
            {
                try
                {
                    var li = Utils.ToLicenseInfo(License.Load(l));
                    if (li.ProductName == product)
                    {
                        license = li;
                        break;
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Invalid license\n");
                }
            }

            if(license == null)
                license = GetTrialLicenses(product);

            // Usage counts go onto whichever object was chosen, whether a stored license or a
            // trial.
            AddAvailableComputers(license);
            AddAvailableUsers(license);

            Logger.Debug("Got license for '{0}'", product);

            return license;
        }

        /// <summary>
        /// Calls the list form of Get and discards its result.
        /// </summary>
        public void Invalidate()
        {
            Get();
        }

        /// <summary>
        /// The list holds a single entry, the file system auditor product.
        /// </summary>
        public IEnumerable<LicenseInfo> Get()
        {
            Logger.Debug("Trying to get licenses");

            return new List<LicenseInfo>
            {
                Get(Constants.FileSystemAuditorProductName)
            };
        }

        #endregion

        #region Private methods
        
        /// <summary>
        /// Only the groups reporter product gets a user count; other products are left unchanged.
        /// </summary>
        private void AddAvailableUsers(LicenseInfo license)
        {
            if (license.ProductName != Constants.GroupsReporterProductName) 
                return;
            license.AvailableUsers = GetUserCount();
        }

        /// <summary>
        /// Returns the cached count if it is non-zero and less than an hour old. For example, a
        /// count taken at 10:00 is reused until 11:00. The filter matches person objects of class
        /// user whose userAccountControl has the normal-account bit (512) set and the disabled bit
        /// (2) clear, using the bitwise-AND matching rule. On failure it logs, returns 0 and leaves
        /// the cache as it was.
        /// </summary>
        private long GetUserCount()
        {
            lock (_syncRoot)
            {
                if (_userCount != 0 &&
                    _lastUserCountTime > DateTime.Now - TimeSpan.FromHours(1))
                return _userCount;

                try
                {
                    _userCount = _adManager.GetUsersByFilter("(&(objectCategory=person)"
   + "(objectClass=user)"
   + "(userAccountControl:1.2.840.113556.1.4.803:=512)"
   + "(!(userAccountControl:1.2.840.113556.1.4.803:=2)))").Count();

                    Logger.Debug("Users in Forest {0}", _userCount);

                    _lastUserCountTime = DateTime.Now;

                    return _userCount;
                }
                catch (Exception e)
                {
                    Logger.Error(e, "Can't get user count\n");
                }
            }

            return 0;
        }

        /// <summary>
        /// Loads every event source by id. For the logon reporter, each source with the
        /// dclogonscollector collector adds one to the domain controller count or the workstation
        /// count, depending on its role flag. For the file system auditor, each source with
        /// objectaccesscollector adds one to the file server count. Counts are added to the values
        /// already on the license, and other products get nothing.
        /// </summary>
        private void AddAvailableComputers(LicenseInfo license)
        {
            var sourceIds = _databaseManager.GetEventSourceIds();

            foreach (var sourceId in sourceIds)
            {
                var source = _databaseManager.GetEventSource(sourceId);
                if (source.Collectors.Any(x => x.Name == "dclogonscollector") && license.ProductName == Constants.LogonReporterProductName)
                {
                    if ((source.Roles & EventSourceRoles.DomainController) != 0)
                        license.AvailableDcs += 1;
                    else
                        license.AvailableWks += 1;
                }
                
                if(source.Collectors.Any(x => x.Name == "objectaccesscollector") && license.ProductName == Constants.FileSystemAuditorProductName)
                    license.AvailableFss += 1;
            }
        }

        /// <summary>
        /// Expiration is the start time plus the trial lifetime, and State is computed from that
        /// same start time. The result for a product is tied to a fixed start time, not to the
        /// current call.
        /// </summary>
        private LicenseInfo GetTrialLicenses(string product)
        {
            if (product == Constants.LogonReporterProductName)
                return new LicenseInfo
                {
                    Expiration = _lrInstallationTime + TimeSpan.FromDays(TrialLicenseLifetimeDays),
                    ProductName = Constants.LogonReporterProductName,
                    Type = LicenseType.Trial,
                    State = GetTrialExpiredState(_lrInstallationTime),
                    QuantityDcs = Constants.TrialDomainControllersCount,
                    QuantityWks = Constants.TrialWorkstationsCount
                };
            if (product == Constants.FileSystemAuditorProductName)
                return new LicenseInfo
                {
                    Expiration = _fsaInstallationTime + TimeSpan.FromDays(TrialLicenseLifetimeDays),
                    ProductName = Constants.FileSystemAuditorProductName,
                    Type = LicenseType.Trial,
                    State = GetTrialExpiredState(_fsaInstallationTime),
                    QuantityFss = Constants.TrialFileServersCount
                };
            if (product == Constants.GroupsReporterProductName)
                return new LicenseInfo
                {
                    Expiration = _grInstallationTime + TimeSpan.FromDays(TrialLicenseLifetimeDays),
                    ProductName = Constants.GroupsReporterProductName,
                    Type = LicenseType.Trial,
                    State = GetTrialExpiredState(_grInstallationTime),
                    QuantityUsers = Constants.TrialUsersCount
                };

            // Any name other than the three products ends here, and the exception reaches the
            // caller of Get.
            throw new Exception(string.Format("Can't find license for '{0}'", product));
        }

        private LicenseState GetTrialExpiredState(DateTime installationTime)
        {
            // Valid when installationTime is at or after now minus 30 days. A start time still at
            // DateTime.MinValue always gives Expired.
            return installationTime >= DateTime.Now - TimeSpan.FromDays(TrialLicenseLifetimeDays) ? LicenseState.Valid : LicenseState.Expired;
        }

        /// <summary>
        /// Checks only the signature, not the expiration date, so an expired but correctly signed
        /// license can still be added. Only the first failure's message is thrown.
        /// </summary>
        public void Validate(License license)
        {
            var failures = license
                .Validate()
                    .Signature(Constants.PublicKey)
                        .AssertValidLicense().ToList();

            if (failures.Any())
            {
                throw new Exception(failures[0].Message);
            }
        }

        public void Start()
        {
            Logger.Debug("Starting license manager");
            // Start times must be read before the task runs, or trials would be built from
            // DateTime.MinValue.
            InstallTrialLicenses();
            _taskManager.RunTask(_invalidateTask);
        }

        /// <summary>
        /// The three reads run in order. If one throws, that field and any later ones stay at
        /// DateTime.MinValue, and those trials show as expired.
        /// </summary>
        private void  InstallTrialLicenses()        
        {
            try
            {
                _lrInstallationTime = GetInstallationTime(LicenseRegPathLogonReporterKey);
                _fsaInstallationTime = GetInstallationTime(LicenseRegPathFileSystemAuditorKey);
                _grInstallationTime = GetInstallationTime(LicenseRegPathGroupsReporterKey);
            }
            catch (Exception e)
            {                
                Logger.Error(e, "Can't open LM key'\n");
            }
        }

        public void Stop()
        {
            Logger.Debug("Stopping license manager");
            _taskManager.CancelTask(_invalidateTask);
        }

        /// <summary>
        /// Opens the key for writing and creates it if it is missing. The first call stores the
        /// current ticks as a QWord, which fixes the trial start, and later calls read that stored
        /// value back.
        /// </summary>
        private DateTime GetInstallationTime(string path)
        {
            var classesRootKey = Registry.ClassesRoot;

            var targetSubKey = (classesRootKey.OpenSubKey(path, true) ?? classesRootKey.CreateSubKey(path));
            if (targetSubKey == null)
                throw new Exception(string.Format("Can't open '{0}'", path));

            object dt = targetSubKey.GetValue(LicenseRegNameKey);
            if (dt == null)
            {
                dt = DateTime.Now.Ticks;
                targetSubKey.SetValue(LicenseRegNameKey, dt, RegistryValueKind.QWord);
            }

            return new DateTime((long)dt);
        }
        #endregion
    }
}
