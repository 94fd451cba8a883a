/*
 * Runs manual checks against NetworkAPIManager, UserContentManager and Parser; Start only sends
 * one event payload, and the other methods run when called. initUser loads the stored session
 * first, then connects as that user or as an anonymous one. Either path connects to channelId and
 * calls updatingChannel two seconds later through Invoke. The upload methods first ask newContent
 * for metadata, then upload the bytes under the file name taken from its "url", and add a Media
 * entry to the "music" user content only when the upload reports success. filename, fileTitle and
 * channelId are public fields, so they can be set from outside.
 */
using TeltaBex;
using Crosstales.FB;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace DorreRel
{
    public class Test : MonoBehaviour {

        /// <summary>
        /// Read from Application.streamingAssetsPath by testUpload and testUploadFile.
        /// </summary>
        public string filename = "fantasy_music.mp3";
        /// <summary>
        /// Used as the title for every Media the upload methods create, including files picked in
        /// onTapUpload.
        /// </summary>
        public string fileTitle = "fantasy music";
        /// <summary>
        /// Used by sendEventClicked, both connect paths and updatingChannel; the local variable in
        /// testURLParameter hides it.
        /// </summary>
        public string channelId = "testChannel";

        void Start () {
            Debug.Log("[Test] test");
            sendAmplitudeEvent();
		}

        void sendAmplitudeEvent()
        {
            // A list with one event, each event a dictionary holding a nested dictionary of
            // properties; it is serialized to JSON only for the log line.
            List<Dictionary<string, object>> events = new List<Dictionary<string, object>>() {
                new Dictionary<string, object>() {
                    {"device_id", "teltabex osx tester"},
                    {"user_id", "test_tester_userId"},
                    {"event_type", "test_logIn"},
                    {"event_properties", new Dictionary<string, object>() {
                        {"character", "testDragonborn"},
                    }}
                }
            };
            Dictionary<string, object> dataIn = new Dictionary<string, object>() {
                {"api_key", Config.AMPLITUDE_ID},
                {"events", events},
            };
            Debug.Log("[Test] dataIn: " + Json.Serialize(dataIn));
            NetworkAPIManager.sendAmplitudeEvent(dataIn, (isSuccess) => {
                Debug.Log("[Test] sendAmplitudeData success");
            }, error => {
                Debug.Log("[Test] sendAmplitudeData error");
            });
        }

        void addListeners()
        {
		}

        public void sendEventClicked()
        {
            // Globals.user must already be set, because if it is null, reading userId throws.
            Dictionary<string, object> objectIn = new Dictionary<string, object>() {
                {"game", "dnd"},
                {"state", "loadedGame"},
                {"userId", Globals.user.userId},
                {"channelId", channelId},
            };
            NetworkAPIManager.sendEvent("game", objectIn);
        }

		public void initUser()
		{
			// The session has to be loaded before Globals.isUserSession checks it.
			AuthenticationManager.loadUserSession ();
			if (Globals.isUserSession ()) {
				connectUser ();
			} else {
				connectAnonymousUser ();
			}
		}

        void connectUser()
		{
			// Reconnects with the stored userId and session rather than creating a new user.
			Dictionary<string, object> objectIn = new Dictionary<string, object>() {
				{"userId", Globals.user.userId},
				{"session", Globals.user.session},
			};
			NetworkAPIManager.connectUser(objectIn, (user) => {
				Debug.Log("[Test] connectUser user: " + user.stringify());

				NetworkAPIManager.connect(channelId, false);
				// Invoke finds the method by its name string, so renaming updatingChannel leaves
				// nothing for this call to run. The 2 is a delay in seconds.
				this.Invoke("updatingChannel", 2);
			}, error => {
				
			});
		}

        public void onEventGame(EventData eventData)
        {
            Debug.Log("[Test] onEventGame: " + eventData.stringify());
        }

        void test()
        {
            initUser();
        }

        void connectAnonymousUser()
        {
            NetworkAPIManager.connectAnonymousUser(
                (user) => {
                    // Assigned before saveUserSession is called, and that call takes no argument.
                    Globals.user = user;
                    AuthenticationManager.saveUserSession();

                    Debug.Log("[Test] connectAnonymousUser user: " + user.stringify());

                    NetworkAPIManager.connect(channelId, false);
					this.Invoke("updatingChannel", 2);
                },
                error => {
                    Debug.Log("[Test] connectAnonymousUser error: " + error);
                });
        }

        void updatingChannel()
        {
            Debug.Log("[Test] updatingChannel");
            // Passes channelId with an empty second argument.
            NetworkAPIManager.updateChannel(channelId, "");
        }

        void testURLParameter()
        {
            string url = "yas://?c=VNL3-v2Pws4";
            // Reads the "c" parameter twice, once as the whole parameter map and once on its own;
            // the local channelId hides the field.
            Dictionary<string, string> urlParameters = Parser.getUrlParameters(url);
            string channelId = Parser.getStringFromUrlParametersString(url, "c");
            Debug.Log("Test testURLParameter obj: " + Json.Serialize(urlParameters) + " channelId: " + channelId);
        }

        void testGetChannels()
        {
        }

        void testGetRooms()
        {
            NetworkAPIManager.getRooms(new Dictionary<string, object>(), (rooms) => {
                Debug.Log("[Test] testGetRooms");
                for (int i = 0; i < rooms.Count; i++) {
                    Debug.Log("[Test] testGetRooms channel: " + rooms[i].stringify());
                }
            }, error => {
                Debug.Log("[Test] testGetRooms Error: " + error);
            });
        }

        void testGetRoom()
        {
            Dictionary<string, object> objectIn = new Dictionary<string, object>() {
                {"roomId", "testRoomId1"},
            };
            NetworkAPIManager.getRoom(objectIn, (room) => {
                Debug.Log("[Test] testGetRoom: " + room.stringify());
            }, error => {
                Debug.Log("[Test] testGetRoom Error: " + error);
            });
        }

        void loadContent()
        {
            Dictionary<string, object> objectIn = new Dictionary<string, object>() {
                {"contentId", Config.BAD_JOKES_DEFAULT}
            };
            NetworkAPIManager.getContent(objectIn, (obj) => {
                string[] items = Parser.getStringArray(obj, "items");
                Debug.Log("[Test] loadContent items: " + Json.Serialize(items));
            }, error => {
                Debug.Log("[Test] loadContent error");
            });
        }

        void testUpload()
        {
            // Joins the path with "/"; File.ReadAllBytes then loads the whole file into memory and
            // throws if it is missing.
            string url = Application.streamingAssetsPath + "/" + filename;
            Debug.Log("[Test] url: " + url);

            byte[] bytes = File.ReadAllBytes(url);
            // Uploads under the local file name, unlike testUploadFile, which uses the name
            // derived from the server's url.
            NetworkAPIManager.uploadBytes("arealmugc", "", filename, bytes, "audio/mp3", (isSuccess) => {
                Debug.Log("[Test] uploadBytes: " + isSuccess);
            });
        }

        void testUploadFile()
        {
            string url = Application.streamingAssetsPath + "/" + filename;
            Debug.Log("[Test] url: " + url);

            byte[] fileBytes = File.ReadAllBytes(url);

            Dictionary<string, object> dataIn = new Dictionary<string, object>() {
                {"bucket", "arealmugc"},
                {"extension", "mp3"}
            };
            NetworkAPIManager.newContent(dataIn, (contentMetaData) => {
                string urlIn = Parser.getString(contentMetaData, "url", "");
                // Keeps only the last path segment, for example "a/b/x.mp3" gives "x.mp3"; a
                // missing "url" gives "".
                string name = Path.GetFileName(urlIn);
                
                // The track is added to user content only when the upload succeeded.
                NetworkAPIManager.uploadBytes("arealmugc", "", name, fileBytes, "audio/mp3", (isSuccess) => {
                    Debug.Log("[Test] uploadBytes: " + isSuccess);
                    Debug.Log("[Test] uploadBytes urlIn: " + urlIn);
                    if (!isSuccess) {
                        return;
                    }

                    Media track = new Media();
                    // A fresh id is set before adding, so each upload becomes a separate entry.
                    track.setNewMediaId();
                    track.url = urlIn;
                    track.title = fileTitle;

                    UserContentManager.addUserContent(track, "music");
                });
            });
        }

        public void onTapUpload()
        {
            // The "*" filter allows any file; the method returns early when no path comes back.
            var url = FileBrowser.Instance.OpenSingleFile("*");
            if (string.IsNullOrEmpty(url)) {
                return;
            }
            byte[] fileBytes = File.ReadAllBytes(url);
            // Bucket, extension and content type stay fixed to mp3 whatever file was picked.
            Dictionary<string, object> dataIn = new Dictionary<string, object>() {
                {"bucket", "arealmugc"},
                {"extension", "mp3"}
            };
            NetworkAPIManager.newContent(dataIn, (contentMetaData) => {
                string urlIn = Parser.getString(contentMetaData, "url", "");
                string name = Path.GetFileName(urlIn);

                NetworkAPIManager.uploadBytes("arealmugc", "", name, fileBytes, "audio/mp3", (isSuccess) => {
                    Debug.Log("[Test] uploadBytes: " + isSuccess);
                    Debug.Log("[Test] uploadBytes urlIn: " + urlIn);
                    if (!isSuccess) {
                        return;
                    }

                    Media track = new Media();
                    track.setNewMediaId();
                    track.url = urlIn;
                    track.title = fileTitle;

                    UserContentManager.addUserContent(track, "music");
                });
            });
        }

        void testAddUserContent()
        {
            Media track = new Media();
            track.setNewMediaId();
            track.url = "https://media.example/bensound-dreams.mp3";
            track.title = "dreams";
            UserContentManager.addUserContent(track, "music");
        }

        void testGetUserContent()
        {
            UserContentManager.getUserContent("music", (medias) => {
                foreach (Media content in medias)
                {
                    Debug.Log("testGetUserContent: " + content.stringify());
                }
            });
        }

        void testRemoveUserContent()
        {
            Media track = new Media();
            // Removal sends only the mediaId; no other Media field is filled.
            track.mediaId = "mxofdw";
            UserContentManager.removeUserContent(track, "music");
        }

        void processVideos(List<Video> videos)
        {
            Debug.Log("[Test] processVideos " + videos.Count);
            // The count is read once before the loop starts.
            for (int i = 0, length = videos.Count; i < length; i++)
            {
                Video video = videos[i];
                Debug.Log("[Test] processVideos url: " + video.url);
            }
        }
    }
}
