using UnityEngine;

namespace TeltaBex
{
    /// <summary>
    /// The grid the video views are laid out on. UIDndVideoConferenceController and
    /// UIDndLayoutController only hold a reference to it; the tiles themselves are placed by
    /// VirtualConferenceCall, so nothing here is called.
    /// </summary>
    public class GridManager : MonoBehaviour
    {
    }
}
