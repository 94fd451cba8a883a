using UnityEngine.UI;

namespace DorreRel {
    /// <summary>
    /// Scroll view of the rooms and tables lists; RoomsManager and TablesManager switch it off while
    /// they rebuild their cells and back on when done.
    /// </summary>
    public class ScrollRectEx : ScrollRect {
    }
}
