using UnityEngine;

namespace DorreRel {
    /// <summary>
    /// State of the permissions page of the sign-up screens; DorreRelAuth sets it as the page opens
    /// and closes and resets the notifications circle on leaving.
    /// </summary>
    public class PermissionsController : MonoBehaviour {
        public bool onPermissionsPage;
        public Animator notificationsCircle;
    }
}
