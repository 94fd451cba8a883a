/*
 * Declares a MonoBehaviour holding only a static instance field, never assigned here.
 */
using UnityEngine;

namespace TeltaBex
{
    public class UIDndActionController : MonoBehaviour
    {
        public static UIDndActionController instance;
    }
}
