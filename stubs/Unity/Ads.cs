// Stand-in for the ad service (UnityEngine.Advertisements): ready once initialised, shows
// nothing, and answers every Show as a finished ad.
using System;

namespace UnityEngine.Advertisements
{
    public enum ShowResult
    {
        Failed,
        Skipped,
        Finished,
    }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback { get; set; }
    }

    public static class Advertisement
    {
        public static bool isInitialized { get; private set; }

        // Ads answered so far.
        public static int ShownCount { get; private set; }

        public static void Initialize(string appId, bool testMode)
        {
            isInitialized = true;
        }

        public static bool IsReady()
        {
            return isInitialized;
        }

        public static bool IsReady(string placementId)
        {
            return isInitialized;
        }

        public static void Show(string placementId, ShowOptions options)
        {
            ShownCount++;
            if (options != null && options.resultCallback != null)
                options.resultCallback(ShowResult.Finished);
        }
    }
}
