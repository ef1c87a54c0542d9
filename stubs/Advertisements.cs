// Stand-in for Unity Ads (UnityEngine.Advertisements): no ad network here. Show() prints the interstitial it
// would show; Show(placement, options) answers with the result the stand-in setting `result` holds; IsReady
// answers the setting `ready` once initialised.
using System;

namespace UnityEngine.Advertisements {
    public enum ShowResult { Failed, Skipped, Finished }

    public class ShowOptions {
        public Action<ShowResult> resultCallback { get; set; }
    }

    public static class Advertisement {
        public static ShowResult result = ShowResult.Finished;
        public static bool ready = true;
        public static bool isInitialized { get; private set; }

        public static void Initialize(string gameId) {
            isInitialized = true;
            Debug.Log("Ads: initialized " + gameId);
        }

        public static bool IsReady() => isInitialized && ready;
        public static bool IsReady(string placementId) => isInitialized && ready;
        public static void Show() => Debug.Log("Ads: showing an interstitial");

        public static void Show(string placementId, ShowOptions showOptions) {
            Debug.Log("Ads: showing " + placementId + ": " + result);
            showOptions.resultCallback(result);
        }
    }
}
