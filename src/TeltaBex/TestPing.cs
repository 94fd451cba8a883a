using System.Threading;
using DorreRel;
using UnityEngine.Networking;

namespace TeltaBex
{
    /// <summary>
    /// Checks that the game's server can be reached, off the main thread: DndNetworkController sets
    /// isStarted, runs DoPing on a thread of its own and waits for isDone before reading status.
    /// </summary>
    public static class TestPing
    {
        // The longest wait for the server's answer, and how often the thread looks for it.
        private const int TIMEOUT_MILLISECONDS = 5000;
        private const int POLL_MILLISECONDS = 50;

        private static volatile bool _isStarted;
        private static volatile bool _isDone;
        private static volatile bool _status;

        /// <summary>
        /// Setting it to true starts a new check: isDone goes back to false before the thread
        /// runs, so a wait on isDone never takes the answer of the check before.
        /// </summary>
        public static bool isStarted
        {
            get { return _isStarted; }
            set
            {
                if (value)
                {
                    _isDone = false;
                }
                _isStarted = value;
            }
        }

        public static bool isDone
        {
            get { return _isDone; }
        }

        /// <summary>
        /// True when the last check got an answer from the server, whatever its status code.
        /// </summary>
        public static bool status
        {
            get { return _status; }
        }

        /// <summary>
        /// Blocks its thread until the server answers a request for the API's address, or for
        /// TIMEOUT_MILLISECONDS at most.
        /// </summary>
        public static void DoPing()
        {
            _isDone = false;

            UnityWebRequest request = UnityWebRequest.Get(Config.URL_API_SELFIE_APP);
            UnityWebRequestAsyncOperation operation = request.SendWebRequest();

            int waited = 0;
            while (!operation.isDone && waited < TIMEOUT_MILLISECONDS)
            {
                Thread.Sleep(POLL_MILLISECONDS);
                waited += POLL_MILLISECONDS;
            }

            // Any answer, an error status too, means the server is there; no answer, or none in
            // time, means it cannot be reached.
            bool isReached = operation.isDone && !request.isNetworkError;
            request.Dispose();

            _status = isReached;
            _isDone = true;
        }
    }
}
