// Stand-in for WebRTC Video Chat (awrtc: Byn.Awrtc, Byn.Awrtc.Unity, Byn.Awrtc.Native): the call factory and its
// audio device lists; the machine has no audio devices, so the lists are empty and a selection keeps the id given.
using System.Linq;

namespace Byn.Awrtc
{
    public class MediaDevice
    {
        public MediaDevice(string id, string name)
        {
            Id = id;
            Name = name;
        }

        public string Id { get; }
        public string Name { get; }

        public override string ToString() => Name + " (" + Id + ")";
    }

    public interface IAwrtcFactory
    {
    }
}

namespace Byn.Awrtc.Native
{
    public class NativeAwrtcFactory : IAwrtcFactory
    {
        string selectedInput = "", selectedOutput = "";

        public MediaDevice[] GetAudioInputDevices() => UnityEngine.Microphone.devices.Select(d => new MediaDevice(d, d)).ToArray();

        public MediaDevice[] GetAudioOutputDevices() => new MediaDevice[0];

        public bool SelectAudioInputDevice(string id)
        {
            selectedInput = id ?? "";
            return true;
        }

        public bool SelectAudioOutputDevice(string id)
        {
            selectedOutput = id ?? "";
            return true;
        }
    }
}

namespace Byn.Awrtc.Unity
{
    public class UnityCallFactory
    {
        static UnityCallFactory instance;

        public static UnityCallFactory Instance => instance ?? (instance = new UnityCallFactory());

        public IAwrtcFactory InternalFactory { get; } = new Native.NativeAwrtcFactory();
    }
}
