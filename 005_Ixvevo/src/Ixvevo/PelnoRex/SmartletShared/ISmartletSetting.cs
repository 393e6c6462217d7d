using System;
using System.Collections.Generic;
using Ixvevo.PelnoRex.UI.Model.Messages;

namespace Ixvevo.PelnoRex.SmartletShared
{
    /// <summary>
    /// Read-only app settings; CreationTime is null when no creation time is known.
    /// </summary>
    public interface ISmartletSetting
    {
        string AppId { get; }

        string XamlFile { get; }

        string LibFile { get; }

        string FilePath { get; }

        string ResFile { get; }

        /// <summary>
        /// Files listed here are removed together with DeleteFolder.
        /// </summary>
        List<string> DeleteFiles { get; }

        string DeleteFolder { get; }

        string Category { get; }

        TsActions Actions { get; }

        DateTime? CreationTime { get; }
    }
}
