/*
 * Empty Unity component with no fields, methods or behaviour of its own.
 */
using UnityEngine;

namespace TeltaBex
{
    public class AddItemToInventory : MonoBehaviour
    {

    }
}
