namespace Lanletec.Core.Client.AdministrativeConsole.ViewModels
{
    /// <summary>
    /// The kind of sources a SourcesView lists, given in its address (SourcesView.xaml?Type=Computers).
    /// </summary>
    public enum SourceTypes
    {
        Computers
    }
}
