/*
 * Declares a MonoBehaviour holding only a static instance field, never assigned here.
 */
using UnityEngine;

namespace TeltaBex
{
    public class UIDndAbilitiesController : MonoBehaviour
    {
        public static UIDndAbilitiesController instance;
    }
}
