using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace DorreRel
{
    // handles the menu for the starting scene. Fairly simple stuff. It will mostly just 
    // redirect to other scenes.
    public class DorreRelLobby : MonoBehaviour
    {
        [SerializeField]
        private string ChatLobbySceneName = "DorreRelLobby";
        [SerializeField]
        private string ChatRoomSceneName = "DorreRelRoom";

        /// <summary>
        /// The static field keeps a single chat engine across scenes and across instances of this
        /// lobby.
        /// </summary>
        private static DorreRelRoom app;
        private string _channelName;


        void Awake()
        {
            // Make sure that this object is not destroyed when a new scene is loaded.
            DontDestroyOnLoad(this.gameObject);
        }

        // Update is called once per frame
        void Update()
        {
            CheckPermissions();
        }

        // If your app is missing permissions to use the audio and video stream, enable them here.
        private void CheckPermissions()
        {
        }

        // When join button is clicked, attempt to join the call whose name (channel) 
        // matches what was entered in the input channel name field.
         public void onJoinButtonClicked()
        {
            // Throws if no object named ChannelName with an InputField exists in the loaded scene.
            InputField inputReference = GameObject.Find("ChannelName").GetComponent<InputField>();
            _channelName = inputReference.text;

            // On other instances, the app object is a singleton so only one instance is created.
            if (app == null)
            {
                app = new DorreRelRoom();
                app.loadEngine();
            }

            // Load the chatroom scene, and then close this one
            SceneManager.sceneLoaded += OnLevelFinishedLoading;
            SceneManager.LoadScene(ChatRoomSceneName);
        }

        public void onLeaveButtonClicked()
        {
            // On other instances, the app object is a singleton so only one instance is created.
            if (app != null)
            {
                // Clean up and leave the channel
                app.leaveChannel(false);
                // Leave the channel before unloading the engine. Clearing the static field lets
                // the next join create a fresh engine.
                app.unloadEngine();
                app = null;

                // Load the lobby scene, and then close this one
                SceneManager.LoadScene(ChatLobbySceneName);
            }

            // Destroy the GameController. 
            Destroy(this.gameObject);
        }

        public void OnLevelFinishedLoading(Scene scene, LoadSceneMode mode)
        {
            // Once the new scene is loaded, atetmpt to join the channel as we are all done. The 
            // channel name is a private member that is set when the Join button is clicked.
            if (scene.name == ChatRoomSceneName)
            {
                if (app != null)
                {
                    // Joining waits for the room scene, using the channel name captured at click
                    // time.
                    app.join(_channelName);
                }

                // Remove the event handler
                SceneManager.sceneLoaded -= OnLevelFinishedLoading;
            }
        }

        // When the app is paused, such as when the app is swiched, or the idle event occurs in Quest.
        private void OnApplicationPause(bool paused)
        {
            if (app != null)
            {
                // Passes the paused flag straight through, as the shown code does.
                app.EnableVideo(paused);
            }
        }

        // If you quit the app, clean up.
        private void OnApplicationQuit()
        {
            if (app != null)
            {
                app.unloadEngine();
            }
        }
    }
}
