/*
 * Shapes a row of transforms into a bar graph of the controller's spectrum curve. Each frame, once
 * the controller is initialized and spectrum data is enabled, object i takes its height from the
 * curve at i.
 */
using UnityEngine;
using AS.MicControl;

public class Sample_spectrumCurve : MonoBehaviour {
    public GameObject controller;
    private AnimationCurve getSpectrumCurve;
    public float defScale = 1f;
    public float amp = 1f;
    public Transform[] objectList;

    void Update() {
        if (controller.GetComponent<MicControlC>().enableSpectrumData && controller.GetComponent<MicControlC>().Initialized) {
            getSpectrumCurve = controller.GetComponent<MicControlC>().spectrumCurve;

            for (int i = 0; i < objectList.Length; i++) {
                // Only Y follows the curve value times amp. X and Z stay at defScale.
                objectList[i].localScale = new Vector3(defScale, getSpectrumCurve.Evaluate(i) * amp, defScale);
            }
        }
    }
}
