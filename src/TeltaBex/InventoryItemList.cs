/*
 * An empty MonoBehaviour: it can be attached to objects but defines no fields or behaviour.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace TeltaBex
{
    public class InventoryItemList : MonoBehaviour
    {

    }
}

#pragma warning restore CS0219
