/*
 * Sample list of five AdObjectsReport objects in the shapes the converters handle: a categorized
 * report in the Error state, flat reports in progress, one with no State set, and one with a
 * GenerateTime and no items. The list is built once in the constructor and exposed through Reports
 * alongside two constant flags.
 */
using System.Collections.Generic;
using Lanletec.Core.Interchange.AD;
using Lanletec.Core.Interchange.Reports;

namespace Lanletec.Core.Client.AdministrativeConsole.DesignData
{
    public class TestAdReportsList
    {
        readonly IEnumerable<AdObjectsReport> _reports;

        public TestAdReportsList()
        {
            var list = new List<AdObjectsReport>();
            // Categorized Groups report in the Error state with no ErrorMessage set. It gets the
            // red brush and the "ERROR" time text, and ReportToGroupsConverter turns its two
            // categories into four rows.
            list.Add(
                new AdObjectsCategorizedReport
                {
                    Name = "Groups with circular nesting",
                    State = State.Error,
                    ObjectsType = ObjectsType.Groups,
                    Categories = new List<Category<AdObjectBase>>
                    {
                        new Category<AdObjectBase>
                        {
                            // A non-empty category name makes its group Visible in
                            // CollectionGroupVisibilityConverter.
                            Name="Category",
                            Items =  new List<AdObjectBase>
                                {
                                    new Group {
                                        // Only this item sets Domain; the others leave it at its
                                        // default, so GroupModel.Domain differs between rows.
                                        Domain = "some.local",
                                        DistinguishedName = "DN=lanletec, DN=local",
                                        Name = "Super Report",
                                        Member = new[] 
                                        {
                                            "Users",
                                            "Admins"
                                        }
                                    },
                                    new Group { 
                                        DistinguishedName = "DN=dev, DN=prod",
                                        Name = "Dev Report",
                                        Member = new[] 
                                        {
                                            "Developers",
                                            "Operators"
                                        }
                                    },
                                }   ,
                        },
                        new Category<AdObjectBase>
                        {
                            Name="Another category",
                            Items =  new List<AdObjectBase>
                                {
                                    new Group {
                                        DistinguishedName = "DN=lanletec, DN=local",
                                        Name = "Super Report",
                                        Member = new[] 
                                        {
                                            "Users",
                                            "Admins"
                                        }
                                    },
                                    new Group { 
                                        DistinguishedName = "DN=dev, DN=prod",
                                        Name = "Dev Report",
                                        Member = new[] 
                                     {
                                            "Developers",
                                            "Operators"
                                        }
                                    },
                                }   ,
                        }
                    }
                });

            // Flat Users report in progress, so ReportStateToInProgressConverter yields true. Its
            // items are Group objects rather than User, so their rows keep default logon and
            // bad-password fields.
            list.Add(new AdObjectsFlatReport
            {
                Name = "Users whose passwords will expire in 42 days", 
                State = State.InProgress, 
                ObjectsType = ObjectsType.Users,
                Items = new List<AdObjectBase>
                {
                    new Group {
                        DistinguishedName = "DN=lanletec, DN=local",
                        Name = "Super Report",
                        Member = new[] 
                       {
                            "Users",
                            "Admins"
                        }
                    },
                    new Group { DistinguishedName = "DN=dev, DN=prod",
                        Name = "Dev Report",
                        Member = new[] 
                        {
                            "Developers",
                            "Operators"
                        }
                    },
                }
            });

            // No State is set, so it keeps the State enum's default, and its three empty Group
            // items give three rows with default fields.
            list.Add(new AdObjectsFlatReport
            {
                Name = "Users that have not logged on within the last 365 days",
                ObjectsType = ObjectsType.Users,
                Items = new List<AdObjectBase>
                {
                    new Group(),new Group(),new Group()
                }
           });

            // No ObjectsType is set, so it passes the Users or Groups filter only if the enum's
            // default equals one of them.
            list.Add(new AdObjectsFlatReport
            {
                Name = "Users that are at a risk of token bloat",
                State = State.InProgress,
                Items = new List<AdObjectBase>
                {
                    new Group()
                }
           });

            // This is the only report with a GenerateTime, so TimeConverter shows it in local time
            // unless its State is Error. It sets no Items.
            list.Add(new AdObjectsFlatReport
            {
                Name = "Groups with similar",
                GenerateTime = System.DateTime.Now,
                ObjectsType = ObjectsType.Groups
            });

            // The List is exposed as IEnumerable through Reports rather than copied.
            _reports = list;
        }

        /// <summary>
        /// Both flags are constant, and IsDataLoading is true here, unlike in TestAdReport.
        /// </summary>
        public bool IsItemSelected { get { return true; } }
        public bool IsDataLoading { get { return true; } }

        public IEnumerable<AdObjectsReport> Reports { get { return _reports; } }
    }
}
