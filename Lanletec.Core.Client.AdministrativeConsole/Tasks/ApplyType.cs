namespace Lanletec.Core.Client.AdministrativeConsole.Tasks
{
    /// <summary>
    /// What ApplyAuditPermissionsTask does: set the audit rule or remove the account's rules.
    /// </summary>
    public enum ApplyType
    {
        Apply,
        Remove
    }
}
