/*
 * File or folder, used by FsObject, access events and access filters; File is the default value.
 */
namespace Lanletec.Core.Interchange
{
    public enum ObjectTypes
    {
        File,
        Folder
    }
}
