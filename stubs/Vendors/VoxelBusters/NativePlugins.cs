// Stand-in for VoxelBusters Native Plugins: the game-services types and the base of its disabled-feature demo screens.
using UnityEngine;

namespace VoxelBusters.NativePlugins
{
    public enum eLeaderboardTimeScope
    {
        TODAY,
        WEEK,
        ALL_TIME
    }

    public class Leaderboard
    {
    }
}

namespace VoxelBusters.NativePlugins.Demo
{
    // The screen shown for a feature that is turned off in the plugin's settings: it does nothing.
    public class NPDisabledFeatureDemo : MonoBehaviour
    {
    }
}
