namespace ixvevo.SmartCenter.AmsConfig
{
    /// <summary>
    /// Kind of a tile's application, saved by name as the Type element of its settings file.
    /// InfoView, ShortcutToWeb and ShortcutToRss are the kinds older tile files carry (the
    /// registration tool writes them, and ControlWindow copies those files into this store).
    /// Web is a website tile: the shell's browser, given "chromeless" and the address.
    /// </summary>
    public enum AppType
    {
        InfoView,
        ShortcutToExe,
        ShortcutToWeb,
        ShortcutToRss,
        Hosted,
        Native,
        WebPage,
        Web,
        HTML,
        BrowserApp,
        ExternalApp
    }
}
