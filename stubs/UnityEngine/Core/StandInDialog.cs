// Stand-in for the system dialogs a plugin opens (file pickers and the like): the start's `answer` command
// queues the user's answers here and the next dialog takes the first one; none queued means "cancelled" ("").
using System.Collections.Concurrent;

namespace UnityEngine
{
    public static class StandInDialog
    {
        public static readonly ConcurrentQueue<string> Answers = new ConcurrentQueue<string>();

        public static string Next() => Answers.TryDequeue(out string answer) ? answer : "";
    }
}
