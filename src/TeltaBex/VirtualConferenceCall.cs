using System.Collections;
using System.Collections.Generic;
using Byn.Awrtc;
using Byn.Awrtc.Unity;
using DorreRel;
using UnityEngine;
using UnityEngine.UI;

namespace TeltaBex
{
    /// <summary>
    /// The room's video call. Everyone in the game channel joins the call room of the same name;
    /// each peer gets a VideoProperty tile under uVideoLayout (or on the map) and the local player
    /// gets one that GreenScreenPlayerController drives. A tile is tied to its user through the
    /// "videoCreated" message: whenever a peer arrives, each client sends its own connection id
    /// with its user id. What the game says about a user (name, HP, name text, placement) is kept
    /// by user id, so it also reaches a tile that appears later or comes back after a rejoin.
    /// </summary>
    public class VirtualConferenceCall : MonoBehaviour
    {
        public static VirtualConferenceCall instance;

        /// <summary>
        /// The container of the tiles while they are not on the map; UIDndVideoConferenceController
        /// assigns it when the videos come back from the map.
        /// </summary>
        public GameObject uVideoLayout;
        public GameObject videoPropertyPrefab;

        /// <summary>
        /// The fog-of-war circle radius the DM last sent, kept for the players' tiles on the map.
        /// </summary>
        public float fogOfWarRadius;

        /// <summary>
        /// The number of peers in the call, not counting the local player.
        /// </summary>
        public int ConnectionCount
        {
            get { return _remoteVideos.Count; }
        }

        // The signalling server is Config.WEB_RTC_SIGNALING_SERVER; the room is the address.
        private const string SIGNALING_PATH = "/conferenceapp";

        /// <summary>
        /// What is known about one user's tile. Null or has* false means "not told yet", so the
        /// tile keeps what the prefab has.
        /// </summary>
        private class VideoUser
        {
            public string characterName;
            public bool isDM;
            public bool hasHp;
            public int currentHp;
            public int maxHp;
            public bool hasTextActive;
            public bool isTextActive;
            public bool hasTransform;
            public bool isMap;
            public Vector3 position;
            public Vector3 eulerAngles;
            public Vector3 scale;
            public float alpha;
        }

        private ICall _call;
        private MediaConfig _mediaConfig;
        private string _room = "";
        private bool _isMap;
        private bool _hasSpawn;
        private Vector3 _spawnPos;
        private VideoProperty _selfVideo;
        private readonly Dictionary<string, VideoProperty> _remoteVideos = new Dictionary<string, VideoProperty>();
        private readonly Dictionary<string, string> _connectionUserIds = new Dictionary<string, string>();
        private readonly Dictionary<string, VideoUser> _videoUsers = new Dictionary<string, VideoUser>();
        private readonly Dictionary<VideoProperty, Texture2D> _frameTextures = new Dictionary<VideoProperty, Texture2D>();

        void Awake()
        {
            instance = this;
        }

        void Start()
        {
            EventManager.instance.eventGame.AddListener(onEventGame);
        }

        void Update()
        {
            // The call raises its events from here, on this frame's thread.
            if (_call != null)
            {
                _call.Update();
            }
        }

        void OnDestroy()
        {
            EventManager.instance.eventGame.RemoveListener(onEventGame);
            if (_call != null)
            {
                _call.CallEvent -= onCallEvent;
                _call.Dispose();
                _call = null;
            }
        }

        /// <summary>
        /// Joins the call of the room, leaving any call that is up. isFirstJoin is false when the
        /// same room is joined again (rejoin button, device or echo change): the tiles then come
        /// back where they were; a first join starts from the default placement.
        /// </summary>
        public void joinRoom(string room, bool isFirstJoin = true)
        {
            Debug.Log("[VirtualConferenceCall] joinRoom room: " + room + " isFirstJoin: " + isFirstJoin);
            if (string.IsNullOrEmpty(room)) return;

            if (isFirstJoin)
            {
                foreach (VideoUser user in _videoUsers.Values)
                {
                    user.hasTransform = false;
                }
            }
            else
            {
                saveTransforms();
            }
            ResetCall();

            _room = room;
            setCallProperties();
            UIDndVideoConferenceController.instance.conferenceLoadingText.SetActive(true);

            _selfVideo = createVideo("", true);
            setVideoUser(_selfVideo, Globals.user.userId);
            GreenScreenPlayerController.instance.selfVideo = _selfVideo.transform;

            NetworkConfig networkConfig = new NetworkConfig();
            networkConfig.SignalingUrl = "wss://" + Config.WEB_RTC_SIGNALING_SERVER + SIGNALING_PATH;
            _call = UnityCallFactory.Instance.Create(networkConfig);
            _call.CallEvent += onCallEvent;
            _call.Configure(_mediaConfig);
            _call.Listen(room);
        }

