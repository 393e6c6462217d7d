namespace Ixvevo.SmartCenter.Lib {
    /// <summary>
    /// Signature every handler of an incoming RequestClass must match.
    /// </summary>
    public delegate void RequestReceivedDelegate( RequestClass request );
}
