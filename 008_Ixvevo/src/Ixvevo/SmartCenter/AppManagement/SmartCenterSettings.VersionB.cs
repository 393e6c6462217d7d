/*
 * The part of SmartCenterSettings that version B adds: a check of the local config file, run
 * through SmartCenterApp.MethodNoParameters. Nothing in the shell calls it.
 */
using System;
using System.Configuration;

namespace ixvevo.SmartCenter.AmsConfig
{
  public partial class SmartCenterSettings
  {
    /// <summary>
    /// A little method to actively test out the use of a local config that has to be overridden by e.g. the installer.
    /// </summary>
    public static void TestConfigFile()
    {
      // The delegate is built and run at once, so the effect is that of a direct try/catch.
      SmartCenterApp.MethodNoParameters executor = () =>
      {
        try
        {
          // Opening the configuration parses the per-user file and throws if the file is
          // malformed. The returned object itself is discarded.
          ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal);
        }
        catch (Exception e)
        {
          DeleteConfig(e);
        }
      };
      executor();
    }
  }
}
