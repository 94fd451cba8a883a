using UnityEngine;
using AS.MicControl;

public class timeScale_Loudness : MonoBehaviour {
    public GameObject controller;
    private float getLoudness;
    public float amp = 1f;
    public float minTimeScale = 0.25f;

    void Update() {
        getLoudness = controller.GetComponent<MicControlC>().loudness;
        // The floor test uses loudness after amp. Loudness 0.1 gives 0.25, while loudness 0.5
        // with amp 2 gives 1.
        if (getLoudness*amp >= minTimeScale)
            Time.timeScale = getLoudness*amp;
        else
            Time.timeScale = minTimeScale;
    }

    public void sensitivity(float sense)
    {
        amp = sense;
    }
}
