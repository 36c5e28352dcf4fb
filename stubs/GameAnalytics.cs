// Stand-in for the GameAnalytics SDK (GameAnalyticsSDK): nothing is sent anywhere.
namespace GameAnalyticsSDK
{
    public static class GameAnalytics
    {
        public static void Initialize() { }
    }
}
