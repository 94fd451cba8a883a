/*
 * A MonoBehaviour with no members, so attaching it changes nothing at runtime.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TeltaBex
{
    public class SpellSlotContainer : MonoBehaviour
    {

    }
}
