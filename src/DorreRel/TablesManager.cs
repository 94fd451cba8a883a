/*
 * Fetches the channel list, sorts it by weight and replaces the preview cells with at most
 * Config.NUM_OF_TABLES TableCell instances, one per channel. The steps run in order: loadTables
 * calls getChannels, its success callback clears the old cells, then the loadingTables coroutine
 * builds the new ones and may start _subscribingChannelEvents. Start stores the static instance
 * and registers onEventStatus, and OnDestroy unregisters it. Status events fetch the user first
 * and then update each cell whose channelId matches. tablesScrollViewContainerOpened decides
 * whether the preview container or the full tables container gets those updates.
 */
using MEC;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace DorreRel
{
    public class TablesManager: MonoBehaviour
    {
		/// <summary>
		/// Assigned in Start, so it stays null until this component's Start has run.
		/// </summary>
		public static TablesManager instance;

        public GameObject tableCell;
        public Transform tableScrollViewPreviewsContainer;
        public Transform tablesScrollViewContainer;
        public ScrollRectEx tablesScrollViewPreviews;

        /// <summary>
        /// Chooses the container that onEventStatus searches: false means
        /// tableScrollViewPreviewsContainer, true means tablesScrollViewContainer. Nothing in this
        /// class sets it.
        /// </summary>
        public bool tablesScrollViewContainerOpened = false;
        public GameObject loadingTableAnimation;

        /// <summary>
        /// Holds the latest sorted result from loadTables; it is replaced whenever a load succeeds.
        /// </summary>
        private List<Channel> _channels = new List<Channel>();
        private List<Channel> _subscribeEventChannels = new List<Channel>();

        void Start()
        {
            instance = this;
            addListeners();
        }

        void addListeners()
        {
            EventManager.instance.eventStatus.AddListener(onEventStatus);
        }

        void OnDestroy()
        {
            // Matches the AddListener in Start, so status events do not call into a component that
            // has been destroyed.
            EventManager.instance.eventStatus.RemoveListener(onEventStatus);
        }

        public void loadTable(GameObject table, Channel channel, List<User> users)
        {
            // The instantiated prefab must carry a TableCell; if it does not, GetComponent returns
            // null and init throws a NullReferenceException.
            TableCell tableCell = table.GetComponent<TableCell>();
            tableCell.init(channel, users);
        }

		public void loadTables()
		{
			Debug.Log("[TablesManager] loadTables");
            // Scrolling is turned off and the spinner shown while the request runs; loadingTables
            // turns both back.
            tablesScrollViewPreviews.enabled = false;
            loadingTableAnimation.SetActive(true);
			Dictionary<string, object> objectIn = new Dictionary<string, object> () { };
            // The filter is sent only when it is non-empty; with "" the request dictionary goes
            // out empty.
            if (Globals.clubFilter != "") {
                objectIn.Add("channelFilter", Globals.clubFilter);
            }
			NetworkAPIManager.getChannels (objectIn, (channels) => {
				Debug.Log ("[TablesManager] loadTables count: " + channels.Count.ToString ());
                _channels = SortUtils.GetChannelsByWeight(channels);
                // Clearing happens only in the success callback, so the old cells stay on screen
                // until new data has arrived.
                clearTables();
                Timing.RunCoroutine(loadingTables(_channels));
			}, error => {
				Debug.Log ("[TablesManager] loadTables Error: " + error);
			});
		}
        IEnumerator<float> loadingTables(List<Channel> channels)
        {
            // Under MEC this yield waits one frame before any cells are built.
            yield return float.NegativeInfinity;
            // With no channels the loading animation is hidden and scrolling is enabled again.
            if (channels.Count == 0) {
                tablesScrollViewPreviews.enabled = true;
                loadingTableAnimation.SetActive(false);
                yield break;
            }
            // Takes the smaller of the channel count and the cap; for example, 3 channels under a
            // larger cap give 3 cells.
            var numOfTable = (channels.Count < Config.NUM_OF_TABLES) ? channels.Count : Config.NUM_OF_TABLES;
            for (var i = 0; i < numOfTable; i++) {
                Debug.Log("[TablesManager] loadTables channel: " + channels[i].stringify());
                GameObject table = Instantiate(tableCell) as GameObject;
                table.transform.SetParent(tableScrollViewPreviewsContainer);
                loadTable(table, channels[i], channels[i].users);
            }
            if (Globals.isShowRooms) {
                // The subscription covers the whole channel list, including channels past the cap
                // that got no cell, and it runs one frame later.
                Timing.RunCoroutine(_subscribingChannelEvents(channels));
            }
            tablesScrollViewPreviews.enabled = true;
            loadingTableAnimation.SetActive(false);
        }

        IEnumerator<float> _subscribingChannelEvents(List<Channel> channels)
        {
            yield return float.NegativeInfinity;
            subscribeChannelEvents(channels);
        }

        public void subscribeChannelEvents(List<Channel> channels)
        {
            // Joins the ids with commas and no trailing comma, so ids a, b, c give "a,b,c" and an
            // empty list gives "".
            string channelIds = "";
            for (int i = 0; i < channels.Count; i++) {
                if (i > 0) {
                    channelIds += ",";
                }
                channelIds += channels [i].channelId;
            }
            Debug.Log("[TablesManager] subscribeChannelEvents channelIds: " + channelIds);
            NetworkAPIManager.subscribeChannelEvents(channelIds, (isSuccess) => {
                Debug.Log("[RoomsManager] subscribeChannelEvents success");
            }, error => {
                Debug.Log("[RoomsManager] subscribeChannelEvents error");
            });
        }

		public void clearTables()
		{
            // The child named "space" is kept. Destroy takes effect at the end of the frame, so
            // the old cells still exist during this frame.
            foreach (Transform child in tableScrollViewPreviewsContainer) {
                if (child.name != "space") {
                    Destroy(child.gameObject);
                }
			 }
		}

		public void clearTableScrollView()
		{
			// Unlike clearTables, this removes every child with no exception.
			foreach (Transform child in tablesScrollViewContainer) {
				Destroy(child.gameObject);
			 }
		}

        void onEventStatus(EventData eventData)
        {

            Debug.Log("[TablesManager] onEventStatus: " + eventData.stringify());

            object data = eventData.data;

            // Keys that are missing fall back to "" or false.
            string state = Parser.getString(data, "state", "");
            string userId = Parser.getString(data, "userId", "");
            bool isOnline = Parser.getBoolean(data, "isOnline", false);
            string channelId = Parser.getString(data, "channelId", "");

            // Events without a userId are ignored. An empty channelId still goes ahead, but then
            // it only matches cells whose channelId is "".
            if (userId == "") {
                return;
            }

            Dictionary<string, object> objectIn = new Dictionary<string, object>() {
                {"userId", userId},
            };
            NetworkAPIManager.getUser(objectIn, (user) => {
                Debug.Log("[TablesManager] onEventStatus getUser");
                // The container is chosen when the getUser response arrives, not when the event
                // arrived.
                if (!tablesScrollViewContainerOpened) {
                    foreach (Transform child in tableScrollViewPreviewsContainer) {
                        if (child.name != "space") {
                            TableCell tableCell = child.gameObject.GetComponent<TableCell>();
                            // Every cell with a matching channelId is updated, so duplicate
                            // channels all receive the change.
                            if (tableCell != null && tableCell.channelId == channelId) {
                                tableCell.updateTable(user, isOnline, channelId, state);
                            }
                        }
                    }
                } else {
                    foreach (Transform child in tablesScrollViewContainer) {
                        TableCell tableCell = child.gameObject.GetComponent<TableCell>();
                        if (tableCell != null && tableCell.channelId == channelId) {
                            tableCell.updateTable(user, isOnline, channelId, state);
                        }
                    }
                }
            }, error => {
                Debug.Log("[TablesManager] updateUsers error");
            });
        }
        

    }
}
