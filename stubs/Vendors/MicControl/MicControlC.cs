// Stand-in for Mic Control (AS.MicControl.MicControlC): a silent microphone; loudness and the spectrum stay at zero.
using UnityEngine;

namespace AS.MicControl
{
    public class MicControlC : MonoBehaviour
    {
        public bool enableSpectrumData;

        public bool Initialized { get; private set; }
        public float loudness { get; private set; }
        public float[] spectrumData { get; private set; } = new float[512];
        public AnimationCurve spectrumCurve { get; private set; } = new AnimationCurve(new Keyframe(0, 0), new Keyframe(511, 0));
        public int InputDevice { get; set; }

        void Start() => InitMic();

        public void InitMic() => Initialized = true;

        public void StopMicrophone() => Initialized = false;
    }
}
