// Stand-in for Tulpep.ActiveDirectoryObjectPicker (the Windows directory object picker).
// Only the members this program uses are here. Without the Windows picker, the dialog asks for
// the object names as text, separated by ';'.
using System;
using System.Linq;
using System.Windows.Forms;

namespace Tulpep.ActiveDirectoryObjectPicker
{
    public enum ObjectTypes
    {
        Computers,
        Groups
    }

    public enum Locations
    {
        All,
        JoinedDomain
    }

    public class DirectoryObject
    {
        public DirectoryObject(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    public class DirectoryObjectPickerDialog
    {
        public ObjectTypes AllowedObjectTypes { get; set; }

        public ObjectTypes DefaultObjectTypes { get; set; }

        public Locations AllowedLocations { get; set; }

        public Locations DefaultLocations { get; set; }

        public bool MultiSelect { get; set; }

        public bool ShowAdvancedView { get; set; }

        /// <summary>
        /// The objects picked by the last ShowDialog that returned OK; null before that.
        /// </summary>
        public DirectoryObject[] SelectedObjects { get; private set; }

        /// <summary>
        /// Asks for names of DefaultObjectTypes; on OK, SelectedObjects holds the non-empty names
        /// (only the first unless MultiSelect).
        /// </summary>
        public DialogResult ShowDialog()
        {
            using (var form = new Form())
            {
                var names = new TextBox { Dock = DockStyle.Top };
                var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
                form.Text = "Select " + DefaultObjectTypes + (MultiSelect ? " (separate names with ';')" : string.Empty);
                form.ClientSize = new System.Drawing.Size(400, names.Height + ok.Height);
                form.FormBorderStyle = FormBorderStyle.FixedDialog;
                form.StartPosition = FormStartPosition.CenterScreen;
                form.Controls.Add(names);
                form.Controls.Add(ok);
                form.AcceptButton = ok;

                var result = form.ShowDialog();
                if (result == DialogResult.OK)
                {
                    var picked = names.Text.Split(';').Select(x => x.Trim()).Where(x => x.Length > 0);
                    SelectedObjects = picked.Take(MultiSelect ? int.MaxValue : 1).Select(x => new DirectoryObject(x)).ToArray();
                }

                return result;
            }
        }
    }
}