        /// <summary>
        /// Leaves the call and removes every tile. What is known about the users stays, so that a
        /// following joinRoom of the same room restores it.
        /// </summary>
        public void ResetCall()
        {
            Debug.Log("[VirtualConferenceCall] ResetCall");
            if (_call != null)
            {
                _call.CallEvent -= onCallEvent;
                _call.Dispose();
                _call = null;
            }

            if (_selfVideo != null)
            {
                removeVideo(_selfVideo);
                _selfVideo = null;
            }

            foreach (VideoProperty video in _remoteVideos.Values)
            {
                removeVideo(video);
            }
            _remoteVideos.Clear();
            _connectionUserIds.Clear();

            UIDndVideoConferenceController.instance.conferenceLoadingText.SetActive(false);
        }

        /// <summary>
        /// Ends the call on leaving the room: the users' details, their placements and the map
        /// state are forgotten as well.
        /// </summary>
        public void ShutdownButtonPressed()
        {
            Debug.Log("[VirtualConferenceCall] ShutdownButtonPressed");
            ResetCall();
            _room = "";
            _videoUsers.Clear();
            _isMap = false;
            _hasSpawn = false;
            fogOfWarRadius = 0;
        }

        /// <summary>
        /// The media settings of the next joinRoom: the virtual camera's video and the echo
        /// cancellation chosen in UIDndAudioController.
        /// </summary>
        public void setCallProperties()
        {
            _mediaConfig = new MediaConfig();
            _mediaConfig.VideoDeviceName = ConferenceVirtualCamera.DEVICE_NAME;
            _mediaConfig.EchoCancellation = UIDndAudioController.instance.isEchoCancellation;
            Debug.Log("[VirtualConferenceCall] setCallProperties echoCancellation: " + _mediaConfig.EchoCancellation);
        }

        /// <summary>
        /// Keeps where every tile is, by user, for the rejoin that follows. From the echo
        /// cancellation toggle it then has UIDndAudioController apply the setting and rejoin.
        /// </summary>
        public void savingPlayerTransforms(bool isEchoCancellationToggle)
        {
            saveTransforms();

            if (isEchoCancellationToggle)
            {
                UIDndAudioController.instance.resetAfterEchoToggle();
            }
        }

        /// <summary>
        /// Moves every tile onto the map, at the players' spawn point, sized for the world canvas.
        /// </summary>
        public void transferVideoLayoutsToMapWorldCanvas()
        {
            _isMap = true;
            foreach (VideoProperty video in allVideos())
            {
                placeVideo(video);
            }
        }

        /// <summary>
        /// Moves every tile back into uVideoLayout, at the layout's centre unless a placement was
        /// kept for its user.
        /// </summary>
        public void transferVideoLayoutsToVideoLayout()
        {
            _isMap = false;
            foreach (VideoProperty video in allVideos())
            {
                video.transform.localPosition = Vector3.zero;
                placeVideo(video);
            }
        }

        /// <summary>
        /// The placement another player sent for their video: an anchored position in the video
        /// layout, or a local position on the map (isMap), then the spin of the image, its pixel
        /// size and its alpha. A position for the other mode is kept for when the tiles switch.
        /// </summary>
        public void adjustGreenScreenPlayer(string userId, Vector3 greenScreenPos, Vector3 greenScreenEulerAngles, Vector3 greenScreenScale, float greenScreenAlpha, bool isMap = false)
        {
            VideoUser user = getVideoUser(userId);
            user.hasTransform = true;
            user.isMap = isMap;
            user.position = greenScreenPos;
            user.eulerAngles = greenScreenEulerAngles;
            user.scale = greenScreenScale;
            user.alpha = greenScreenAlpha;

            VideoProperty video = findVideo(userId);
            if (video != null)
            {
                applyTransform(video, user);
            }
        }

