/*
 * Declares the callback types that asynchronous calls report through, each nested in Delegate and
 * named for what it passes: a success flag, a single record or a list, an error text, raw values
 * or a texture.
 */
using DorreRel.Social;
using TeltaBex;
using System.Collections.Generic;
using UnityEngine;

namespace DorreRel {
    public class Delegate {
        #region Callbacks
        public delegate void BooleanDelegate(bool isSuccess);
        public delegate void ChannelDelegate(Channel channel);
        public delegate void ChannelFiltersDelegate(List<ChannelFilter> channelFilters);
        public delegate void ChannelsDelegate(List<Channel> channels);
        public delegate void ChatEventsDelegate(List<ChatEvent> chatEvents);
        /// <summary>
        /// Takes nothing: it only signals that work has ended.
        /// </summary>
        public delegate void CompleteDelegate();
        public delegate void ContactsDelegate(List<Contact> contacts);
        public delegate void ErrorDelegate(string error);
        /// <summary>
        /// Carries a success flag and a url string together.
        /// </summary>
        public delegate void FileDelegate(bool isSuccess, string url);
        public delegate void LongDelegate(long longIn);
        public delegate void MediasDelegate(List<Media> media);
        public delegate void MessagesDelegate(List<Message> messages);
        /// <summary>
        /// Its parameter is an untyped object, so a handler must cast it.
        /// </summary>
        public delegate void NetworkDelegate(object parameters);
        /// <summary>
        /// Takes a dictionary in the shape Json.Deserialize gives for a JSON object.
        /// </summary>
        public delegate void ObjectDelegate(Dictionary<string, object> objectIn);
        public delegate void RoomDelegate(Room room);
        public delegate void RoomsDelegate(List<Room> rooms);
        public delegate void StringDelegate(string stringData);
        public delegate void TextureDelegate(Texture2D texture);
        public delegate void UserDelegate(User user);
        public delegate void UsersDelegate(List<User> users);
        public delegate void VideoDelegate(Video video);
        public delegate void VideosDelegate(List<Video> videos);
        #endregion
    }
}
