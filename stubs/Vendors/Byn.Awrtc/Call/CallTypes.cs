// Stand-in for the video-call package's call types (Byn.Awrtc: ICall, its configuration, connection ids, call events, frames).
using System;

namespace Byn.Awrtc
{
    // Where the call finds its signalling server.
    public class NetworkConfig
    {
        public string SignalingUrl { get; set; } = "";
    }

    // What the call sends: audio (kept, no sound is sent) and the frames of the named video device (VideoInput).
    public class MediaConfig
    {
        public bool Audio { get; set; } = true;
        public bool Video { get; set; } = true;
        public string VideoDeviceName { get; set; } = "";
        public bool EchoCancellation { get; set; }
    }

    // One client of the room, as the signalling server numbers it; -1 until the call has joined.
    public struct ConnectionId
    {
        public readonly int id;

        public ConnectionId(int id)
        {
            this.id = id;
        }

        public override string ToString() => id.ToString();
    }

    public enum CallEventType
    {
        WaitForIncomingCall,
        ListeningFailed,
        CallAccepted,
        CallEnded,
        FrameUpdate
    }

    public delegate void CallEventHandler(object sender, CallEventArgs args);

    public class CallEventArgs : EventArgs
    {
        public CallEventArgs(CallEventType type)
        {
            Type = type;
        }

        public CallEventType Type { get; }
    }

    public class CallAcceptedEventArgs : CallEventArgs
    {
        public CallAcceptedEventArgs(ConnectionId connectionId) : base(CallEventType.CallAccepted)
        {
            ConnectionId = connectionId;
        }

        public ConnectionId ConnectionId { get; }
    }

    public class CallEndedEventArgs : CallEventArgs
    {
        public CallEndedEventArgs(ConnectionId connectionId) : base(CallEventType.CallEnded)
        {
            ConnectionId = connectionId;
        }

        public ConnectionId ConnectionId { get; }
    }

    public class CallErrorEventArgs : CallEventArgs
    {
        public CallErrorEventArgs(CallEventType type, string errorMessage) : base(type)
        {
            ErrorMessage = errorMessage ?? "";
        }

        public string ErrorMessage { get; }
    }

    public class FrameUpdateEventArgs : CallEventArgs
    {
        public FrameUpdateEventArgs(ConnectionId connectionId, bool isRemote, IFrame frame) : base(CallEventType.FrameUpdate)
        {
            ConnectionId = connectionId;
            IsRemote = isRemote;
            Frame = frame;
        }

        public ConnectionId ConnectionId { get; }
        public bool IsRemote { get; }
        public IFrame Frame { get; }
    }

    // A video frame; the stand-in's frames are blank and carry only their size.
    public interface IFrame
    {
        int Width { get; }
        int Height { get; }
    }

    // A conference call. Its events are raised from Update, which the game calls once a frame.
    public interface ICall : IDisposable
    {
        event CallEventHandler CallEvent;
        ConnectionId LocalConnectionId { get; }
        void Configure(MediaConfig config);
        void Listen(string address);
        void Update();
    }
}
