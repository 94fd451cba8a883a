// Stand-in for the video-call package's video input (Byn.Awrtc virtual video devices): a device keeps the size and count of
// the frames the game hands it; a call whose MediaConfig names the device sends frames of that size.
using System.Collections.Generic;

namespace Byn.Awrtc
{
    public static class VideoInput
    {
        sealed class Device
        {
            public int Width, Height, FrameRate, FrameNumber;
        }

        static readonly Dictionary<string, Device> devices = new Dictionary<string, Device>();

        // Adds the device, or resizes it when it is there.
        public static void AddDevice(string name, int width, int height, int frameRate)
        {
            lock (devices)
            {
                devices[name ?? ""] = new Device { Width = width, Height = height, FrameRate = frameRate };
            }
        }

        // One new frame of the device; a device that was not added ignores it.
        public static void UpdateFrame(string name, byte[] data, int width, int height)
        {
            lock (devices)
            {
                if (!devices.TryGetValue(name ?? "", out Device device)) return;
                device.Width = width;
                device.Height = height;
                device.FrameNumber++;
            }
        }

        public static void RemoveDevice(string name)
        {
            lock (devices)
            {
                devices.Remove(name ?? "");
            }
        }

        // The size and rate of the device's frames and how many it has had; false when there is no such device.
        internal static bool TryGetFrame(string name, out int width, out int height, out int frameRate, out int frameNumber)
        {
            lock (devices)
            {
                width = height = frameRate = frameNumber = 0;
                if (!devices.TryGetValue(name ?? "", out Device device)) return false;
                width = device.Width;
                height = device.Height;
                frameRate = device.FrameRate;
                frameNumber = device.FrameNumber;
                return true;
            }
        }
    }
}
