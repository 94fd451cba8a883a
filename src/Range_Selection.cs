/*
 * Turns the spectrum data of a MicControlC on the same object into one loudness value per
 * configured bin range. Each frame, the results are written back into the serialized range
 * entries.
 */
using UnityEngine;
using AS.MicControl;

public class Range_Selection : MonoBehaviour {
    public bool remapZeroToOne  = false;
    public float amplify        = 1f;
    public MinMaxSpectrumRange[] selectRanges;

    private MicControlC controller;

    void Start() {
        //Init Controller
        controller = GetComponent<MicControlC>();
    }

    void Update() {
        float loudness = 0f;

        foreach (MinMaxSpectrumRange range in selectRanges) {
            loudness = 0f;
            // The loop sums each bin whose index lies within min and max inclusive, then divides
            // by the whole spectrum length. With 512 bins and a range whose bins sum to 2,
            // loudness is 2/512 before amplify is applied.
            for (int i = 0; i < controller.spectrumData.Length; i++) {
                if (i >= range.min && i <= range.max) {
                    loudness += controller.spectrumData[i];
                }
                else 
                    loudness += 0f;
            }
            loudness /= controller.spectrumData.Length;
            loudness *= amplify;
            if (remapZeroToOne) {
                // InverseLerp over 0 to 1 clamps the value into the range 0 to 1.
                loudness = Mathf.InverseLerp(0, 1, loudness);
            }
            range.loudness = loudness;
        }
    }
}

/// <summary>
/// Marked serializable so that each range's bounds and its computed loudness show up inside the
/// Inspector array.
/// </summary>
[System.Serializable]
public class MinMaxSpectrumRange {
    public float min, max, loudness;
}
