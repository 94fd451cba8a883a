/*
 * Exposes haptic feedback calls that cast the feedback enums to int and pass them to private
 * methods.
 */
namespace DorreRel
{
    public static class TapticManager
    {
        public static void Notification(NotificationFeedback feedback)
        {
            _unityTapticNotification((int)feedback);
        }

        public static void Impact(ImpactFeedback feedback)
        {
            _unityTapticImpact((int)feedback);
        }

        public static void Selection()
        {
            _unityTapticSelection();
        }

        public static bool IsSupport()
        {
            return _unityTapticIsSupport();
        }

        /// <summary>
        /// These private bodies are empty, so the public feedback calls have no effect, and
        /// IsSupport returns false.
        /// </summary>
        private static void _unityTapticNotification(int type)
        {
        }

        private static void _unityTapticSelection()
        {
        }

        private static void _unityTapticImpact(int style)
        {
        }

        private static bool _unityTapticIsSupport()
        {
            return false;
        }
    }
}
