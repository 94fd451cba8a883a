/*
 * Builds and empties a scrolling list of suggested-friend cells under one content transform.
 * initSuggestedFriends makes one prefab copy per user, initialises it and parents it to the
 * content; clear destroys the cells and resets the scroll position, so to replace the list, call
 * clear first.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DorreRel
{
    public class SuggestedFriendsScrollView : MonoBehaviour
    {
        public Transform suggestedFriendsListContent;
        public GameObject suggestedFriendCellPrefab;

        private List<User> _users = new List<User>();

        /// <summary>
        /// Appends without clearing, so calling it twice shows the users twice.
        /// </summary>
        public void initSuggestedFriends(List<User> users) {
            // Keeps a reference to the caller's list itself, replacing any earlier list even
            // though the earlier cells stay.
            _users = users;
            for (int i = 0; i < users.Count; i++)
            {
                GameObject suggestedFriendCell = Instantiate(suggestedFriendCellPrefab);
                // The prefab must carry a SuggestedFriendCell, or GetComponent returns null and
                // this line throws.
                suggestedFriendCell.GetComponent<SuggestedFriendCell>().init(users[i]);
                suggestedFriendCell.transform.SetParent(suggestedFriendsListContent);
                // SetParent keeps world transform by default, so the scale is reset to 1 after
                // parenting.
                suggestedFriendCell.transform.localScale = new Vector3(1f, 1f, 1f);
            }
        }

        /// <summary>
        /// Children with a UserCell or a SuggestedFriendCell are destroyed.
        /// </summary>
        public void clear() {
            if (suggestedFriendsListContent.transform.childCount > 0)
            {
                for (int i = suggestedFriendsListContent.transform.childCount - 1; i >= 0; i--) {
                    GameObject childGameObject = suggestedFriendsListContent.transform.GetChild(i).gameObject;
                    UserCell userCell = childGameObject.GetComponent<UserCell>();
                    if(userCell != null){
                        // A UserCell runs its own clear before its object is destroyed.
                        userCell.clear();
                        Destroy(childGameObject);
                        childGameObject = null;
                        userCell = null;
                    }
                    else if (childGameObject.GetComponent<SuggestedFriendCell>() != null) {
                        Destroy(childGameObject);
                        childGameObject = null;
                    }
                }
            }

            Resources.UnloadUnusedAssets();
            Canvas.ForceUpdateCanvases();

            // Needs a ScrollRectSpeed on this same object; the canvas updates on both sides let
            // layout settle around the position change.
            GetComponent<ScrollRectSpeed>().verticalNormalizedPosition = 0;
  
            Canvas.ForceUpdateCanvases();
        }
    }
}
