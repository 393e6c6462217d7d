using System.Collections.Generic;
using System.Windows.Input;

namespace Ixvevo.PelnoRex.UI.Controls.MediaSmartlet
{
    /// <summary>
    /// Routed commands for media tiles. Each command's name and text are the same word.
    /// </summary>
    public class MediaSmartletCommands
    {
        #region Commands

        public static readonly RoutedUICommand Play =
            new RoutedUICommand("Play", "Play", typeof(MediaSmartletCommands));

        public static readonly RoutedUICommand Pause =
            new RoutedUICommand("Pause", "Pause", typeof(MediaSmartletCommands));

        public static readonly RoutedUICommand Stop =
            new RoutedUICommand("Stop", "Stop", typeof(MediaSmartletCommands));

        public static readonly RoutedUICommand Previous =
            new RoutedUICommand("Previous", "Previous", typeof(MediaSmartletCommands));

        public static readonly RoutedUICommand Next =
            new RoutedUICommand("Next", "Next", typeof(MediaSmartletCommands));

        /// <summary>
        /// Maps a command name to its command, e.g. "Next" to Next. Keys come from each Name, so a
        /// renamed command changes its key, and two equal names would throw at type initialization.
        /// </summary>
        public static readonly Dictionary<string, RoutedUICommand> CommandLookup =
            new Dictionary<string, RoutedUICommand>
                {
                    { Play.Name, Play },
                    { Pause.Name, Pause },
                    { Stop.Name, Stop },
                    { Previous.Name, Previous },
                    { Next.Name, Next }
                };

        #endregion

    }
}