        public void adjustVideoCharacterProperties(string userId, string characterName)
        {
            VideoUser user = getVideoUser(userId);
            user.characterName = characterName;

            VideoProperty video = findVideo(userId);
            if (video != null)
            {
                showCharacterName(video, user);
            }
        }

        public void showPlayerCharacterText(string userId, bool isShow)
        {
            VideoUser user = getVideoUser(userId);
            user.hasTextActive = true;
            user.isTextActive = isShow;

            VideoProperty video = findVideo(userId);
            if (video != null)
            {
                video.characterNameText.gameObject.SetActive(isShow);
            }
        }

        public void adjustVideoCharacterHp(string userId, int currentHp, int maxHp)
        {
            VideoUser user = getVideoUser(userId);
            user.hasHp = true;
            user.currentHp = currentHp;
            user.maxHp = maxHp;

            VideoProperty video = findVideo(userId);
            if (video != null)
            {
                showCharacterHp(video, user);
            }
        }

        /// <summary>
        /// Shows the dice of a roll above the user's video, as the roller's own are shown above
        /// the local one.
        /// </summary>
        public void generateDicesAbovePlayerVideo(string userId, string diceResults)
        {
            VideoProperty video = findVideo(userId);
            if (video == null) return;

            UIDndDiceController.instance.generateDicesAboveVideo(video.playerDiceContainer, diceResults);
        }

        public void adjustFogOfWarRadius(float radiusValue)
        {
            Debug.Log("[VirtualConferenceCall] adjustFogOfWarRadius: " + radiusValue);
            fogOfWarRadius = radiusValue;
        }

        /// <summary>
        /// The DM placed the players' spawn point: tiles on the map go there, and so do tiles
        /// moved onto the map later.
        /// </summary>
        public void setPlayersSpawn(Vector3 spawnPos)
        {
            _hasSpawn = true;
            _spawnPos = spawnPos;

            if (!_isMap) return;
            foreach (VideoProperty video in allVideos())
            {
                video.transform.position = spawnPos;
            }
        }

        void onCallEvent(object sender, CallEventArgs args)
        {
            switch (args.Type)
            {
                case CallEventType.WaitForIncomingCall:
                    Debug.Log("[VirtualConferenceCall] joined room " + _room + " as connection " + _call.LocalConnectionId);
                    _selfVideo.videoConnectionId = _call.LocalConnectionId.ToString();
                    UIDndVideoConferenceController.instance.conferenceLoadingText.SetActive(false);
                    UIDndVideoConferenceController.instance.startMonitorConferenceCall();
                    break;

                case CallEventType.ListeningFailed:
                    // The call is over; the rejoin button starts a new one.
                    Debug.Log("[VirtualConferenceCall] call failed: " + ((CallErrorEventArgs)args).ErrorMessage);
                    _call.CallEvent -= onCallEvent;
                    _call.Dispose();
                    _call = null;
                    UIDndVideoConferenceController.instance.conferenceLoadingText.SetActive(false);
                    UIDndVideoConferenceController.instance.rejoinConferenceCallButton.SetActive(true);
                    break;

                case CallEventType.CallAccepted:
                    onPeerJoined(((CallAcceptedEventArgs)args).ConnectionId.ToString());
                    break;

                case CallEventType.CallEnded:
                    onPeerLeft(((CallEndedEventArgs)args).ConnectionId.ToString());
                    break;

                case CallEventType.FrameUpdate:
                    FrameUpdateEventArgs frameArgs = (FrameUpdateEventArgs)args;
                    VideoProperty video = _selfVideo;
                    if (frameArgs.IsRemote)
                    {
                        _remoteVideos.TryGetValue(frameArgs.ConnectionId.ToString(), out video);
                    }
                    if (video != null)
                    {
                        showFrame(video, frameArgs.Frame);
                    }
                    break;
            }
        }

