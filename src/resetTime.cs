/*
 * Sets the global time scale back to normal speed when this object starts.
 */
using UnityEngine;

public class resetTime : MonoBehaviour
{
    void Start()
    {
        Time.timeScale = 1;
    }

}
