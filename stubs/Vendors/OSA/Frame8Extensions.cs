// Stand-in for frame8's extension methods that ship with OSA (frame8.Logic.Misc.Other.Extensions): finding a
// component at a child path, and placing a RectTransform from a parent's edge while keeping its anchors.
using UnityEngine;

namespace frame8.Logic.Misc.Other.Extensions
{
    public static class UnityExtensions
    {
        // The component of type T on the child at the path ("A/B"), or null when the child or the component is missing.
        public static T GetComponentAtPath<T>(this Transform transform, string path, out T foundComponent) where T : Component
        {
            Transform child = transform.Find(path);
            foundComponent = child == null ? null : child.GetComponent<T>();
            return foundComponent;
        }

        public static void SetInsetAndSizeFromParentBottomEdgeWithCurrentAnchors(this RectTransform child, float inset, float size)
            => SetFromParentStartEdge(child, 1, inset, size);

        public static void SetInsetAndSizeFromParentLeftEdgeWithCurrentAnchors(this RectTransform child, float inset, float size)
            => SetFromParentStartEdge(child, 0, inset, size);

        // Puts the child's lower (left or bottom) edge at inset from the parent's same edge, with the given size,
        // by moving its offsets only.
        static void SetFromParentStartEdge(RectTransform child, int axis, float inset, float size)
        {
            float parentSize = child.parent is RectTransform p ? p.rect.size[axis] : (axis == 0 ? Screen.width : Screen.height);
            Vector2 min = child.offsetMin, max = child.offsetMax;
            min[axis] = inset - child.anchorMin[axis] * parentSize;
            max[axis] = inset + size - child.anchorMax[axis] * parentSize;
            child.offsetMin = min;
            child.offsetMax = max;
        }
    }
}
