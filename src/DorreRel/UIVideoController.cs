/*
 * Flips a private hidden-video flag on each tap; nothing in this class reads the flag.
 */
using UnityEngine;
using UnityEngine.UI;

namespace DorreRel
{
    public class UIVideoController : MonoBehaviour
    {
        private bool _isVideoHidden;
        
        public void onTapHideVideo()
        {
            if (!_isVideoHidden)
            {
                _isVideoHidden = true;
            }
            else
            {
                _isVideoHidden = false;
            }
        }
    }
}
