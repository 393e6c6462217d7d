namespace Ixvevo.PelnoRex.UI.Controls.TouchCanvas
{
    /// <summary>
    /// Owner type of the ComponentResourceKeys under which the canvas item templates
    /// (SmartletContentTemplate, HostedApplicationInfoTemplate) are found.
    /// </summary>
    public class ExternalKeyExtension
    {
    }
}
