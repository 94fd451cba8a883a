/*
 * Declares an empty MonoBehaviour with no fields or behavior.
 */
using UnityEngine;

namespace TeltaBex {
    public class DndSpell : MonoBehaviour {
    }
}
