/*
 * Drives this object's Light intensity every frame from a microphone controller's loudness times
 * amp. Calling sensitivity replaces amp.
 */
using UnityEngine;
using AS.MicControl;

public class LightIntensity_Loudness : MonoBehaviour {
    public GameObject controller;
    private float getLoudness;
    public float amp = 1f;

    void Update() {
        getLoudness = controller.GetComponent<MicControlC>().loudness;
        gameObject.GetComponent<Light>().intensity = getLoudness*amp;
    }

    public void sensitivity(float sense)
    {
        amp = sense;
    }
}
