namespace Ixvevo.PelnoRex.UI.Controls.MagicMenu
{
    /// <summary>
    /// What the shell does when a magic menu item is chosen.
    /// </summary>
    public enum MagicMenuAction
    {
        Create,
        Find,
        Graffiti,
        Background,
        Video,
        Photo,
        MiniApp
    }
}
