using IXVEVO.PelnoRex.Library.SCHelpers;

namespace ixvevo.SmartCenter.Lib {
    /// <summary>
    /// Signature every handler of an incoming RequestClass must match.
    /// </summary>
    public delegate void RequestReceivedDelegate( RequestClass request );

    /// <summary>
    /// Receives the full path of a tile settings file written in the update folder.
    /// </summary>
    public delegate void UpdateAMSConfigFile( string file );
}
