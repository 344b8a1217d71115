/*
 * Directory computer record that adds a UserAccountControl integer, which ToString prints with the
 * name and SID.
 */
namespace Lanletec.Core.Interchange.AD
{
    public class Computer : AdObjectBase
    {
        public int UserAccountControl { get; set; }

        public override string ToString()
        {
            return string.Format(@"Name '{0}', Sid '{1}', UserAccountControl '{2}'", Name, Sid, UserAccountControl);
        }
    }
}
