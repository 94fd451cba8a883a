using UnityEngine.UI;

namespace DorreRel {
    /// <summary>
    /// Scroll view of the friends, suggested friends and contacts lists; the lists only put it back
    /// at the top when they refill.
    /// </summary>
    public class ScrollRectSpeed : ScrollRect {
    }
}