        void onPeerJoined(string connectionId)
        {
            Debug.Log("[VirtualConferenceCall] peer joined: " + connectionId);
            VideoProperty video = createVideo(connectionId, false);
            _remoteVideos[connectionId] = video;

            string userId;
            if (_connectionUserIds.TryGetValue(connectionId, out userId))
            {
                setVideoUser(video, userId);
            }

            // Tells the room, the new peer included, which user this client's video belongs to.
            DndNetworkController.instance.sendVideoUserId(_call.LocalConnectionId.ToString());
            DndNetworkController.instance.sendNumberOfVideoPlayers();
        }

        void onPeerLeft(string connectionId)
        {
            Debug.Log("[VirtualConferenceCall] peer left: " + connectionId);
            VideoProperty video;
            if (_remoteVideos.TryGetValue(connectionId, out video))
            {
                _remoteVideos.Remove(connectionId);
                removeVideo(video);
            }
            _connectionUserIds.Remove(connectionId);

            DndNetworkController.instance.sendNumberOfVideoPlayers();
        }

        /// <summary>
        /// "videoCreated" ties a peer's connection id to its user. "join" and "ping" carry the
        /// names of users who never changed theirs during the call.
        /// </summary>
        void onEventGame(EventData eventData)
        {
            var data = eventData.data;
            string state = Parser.getString(data, "state");
            string userId = Parser.getString(data, "userId");
            if (userId == "" || userId == Globals.user.userId) return;

            switch (state)
            {
                case "videoCreated":
                    string connectionId = Parser.getString(data, "callAcceptedConnectionId");
                    _connectionUserIds[connectionId] = userId;

                    VideoProperty video;
                    if (_remoteVideos.TryGetValue(connectionId, out video))
                    {
                        setVideoUser(video, userId);
                    }
                    break;

                case "join":
                case "ping":
                    getVideoUser(userId).isDM = Parser.getBoolean(data, "isDM");
                    string characterName = Parser.getString(data, "characterName");
                    if (characterName != "")
                    {
                        adjustVideoCharacterProperties(userId, characterName);
                    }
                    break;
            }
        }

        VideoProperty createVideo(string connectionId, bool isSelf)
        {
            GameObject videoObject = Instantiate(videoPropertyPrefab);
            videoObject.name = isSelf ? "selfVideo" : "video " + connectionId;

            // isLocalVideo marks the preview before the game; the tiles of the call are not.
            VideoProperty video = videoObject.GetComponent<VideoProperty>();
            video.isSelf = isSelf;
            video.isLocalVideo = false;
            video.videoConnectionId = connectionId;
            placeVideo(video);
            return video;
        }

        void removeVideo(VideoProperty video)
        {
            Texture2D texture;
            if (_frameTextures.TryGetValue(video, out texture))
            {
                _frameTextures.Remove(video);
                Destroy(texture);
            }
            Destroy(video.gameObject);
        }

        /// <summary>
        /// Puts the tile in the current container (on the map at the spawn point, or in the video
        /// layout), then restores the placement kept for its user.
        /// </summary>
        void placeVideo(VideoProperty video)
        {
            if (_isMap)
            {
                video.transform.SetParent(UIDndVideoConferenceController.instance.mapVideoPlayersContainer, false);
                video.setMapProperties();
                video.transform.position = _hasSpawn ? _spawnPos : MapController.instance.playersSpawnPoint.position;
            }
            else
            {
                video.transform.SetParent(uVideoLayout.transform, false);
                video.setVideoLayoutProperties();
            }

            VideoUser user;
            if (!string.IsNullOrEmpty(video.videoUserId) && _videoUsers.TryGetValue(video.videoUserId, out user) && user.hasTransform)
            {
                applyTransform(video, user);
            }
        }

