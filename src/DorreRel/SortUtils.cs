using System.Collections.Generic;
using System.Linq;
using DorreRel.Social;

namespace DorreRel {
    /// <summary>
    /// Orders the lists the screens show. Each sort is stable and returns a new list.
    /// </summary>
    public static class SortUtils {
        /// <summary>Online users first, each group in its original order.</summary>
        public static List<User> GetUsersByIsOnline(List<User> users) {
            return users.OrderBy(user => user.isOnline ? 0 : 1).ToList();
        }

        /// <summary>Same length and each pair equal as User.isEqual sees it.</summary>
        public static bool isSameUsersLists(List<User> users1, List<User> users2) {
            if (users1 == null || users2 == null) {
                return users1 == users2;
            }
            if (users1.Count != users2.Count) {
                return false;
            }
            for (int i = 0; i < users1.Count; i++) {
                if (!users1[i].isEqual(users2[i])) {
                    return false;
                }
            }
            return true;
        }

        /// <summary>The heaviest channels first.</summary>
        public static List<Channel> GetChannelsByWeight(List<Channel> channels) {
            return channels.OrderByDescending(channel => channel.weight).ToList();
        }

        /// <summary>The oldest messages first.</summary>
        public static List<Message> GetMessagesByTimestamp(List<Message> messages) {
            return messages.OrderBy(message => message.timestamp).ToList();
        }
    }
}
