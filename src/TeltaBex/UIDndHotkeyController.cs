/*
 * Holds the canHotkey flag that UIDndGameController sets true when entering either game state.
 */
using UnityEngine;

namespace TeltaBex {
public class UIDndHotkeyController : MonoBehaviour
{
    public static UIDndHotkeyController instance;
    public bool canHotkey = false;
    
    void Start()
    {
        instance = this;
    }

    void Update()
    {
        
    }
}
}
