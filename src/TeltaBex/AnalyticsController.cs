/*
 * Switches on Unity Analytics, device statistics and performance reporting when the component
 * wakes, then uses Invoke to schedule a call to testAnalyticsDebug by name one second later.
 */
using UnityEngine;
using UnityEngine.Analytics;

#pragma warning disable CS0618 // Type or member is obsolete

namespace TeltaBex
{
    public class AnalyticsController : MonoBehaviour
    {
        public VersionController versionController;

        void Awake()
        {
            Debug.Log("AnalyticsController enabled");

            Analytics.enabled = true;
            Analytics.deviceStatsEnabled = true;


            UnityEngine.Analytics.PerformanceReporting.enabled = true;


            Invoke("testAnalyticsDebug", 1f);
        }
        void testAnalyticsDebug()
        {
        }
    }
}
