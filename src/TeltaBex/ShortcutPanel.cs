using UnityEngine;

namespace TeltaBex {
    /// <summary>
    /// Holds no state or behaviour of its own.
    /// </summary>
    public class ShortcutPanel : MonoBehaviour
    {
        // Start is called before the first frame update
        void Start()
        {
            
        }
    }
}
