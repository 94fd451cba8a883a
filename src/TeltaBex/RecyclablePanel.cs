/*
 * Moves the scroll view's bottom and top edges relative to its anchors by rewriting only the y
 * parts of offsetMin and offsetMax and keeping the x parts.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TeltaBex {
    public class RecyclablePanel : MonoBehaviour {
        public RectTransform scrollViewRect;

        public void setRectVertically(float bottom, float top){
            scrollViewRect.offsetMin = new Vector2(scrollViewRect.offsetMin.x, bottom); // Bottom
            scrollViewRect.offsetMax = new Vector2(scrollViewRect.offsetMax.x, top); // Top
        }

    }
}
