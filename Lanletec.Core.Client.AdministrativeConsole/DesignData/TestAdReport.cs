/*
 * Sample binding data kept in the DesignData namespace. It holds one in-progress flat report with
 * two Group items, plus constant flags, exposed as read-only properties. The report is built once
 * in the constructor, and the flags always report an item selected, no loading and the filter
 * hidden.
 */
using System.Collections.Generic;
using Lanletec.Core.Client.AdministrativeConsole.Controls.Misc;
using Lanletec.Core.Interchange.AD;
using Lanletec.Core.Interchange.Reports;

namespace Lanletec.Core.Client.AdministrativeConsole.DesignData
{
    public class TestAdReport
    {
        readonly AdObjectsReport _report;

        public TestAdReport()
        {
            // Name, State and Items are set, but ObjectsType and GenerateTime are not, so they
            // keep their defaults.
            _report = new AdObjectsFlatReport
            {
                
                Name = "Users whose passwords will expire in 42 days",
                State = State.InProgress,
                Items = new List<AdObjectBase>
                {
                    new Group
                    {
                        DistinguishedName = "DN=lanletec, DN=local",
                        Domain = "main domain",
                        Name = "Super Report",
                        Member = new[]
                        {
                            "Users",
                            "Admins"
                        }
                    },
					 new Group
                    {
                        DistinguishedName = "DN=dev, DN=prod",
                        Domain = "sub.domain",
                        Name = "Dev Report",
                        Member = new[]
                        {
                            "Developers",
                            "Operators"
                        }
                    },
                }
            };
        }

        /// <summary>
        /// These values are constants that nothing changes, and the class raises no change
        /// notifications.
        /// </summary>
        public bool IsItemSelected { get { return true; } }
        public bool IsDataLoading { get { return false; } }
        public bool IsFilterVisible { get { return false; } }

        public AdObjectsReport Report { get { return _report; } }
    }
}
