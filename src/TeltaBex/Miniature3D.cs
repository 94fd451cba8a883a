/*
 * Moves one target object between render layers: TransparentFX when switched on, otherwise
 * 3DBackground on a 3D map or Default on any other map. Assigning layer changes only that
 * GameObject, not its children.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

namespace TeltaBex
{
    public class Miniature3D : MonoBehaviour
    {
        public GameObject targetMiniature;

        public void switchMiniatureToTransparentLayer(bool isSwitch)
        {
            if (isSwitch)
            {
                targetMiniature.layer = LayerMask.NameToLayer("TransparentFX");
            }
            else
            {
                if (MapController.instance.is3DMap)
                {
                    targetMiniature.layer = LayerMask.NameToLayer("3DBackground");
                }
                else
                {
                    targetMiniature.layer = LayerMask.NameToLayer("Default");
                }
            }
        }
    }
}
