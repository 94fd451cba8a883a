// Stand-in for Highlight Plus: the outline/glow component, found on objects by type; it draws nothing.
using UnityEngine;

namespace HighlightPlus
{
    public class HighlightEffect : MonoBehaviour
    {
    }
}
