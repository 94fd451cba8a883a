using UnityEngine;

namespace TeltaBex
{
    /// <summary>
    /// The app's own version. versionNumber is the one people see and analytics report;
    /// buildNumber counts builds and is what the version check compares with the appVersion the
    /// server's config names: a higher appVersion asks the player to update.
    /// </summary>
    public class VersionController : MonoBehaviour
    {
        public string versionNumber = "1.0";
        public int buildNumber = 1;
    }
}
