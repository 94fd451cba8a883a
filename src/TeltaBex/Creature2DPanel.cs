/*
 * Holds a creature image and link; tapping passes creatureURL to the map controller's
 * addCreatureURLToken.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TeltaBex
{
    public class Creature2DPanel : MonoBehaviour
    {
        public RawImage imageTexture;
        public string creatureURL;
        public string mediaId;

        public void onTapAddCreatureURL()
        {
            MapController.instance.addCreatureURLToken(creatureURL);
        }
    }
}