        void setVideoUser(VideoProperty video, string userId)
        {
            video.videoUserId = userId;
            VideoUser user = getVideoUser(userId);
            if (video.isSelf)
            {
                user.characterName = UIDndCharacterController.instance.characterName;
                user.isDM = UIDndGameController.instance.isDungeonMaster;
            }

            showCharacterName(video, user);
            showCharacterHp(video, user);
            if (user.hasTextActive)
            {
                video.characterNameText.gameObject.SetActive(user.isTextActive);
            }
            if (user.hasTransform)
            {
                applyTransform(video, user);
            }
        }

        void showCharacterName(VideoProperty video, VideoUser user)
        {
            video.isDM = user.isDM;
            if (user.characterName == null) return;

            video.characterName = user.characterName;
            video.setVideoCharacterProperties();
        }

        void showCharacterHp(VideoProperty video, VideoUser user)
        {
            if (!user.hasHp) return;

            video.currentHp = user.currentHp;
            video.maxHp = user.maxHp;
            video.updateCharacterHP(user.currentHp, user.maxHp);
        }

        /// <summary>
        /// Mirrors GreenScreenPlayerController: the size is the image's pixel size, the selfie
        /// handles are 1.75 times narrower, and the alpha is the image's.
        /// </summary>
        void applyTransform(VideoProperty video, VideoUser user)
        {
            if (user.isMap == _isMap)
            {
                if (_isMap)
                {
                    video.transform.localPosition = user.position;
                }
                else
                {
                    video.GetComponent<RectTransform>().anchoredPosition = user.position;
                }
            }

            video.personRawImage.localEulerAngles = user.eulerAngles;
            video.personRawImage.GetComponent<RectTransform>().sizeDelta = user.scale;
            video.moveVideoLayoutSelfie.GetComponent<RectTransform>().sizeDelta = new Vector2(user.scale.x / 1.75f, user.scale.y);
            video.moveMapSelfie.GetComponent<RectTransform>().sizeDelta = new Vector2(user.scale.x / 1.75f, user.scale.y);
            video.characterNameText.GetComponent<RectTransform>().sizeDelta = user.scale;

            RawImage personImage = video.personRawImage.GetComponent<RawImage>();
            Color personImageColor = personImage.color;
            personImageColor.a = user.alpha;
            personImage.color = personImageColor;
        }

        void saveTransforms()
        {
            foreach (VideoProperty video in allVideos())
            {
                if (string.IsNullOrEmpty(video.videoUserId)) continue;

                VideoUser user = getVideoUser(video.videoUserId);
                user.hasTransform = true;
                user.isMap = _isMap;
                user.position = _isMap ? video.transform.localPosition : (Vector3)video.GetComponent<RectTransform>().anchoredPosition;
                user.eulerAngles = video.personRawImage.localEulerAngles;
                user.scale = video.personRawImage.GetComponent<RectTransform>().sizeDelta;
                user.alpha = video.personRawImage.GetComponent<RawImage>().color.a;
            }
        }

        /// <summary>
        /// The frame goes to the tile's person image; a texture is made only when the frame's size
        /// changes.
        /// </summary>
        void showFrame(VideoProperty video, IFrame frame)
        {
            Texture2D texture;
            if (_frameTextures.TryGetValue(video, out texture) && texture.width == frame.Width && texture.height == frame.Height) return;

            if (texture != null)
            {
                Destroy(texture);
            }
            texture = new Texture2D(frame.Width, frame.Height, TextureFormat.RGBA32, false);
            _frameTextures[video] = texture;
            video.personRawImage.GetComponent<RawImage>().texture = texture;
        }

        VideoUser getVideoUser(string userId)
        {
            VideoUser user;
            if (!_videoUsers.TryGetValue(userId, out user))
            {
                user = new VideoUser();
                _videoUsers[userId] = user;
            }
            return user;
        }

        VideoProperty findVideo(string userId)
        {
            if (string.IsNullOrEmpty(userId)) return null;

            foreach (VideoProperty video in allVideos())
            {
                if (video.videoUserId == userId) return video;
            }
            return null;
        }

        List<VideoProperty> allVideos()
        {
            List<VideoProperty> videos = new List<VideoProperty>();
            if (_selfVideo != null)
            {
                videos.Add(_selfVideo);
            }
            videos.AddRange(_remoteVideos.Values);
            return videos;
        }
    }
}
