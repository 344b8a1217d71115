using System.Windows.Controls;

namespace Lanletec.Core.Client.AdministrativeConsole.Controls.Tiles
{
    /// <summary>
    /// A tile standing for one report; its DataContext is the report it opens.
    /// </summary>
    public class MetroTile : ContentControl
    {
    }
}
