/*
 * Scales a row of transforms by raw spectrum bins each frame while the controller is initialized
 * and spectrum data is enabled. Calling sensitivity replaces the amp multiplier.
 */
using UnityEngine;
using AS.MicControl;

public class Scale_SpectrumData : MonoBehaviour {
    public GameObject controller;
    private float[] getSpectrumData;
    public float amp = 1f;
    public float defScale = 1f;
    public Transform[] objectList;

    void Update() {
        if (controller.GetComponent<MicControlC>().enableSpectrumData && controller.GetComponent<MicControlC>().Initialized) {
            getSpectrumData = controller.GetComponent<MicControlC>().spectrumData;

            // Object i uses bin i+1, so bin 0 is skipped. With 8 objects, objects 0 to 6 take bins
            // 1 to 7 and the last object is not scaled. The spectrum array needs at least as many
            // entries as objectList.
            for (int i = 0; i < (objectList.Length - 1); i++) {
                    objectList[i].localScale = new Vector3(defScale, getSpectrumData[i + 1] * amp , defScale);
            }
        }
    }

    public void sensitivity(float sense)
    {
        amp = sense;
    }
}
