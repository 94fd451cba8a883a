/*
 * Holds one ability string, empty by default, on a scene object.
 */
using TMPro;

using UnityEngine;

namespace TeltaBex
{
    public class AbilityDropdown : MonoBehaviour
    {
        public string ability = "";
    }
}
