/*
 * Holds the relative folder that both settings serializers append to their data roots.
 */
namespace RegisterSmartCenterApp
{
    public static class ApplicationInfo
    {
        public static string directory = @"MellaDor\PelnoRex\SmartCenter 2.0";
    }
}
