// Stand-in for the Ready Player Me avatar SDK's eye blinking and lip-sync components: plain components that
// animate nothing.
using UnityEngine;

namespace Wolf3D.ReadyPlayerMe.AvatarSDK
{
    public class EyeAnimationHandler : MonoBehaviour
    {
    }

    public class VoiceHandler : MonoBehaviour
    {
    }
}
