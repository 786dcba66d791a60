// Stands in for the Unity Ads plug-in's Advertisement: a network that, once initialised, always has
// an ad ready and reports each shown ad as finished.
// Stand-in only: Reset puts the network back.
using System.Collections.Generic;

namespace UnityEngine.Advertisements
{
    public static class Advertisement
    {
        private static bool initialized;
        private static readonly Dictionary<string, MetaData> metaData = new Dictionary<string, MetaData>();

        public static bool isSupported { get { return true; } }

        public static bool isInitialized { get { return initialized; } }

        public static void Initialize(string gameId)
        {
            initialized = true;
        }

        public static bool IsReady(string placementId)
        {
            return initialized;
        }

        /// <summary>
        /// Shows an ad and reports its result to the options' callback: Finished, or Failed when the
        /// network is not initialised.
        /// </summary>
        public static void Show(string placementId, ShowOptions showOptions)
        {
            ShowResult result = initialized ? ShowResult.Finished : ShowResult.Failed;
            if (showOptions != null && showOptions.resultCallback != null)
                showOptions.resultCallback(result);
        }

        public static void SetMetaData(MetaData metaData)
        {
            Advertisement.metaData[metaData.category] = metaData;
        }

        /// <summary>
        /// Stand-in only: back to an uninitialised network with no metadata.
        /// </summary>
        public static void Reset()
        {
            initialized = false;
            metaData.Clear();
        }
    }
}
