using UnityEngine;
using UnityEngine.UI;

namespace RightClickMenu
{

    /// <summary>
    /// Both references are assigned in the inspector.
    /// </summary>
    public class ScrollViewCakePiece : MonoBehaviour
    {
        //So we keep a reference of our icon
        public Image Icon;
        //The cake piece. This is what will rotate and which we will use to detect pointer hover
        public Image CakePiece;
    }
}
