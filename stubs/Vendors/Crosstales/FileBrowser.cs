// Stand-in for Crosstales File Browser (Crosstales.FB): the system's file dialog; it answers with the path the
// user gives through the start's `answer` command, "" (cancelled) when none was given.
using UnityEngine;

namespace Crosstales.FB
{
    public class FileBrowser
    {
        static FileBrowser instance;

        public static FileBrowser Instance => instance ?? (instance = new FileBrowser());

        public string OpenSingleFile(params string[] extensions) => StandInDialog.Next();
    }
}
