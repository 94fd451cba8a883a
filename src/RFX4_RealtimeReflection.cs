/*
 * Every frame, moves this reflection probe to the main camera's position mirrored through height
 * zero, then re-renders the probe.
 */
using UnityEngine;

public class RFX4_RealtimeReflection : MonoBehaviour
{
    private ReflectionProbe probe;
    private Transform camT;

    private void Awake()
    {
        probe = GetComponent<ReflectionProbe>();
        camT = Camera.main.transform;
    }

    private void Update()
    {
        var v = camT.position;
        // For example, a camera at y 3 puts the probe at y -3.
        probe.transform.position = new Vector3(v.x, v.y * -1, v.z);
        probe.RenderProbe();
    }
}
