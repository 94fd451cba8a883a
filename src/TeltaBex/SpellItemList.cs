/*
 * An empty MonoBehaviour with no fields or methods, usable only as a component marker.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace TeltaBex
{
    public class SpellItemList : MonoBehaviour
    {

    }
}

#pragma warning restore CS0219
