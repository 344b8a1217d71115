// Stand-in for System.DirectoryServices.ActiveDirectory (forest, domain and domain controller
// discovery), which Mono cannot do without a domain. The forest is the one in the directory file
// LdifDirectory reads. Only the members this program calls are here.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Lanletec.Stubs.ActiveDirectory;

namespace System.DirectoryServices.ActiveDirectory
{
    public class Forest
    {
        private Forest(DomainCollection domains, Domain rootDomain)
        {
            Domains = domains;
            RootDomain = rootDomain;
        }

        /// <summary>
        /// Every domainDNS entry of the directory file is a domain of the forest.
        /// </summary>
        public static Forest GetCurrentForest()
        {
            var directory = LdifDirectory.Load();
            if (directory.Domains.Count == 0)
            {
                throw new InvalidOperationException("The directory file holds no domain");
            }
            var domains = directory.Domains.Select(x => new Domain(directory, x)).ToList();
            var root = directory.Domains.IndexOf(directory.RootDomain);
            return new Forest(new DomainCollection(domains), domains[root]);
        }

        public DomainCollection Domains { get; private set; }

        public Domain RootDomain { get; private set; }
    }

    public class DomainCollection : ReadOnlyCollection<Domain>
    {
        internal DomainCollection(IList<Domain> domains)
            : base(domains)
        {
        }
    }

    public class Domain
    {
        private readonly LdifDirectory _directory;
        private readonly LdifEntry _entry;

        internal Domain(LdifDirectory directory, LdifEntry entry)
        {
            _directory = directory;
            _entry = entry;
            Name = LdifDirectory.DomainName(entry.Dn);
        }

        public string Name { get; private set; }

        /// <summary>
        /// The domain's first domain controller in the directory file.
        /// </summary>
        public DomainController PdcRoleOwner
        {
            get
            {
                var controller = FindAllDiscoverableDomainControllers().FirstOrDefault();
                if (controller == null)
                {
                    throw new InvalidOperationException("The domain '" + Name + "' has no domain controller");
                }
                return controller;
            }
        }

        public DomainControllerCollection FindAllDiscoverableDomainControllers()
        {
            var controllers = _directory.DomainControllers(_entry).Select(x => new DomainController(x.First("dNSHostName")));
            return new DomainControllerCollection(controllers.ToList());
        }
    }

    public class DomainController
    {
        internal DomainController(string name)
        {
            Name = name;
        }

        /// <summary>
        /// The DNS host name.
        /// </summary>
        public string Name { get; private set; }
    }

    public class DomainControllerCollection : ReadOnlyCollection<DomainController>
    {
        internal DomainControllerCollection(IList<DomainController> controllers)
            : base(controllers)
        {
        }
    }
}
