/*
 * Declares a MonoBehaviour with an empty body; it adds no state or behaviour.
 */
using UnityEngine.UI;
using UnityEngine;

namespace TeltaBex
{
    public class SpellSlot : MonoBehaviour
    {

    }
}
#pragma warning restore CS0414
