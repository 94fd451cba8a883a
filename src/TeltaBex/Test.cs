/*
 * Drives a sequence of network calls and logs their outcomes. Start calls an empty upload method
 * and then asks for a config value by key. initUser loads a stored session and connects that user,
 * or connects anonymously. The anonymous path saves the new user and then chains addChannel and
 * getChannels one second apart through Invoke.
 */
using System.Collections.Generic;
using DorreRel;
using UnityEngine;

namespace TeltaBex
{
    public class Test : MonoBehaviour
    {
        void Start()
        {
            uploadAudioFile();
            getVersion();
        }

        void uploadAudioFile()
        {
        }

        void getVersion()
        {
            NetworkAPIManager.getConfig("banubaClientToken", delegate (string clientToken)
            {
                // Logs only whether a non-empty token arrived, never the token itself.
                Debug.Log("[TEST] clientToken received: " + !string.IsNullOrEmpty(clientToken));
            }, delegate (string onError)
            {
                Debug.Log("[TEST] checkversion onError");
            });
        }

        public void initUser()
        {
            // This must run before the isUserSession check below, which decides the branch.
            AuthenticationManager.loadUserSession();

            // if has user session, connect user
            if (Globals.isUserSession())
            {
                connectUser();
            }
            // if has no user session, connect anonymous user
            else
            {
                connectAnonymousUser();
            }
        }

        void connectUser()
        {
            Dictionary<string, object> param = new Dictionary<string, object>();
            // The id and session come from Globals.user, so this path depends on the session
            // loaded in initUser.
            param.Add("userId", Globals.user.userId);
            param.Add("session", Globals.user.session);

            NetworkAPIManager.connectUser(param, delegate (User user)
            {
                Debug.Log("[Test] connectUser user: " + user.stringify());

                // Once connected, removes the channel with this fixed id. The result is only
                // logged.
                NetworkAPIManager.removeChannel("IJIO", delegate (bool isRemoveChannel)
                {
                    Debug.Log("removed channel");
                }, delegate(string error)
                {
                    Debug.Log("error removing channel");
                });
            }
            // error
            , delegate (string error)
            {
                Debug.Log("[Test] connectUser Error");
            });
        }

        void connectAnonymousUser()
        {
            NetworkAPIManager.connectAnonymousUser(delegate (User user)
            {
                // success
                Globals.user = user;
                // Globals.user is assigned before saveUserSession is called.
                AuthenticationManager.saveUserSession();
                Debug.Log("[Test] connectAnonymousUser user: " + user.stringify());

                // Invoke looks the method up by name string after a delay of 1 second, so renaming
                // addChannel without changing this string stops the chain.
                Invoke("addChannel", 1);
            }
            // error
            , delegate (string error)
            {
                Debug.Log("[Test] connectAnonymousUser error: " + error);
            });
        }

        void addChannel()
        {
            NetworkAPIManager.addChannel(new Channel(), delegate (string channel)
            {
                Debug.Log("addChannel success");
                // Continues the chain: channels are listed one second after a channel is added.
                Invoke("getChannels", 1);
            },
            // error
            delegate (string error)
            {
                Debug.Log("Test Error");
            });
        }

        /// <summary>
        /// Not reached from any call in this class.
        /// </summary>
        void isChannelExist(string channelId)
        {
            NetworkAPIManager.isChannelExist(channelId, delegate (bool isChannelExistBoolean)
            {
                if (isChannelExistBoolean)
                    Debug.Log("channelId exists");
                else
                    Debug.Log("channelId does not exists");
            }, delegate (string error)
            {
                Debug.Log("error isChannelExist");
            });
        }

        void getChannels()
        {
            Dictionary<string, object> param = new Dictionary<string, object>();

            // Sends an empty parameter dictionary, then logs the count and each channel name.
            NetworkAPIManager.getChannels(param, delegate (List<Channel> channels)
            {
                Debug.Log("[Test] getChannels count: " + channels.Count.ToString());

                foreach (Channel channel in channels)
                {
                    Debug.Log(channel.channelName);
                }
            }, delegate (string error)
            {
                Debug.Log("[Test] error: " + error);
            });
        }
    }
}
