// Stand-in for Unity Ads (UnityEngine.Advertisements) and for UnityEngine.SceneManagement, of which
// nothing is called. An ad is always ready; showing one prints its placement and reports it watched
// to the end.
using System;

namespace UnityEngine.Advertisements
{
    public enum ShowResult { Failed, Skipped, Finished }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback;
    }

    public static class Advertisement
    {
        public static bool IsReady(string placementId) => true;

        public static void Show(string placementId, ShowOptions options = null)
        {
            Console.WriteLine("ad: " + placementId);
            options?.resultCallback?.Invoke(ShowResult.Finished);
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager { }
}
