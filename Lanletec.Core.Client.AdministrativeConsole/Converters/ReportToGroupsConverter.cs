/*
 * Flattens an AdObjectsReport into GroupModel rows and wraps them in a FlatGroupListCollectionView
 * grouped by Category. A Flat report yields rows with no category. A Categorized report copies
 * each category's name onto every row built from its items, which the view then groups on.
 * GetGroupModel copies the fields shared by all AD objects and adds logon and bad-password data
 * only for User items. A value that is not a report yields null, and any other report Type throws.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Data;
using Lanletec.Core.Client.AdministrativeConsole.Controls.Misc;
using Lanletec.Core.Interchange.AD;
using Lanletec.Core.Interchange.Reports;
using Type = Lanletec.Core.Interchange.Reports.Type;

namespace Lanletec.Core.Client.AdministrativeConsole.Converters
{
    /// <summary>
    /// Converts data for general groups report
    /// </summary>
    public class ReportToGroupsConverter : BaseValueConverter
    {
        public override object Convert(object value)
        {
            var report = value as AdObjectsReport;
            if (report == null)
            {
                // nothing to render
                return null;
            }
            var result = new List<GroupModel>();
            switch (report.Type)
            {
                case Type.Flat:
                    // The cast relies on Type matching the concrete class; a report marked Flat
                    // that is not an AdObjectsFlatReport throws InvalidCastException.
                    foreach (var item in ((AdObjectsFlatReport)report).Items)
                    {
                        result.Add(GetGroupModel(item));
                    }
                    break;
                case Type.Categorized:
                    foreach (var category in ((AdObjectsCategorizedReport)report).Categories)
                    {
                        foreach (var item in category.Items)
                        {
                            var model = GetGroupModel(item);
                            // Category is set after GetGroupModel, which never assigns it, so rows
                            // from Flat reports keep a null Category and share one group.
                            model.Category = category.Name;
                            result.Add(model);
                        }
                    }
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            var view = new FlatGroupListCollectionView(result);
            if (view.GroupDescriptions != null)
            {
                view.GroupDescriptions.Add(new PropertyGroupDescription("Category"));
            }
            return view;
        }

        private GroupModel GetGroupModel(AdObjectBase item)
        {
            var model = new GroupModel
            {
                Domain = item.Domain, 
                PrincipalName = item.Name,
                DistinguishedName = item.DistinguishedName,
                WhenChanged = item.WhenChanged
            };
            var user = item as User;
            if (user != null)
            {
                model.LastLogonTime = user.LastLogonTimeStamp;
                model.BadPasswordTime = user.BadPasswordTime;
                model.BadPwdCount = user.BadPwdCount;
            }
            return model;
        }
    }
}
