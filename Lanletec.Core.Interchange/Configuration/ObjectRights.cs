namespace Lanletec.Core.Interchange.Configuration
{
    /// <summary>
    /// Bits of FsObject.AuditRights; they are the values of System.Security.AccessControl.FileSystemRights.
    /// </summary>
    public static class ObjectRights
    {
        public const int ReadData = 0x1;
        public const int WriteData = 0x2;
        public const int AppendData = 0x4;
        public const int WriteExtendedAttributes = 0x10;
        public const int WriteAttributes = 0x100;
        public const int WritePermissions = 0x40000;
        public const int TakeOwnership = 0x80000;
    }
}
