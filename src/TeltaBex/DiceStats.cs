using UnityEngine;

namespace TeltaBex
{
    /// <summary>
    /// Marks a die whose face numbers are drawn as its children. Dice turns it off when the fade
    /// removes those numbers, and nothing else reads it.
    /// </summary>
    public class DiceStats : MonoBehaviour
    {
    }
}
