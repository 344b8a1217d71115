/*
 * Shares one Entity Framework context per thread by reference counting. Current returns the
 * thread's context, creating it on first use, and counts each caller; Dispose releases the
 * underlying context only when the last caller disposes. Using and Save wrap this pair, so nested
 * calls on one thread reuse the same context and its tracked changes.
 */
using Lanletec.Core.Server.Database.Persistent;

namespace Lanletec.Core.Server.Database
{
  public class Context : System.Data.Entity.DbContext
  {
    private ulong _referenceCount;

    /// <summary>
    /// ThreadStatic gives each thread its own slot, so Current on different threads returns
    /// different contexts.
    /// </summary>
    [System.ThreadStatic] private static Context _currentContext;
    private static readonly object CurrentContextLock = new object();

    private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

    public System.Data.Entity.DbSet<EventSource> EventSources { get; set; }
    public System.Data.Entity.DbSet<EventCollector> EventCollectors { get; set; }

    public System.Data.Entity.DbSet<DcLogonEvent> DcLogonEvents { get; set; }

    public System.Data.Entity.DbSet<ObjectAccessEvent> ObjectAccessEvents { get; set; }

    public System.Data.Entity.DbSet<FsObject> FsObjectsConfiguration { get; set; }

    public System.Data.Entity.DbSet<Persistent.Configuration> Configurations { get; set; }

    public System.Data.Entity.DbSet<LicenseInfo> Licenses { get; set; }

    protected override void OnModelCreating(System.Data.Entity.DbModelBuilder modelBuilder)
    {
      modelBuilder.Entity<EventSource>().ToTable("EventSources");

      modelBuilder.Entity<EventCollector>().ToTable("EventCollectors");

      modelBuilder.Entity<DcLogonEvent>().ToTable("DcLogonEvents");

      modelBuilder.Entity<ObjectAccessEvent>().ToTable("ObjectAccessEvents");

      modelBuilder.Entity<FsObject>().ToTable("FileSystemObjectsConfiguration");

      modelBuilder.Entity<Persistent.Configuration>().ToTable("Configuration");

      modelBuilder.Entity<LicenseInfo>().ToTable("Licenses");

      // Removing this keeps any entity not named by ToTable from getting a pluralized table name.
      modelBuilder.Conventions.Remove<
        System.Data.Entity.ModelConfiguration.Conventions.PluralizingTableNameConvention>();
    }

    public static Context Current()
    {
      lock (CurrentContextLock)
      {
        var res = _currentContext ?? (_currentContext = new Context());

        res.AddRef();
        return res;
      }
    }

    private void AddRef()
    {
      _referenceCount++;
    }

    protected override void Dispose(bool disposing)
    {
      if (!disposing)
      {
        base.Dispose(disposing);
        return;
      }

      lock (CurrentContextLock)
      {
        // A context created with new instead of Current has a count of zero, so it is disposed at
        // once.
        if (_referenceCount == 0)
        {
          base.Dispose(true);
          return;
        }

        _referenceCount--;

        // Example: an outer Using raises the count to 1 and a nested Save raises it to 2. The
        // inner dispose drops it to 1 and returns; only the outer dispose reaches 0 and disposes.
        if (_referenceCount != 0) return;

        // Clearing the slot makes the next Current on this thread build a new context rather than
        // return a disposed one.
        _currentContext = null;

        base.Dispose(true);
      }
    }

    public static T Using<T>(System.Func<Context, T> action)
    {
      using (var ctx = Current())
      {
        return action.Invoke(ctx);
      }
    }

    public static void Using(System.Action<Context> action)
    {
      using (var ctx = Current())
      {
        action.Invoke(ctx);
      }
    }

    public static void Save(System.Action<Context> action)
    {
      Using(ctx =>
      {
        action.Invoke(ctx);

        // The context may belong to an outer caller, so this also saves that caller's pending
        // changes.
        ctx.SaveChanges();

        Logger.Trace("Db context saved");
      });
    }
  }
}
