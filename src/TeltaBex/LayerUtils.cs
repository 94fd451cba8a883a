/*
 * Sets a GameObject and all of its descendants to a named layer, depth first. A null root does
 * nothing, and the layer name is looked up again at every node.
 */
using UnityEngine;

namespace TeltaBex
{
    /// <summary>
    /// Set all provided children recursively to a new layer
    /// </summary>

    public class LayerUtils : MonoBehaviour
    {
        public static void SetLayerRecursively(GameObject obj, string newLayer)
        {
            if (null == obj)
            {
                return;
            }

            obj.layer = LayerMask.NameToLayer(newLayer);

            // Enumerating a Transform yields only its direct children, so the recursive call is
            // what reaches deeper levels.
            foreach (Transform child in obj.transform)
            {
                if (null == child)
                {
                    continue;
                }
                SetLayerRecursively(child.gameObject, newLayer);
            }
        }
    }
}
