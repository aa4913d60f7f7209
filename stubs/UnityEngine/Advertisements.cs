// Stand-in for Unity Ads (UnityEngine.Advertisements): always supported, every zone ready once initialized, a shown ad finishes at once.
using System;

namespace UnityEngine.Advertisements
{
    public enum ShowResult { Finished }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback { get; set; }
    }

    public static class Advertisement
    {
        static bool initialized;
        public static bool isSupported => true;
        public static void Initialize(string appId, bool testMode = false) => initialized = true;
        public static bool IsReady(string zoneId = null) => initialized;
        public static void Show(string zoneId = null, ShowOptions options = null) => options?.resultCallback?.Invoke(ShowResult.Finished);
    }
}
