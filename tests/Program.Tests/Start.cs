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
