// Stand-in for the analytics service (AnalytiAll.EventManager), which is not rebuilt: each call prints one line.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace AnalytiAll
{
    public static class EventManager
    {
        public static void LogEvent(string name)
        {
            Debug.Log("[analytics] " + name);
        }

        public static void LogEvent(string name, Dictionary<string, string> parameters)
        {
            Debug.Log("[analytics] " + name + " {" + string.Join(", ", parameters.Select(p => p.Key + ": " + p.Value)) + "}");
        }

        public static void InappShopButtonClick() { Debug.Log("[analytics] inapp shop button click"); }
        public static void InappItemButtonClick(string id, string storeId) { Debug.Log("[analytics] inapp item button click " + id + " (" + storeId + ")"); }
        public static void InappPurchaseFailed(string id) { Debug.Log("[analytics] inapp purchase failed " + id); }
        public static void InappPurchaseCancelled(string id) { Debug.Log("[analytics] inapp purchase cancelled " + id); }
        public static void InappPurchaseCompleted(string id) { Debug.Log("[analytics] inapp purchase completed " + id); }
        public static void InappPurchaseRestored(bool result) { Debug.Log("[analytics] inapp purchase restored " + result); }
    }
}
