namespace ixvevo.SmartCenter
{
    /// <summary>
    /// Only holds the values; the units of the timeouts are set by whatever reads them.
    /// </summary>
    public class ProcessManagementParameters
    {
        public int WindowHandleInitialWaitTime { get; set; }
        public double ProcessLaunchKillTimeout { get; set; }
        public double CloseTimeBeforeKill { get; set; }
    }
   
}
