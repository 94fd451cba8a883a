/*
 * Declares only a static instance field, which this class never assigns.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

namespace TeltaBex
{
    public class UIDndCharacterLevelController : MonoBehaviour
    {
        public static UIDndCharacterLevelController instance;
    }
}
