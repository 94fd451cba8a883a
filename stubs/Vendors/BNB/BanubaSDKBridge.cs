// Stand-in for the Banuba face-tracking SDK's native bridge (BNB.BanubaSDKBridge, BNB.Utils): the recognizer
// takes feature changes and every frame reports no face and no action units; no call reports an error.
using System;
using System.Runtime.InteropServices;

namespace BNB
{
    public static class BanubaSDKBridge
    {
        public struct bnb_recognizer_features_id_t
        {
            public ulong action_units;
            public ulong frx;
        }

        public struct bnb_face_rectangle_t
        {
            public int hasFaceRectangle;
        }

        public struct bnb_face_data_t
        {
            public bnb_face_rectangle_t rectangle;
        }

        public struct bnb_action_units_t
        {
            public IntPtr units;
        }

        const int ActionUnitCount = 64;
        static IntPtr zeroUnits;

        public static bnb_recognizer_features_id_t bnb_recognizer_get_features_id() => new bnb_recognizer_features_id_t { action_units = 1, frx = 2 };

        public static void bnb_recognizer_insert_feature(IntPtr recognizer, ulong feature, out IntPtr error) => error = IntPtr.Zero;

        public static void bnb_recognizer_set_features(IntPtr recognizer, ulong[] features, uint featuresCount, out IntPtr error) => error = IntPtr.Zero;

        public static bool bnb_frame_data_has_action_units(FrameData frameData, out IntPtr error)
        {
            error = IntPtr.Zero;
            return false;
        }

        public static bnb_face_data_t bnb_frame_data_get_face(FrameData frameData, int index, out IntPtr error)
        {
            error = IntPtr.Zero;
            return new bnb_face_data_t();
        }

        // The units point at zeros, enough for every unit the SDK defines.
        public static bnb_action_units_t bnb_frame_data_get_action_units(FrameData frameData, int faceIndex, out IntPtr error)
        {
            error = IntPtr.Zero;
            if (zeroUnits == IntPtr.Zero)
            {
                zeroUnits = Marshal.AllocHGlobal(ActionUnitCount * sizeof(float));
                Marshal.Copy(new float[ActionUnitCount], 0, zeroUnits, ActionUnitCount);
            }
            return new bnb_action_units_t { units = zeroUnits };
        }
    }

    public static class Utils
    {
        public static void CheckError(IntPtr error)
        {
            if (error != IntPtr.Zero) throw new Exception("Banuba SDK error");
        }
    }

    // One camera frame's recognition result.
    public class FrameData
    {
    }
}
