using System;
using System.IO;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

namespace Program.Tests
{
    [CollectionDefinition("PlayerLoop", DisableParallelization = true)]
    public class PlayerLoopCollection { }

    // The start as a test runs it: the stand-in server in this process on a free port, a fresh data folder,
    // the scene built by the start's own scene code, and the start's commands.
    public sealed class Start
    {
        static WebApplication server;

        public string Data { get; }

        public Start(string scene, string data = null, string appVersion = "0")
        {
            if (server == null)
            {
                server = global::Server.StubServer.Start("http://127.0.0.1:0");
                StubNetwork.Server = server.Urls.First();
            }
            Environment.SetEnvironmentVariable("STUB_APP_VERSION", appVersion);
            Data = data ?? Directory.CreateTempSubdirectory("start").FullName;
            Environment.SetEnvironmentVariable("STUB_DATA", Data);
            PlayerLoop.Reset();
            Player.Scenes.Register();
            PlayerLoop.LoadScene(scene);
        }

        // Runs one command; a `?` gives its value.
        public string Do(string command) => CommandRunner.Execute(command);

        public void Wait(float seconds) => PlayerLoop.Run(seconds);

        // Runs frames until the shown value is the expected one, for a few seconds at most.
        public string WaitFor(string query, string expected, float seconds = 5)
        {
            string value = null;
            PlayerLoop.RunUntil(() => (value = CommandRunner.Execute(query)) == expected, seconds);
            return value;
        }
    }
}

namespace Program.Tests
{
    // Another user's side: the start as its own process, on the same stand-in server, fed commands.
    public sealed class Peer : System.IDisposable
    {
        readonly System.Diagnostics.Process process;
        readonly System.Collections.Concurrent.ConcurrentQueue<string> output = new System.Collections.Concurrent.ConcurrentQueue<string>();

        public Peer(string scene, string data = null)
        {
            var info = new System.Diagnostics.ProcessStartInfo("dotnet", "\"" + System.IO.Path.Combine(System.AppContext.BaseDirectory, "Player.dll") + "\" " + scene)
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                UseShellExecute = false
            };
            info.Environment["STUB_SERVER"] = UnityEngine.Networking.StubNetwork.Server;
            info.Environment["STUB_DATA"] = data ?? System.IO.Directory.CreateTempSubdirectory("peer").FullName;
            process = System.Diagnostics.Process.Start(info);
            process.OutputDataReceived += (sender, e) => { if (e.Data != null) output.Enqueue(e.Data); };
            process.BeginOutputReadLine();
        }

        public void Do(string command)
        {
            process.StandardInput.WriteLine(command);
            process.StandardInput.Flush();
        }

        // Waits, while the test's own side runs its frames, for a line of the peer's output that contains the text.
        public string WaitForLine(string text, float seconds = 10)
        {
            string found = null;
            UnityEngine.PlayerLoop.RunUntil(() =>
            {
                while (found == null && output.TryDequeue(out string line)) if (line.Contains(text)) found = line;
                return found != null;
            }, seconds);
            return found;
        }

        public void Dispose()
        {
            try
            {
                process.StandardInput.Close();
                if (!process.WaitForExit(5000)) process.Kill();
            }
            catch (System.InvalidOperationException)
            {
            }
        }
    }
}
