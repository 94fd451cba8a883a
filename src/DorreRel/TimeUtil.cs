using System;

namespace DorreRel {
    /// <summary>
    /// Wall-clock time in milliseconds since the Unix epoch, and the time elapsed since such a moment.
    /// </summary>
    public static class TimeUtil {
        public static long Current() {
            return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        }

        public static long MilliSecondsElapsed(long since) {
            return Current() - since;
        }

        public static long SecondsElapsed(long since) {
            return MilliSecondsElapsed(since) / 1000;
        }

        public static int SecondsElapsedInInt(long since) {
            return (int)SecondsElapsed(since);
        }
    }
}
