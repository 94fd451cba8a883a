/*
 * Builds the friends list UI from a list of users: each friend gets a cell under
 * friendsListContent, online friends who share a channel are also added to an earlier cell, and
 * the fixed sections are moved below the cells. The list passed in is kept so FriendsManager can
 * compare it with fresh data, and clear removes only the cells, leaving the section objects in
 * place.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DorreRel
{
    public class FriendsScrollView : MonoBehaviour
    {
        public Transform friendsListContent;
        public GameObject userCellPrefab;
        public Transform contactsContainer;
        public Transform suggestedFriendsScrollRect;
        public Transform shareLinkButton;
        public Transform showContactsContainer;
        public Transform endListEmptySpace;

        private List<User> _users = new List<User>();

        /// <summary>
        /// Every user still gets its own cell; inCell tells that cell its user was grouped into an
        /// earlier one. For example, with A and B both online in channel x, A's cell is created,
        /// then B is added to A's cell and B's own cell is created with inCell true.
        /// </summary>
        public void initFriends(List<User> users) {
            _users = users;
            FriendsManager.instance.userCells.Clear();

            for (int i = 0; i < users.Count; i++)
            {
                bool inCell = false;

                //create and update
                for(int j = 0; j < FriendsManager.instance.userCells.Count; j++) {
                    if(FriendsManager.instance.userCells[j].getUser().channelId == users[i].channelId && FriendsManager.instance.userCells[j].getUser().isOnline && users[i].isOnline && !FriendsManager.instance.userCells[j].isInCell(users[i].userId)){
                        inCell = true;
                        FriendsManager.instance.userCells[j].add(users[i]);
                        FriendsManager.instance.userCells[j].setInfo();
                        break;
                    }
                }

                GameObject userCellObject = Instantiate(userCellPrefab);
                userCellObject.GetComponent<UserCell>().init(users[i], false, inCell);
                userCellObject.transform.SetParent(friendsListContent);
                userCellObject.transform.localScale = new Vector3(1f, 1f, 1f);

                FriendsManager.instance.userCells.Add(userCellObject.GetComponent<UserCell>());
            }
            // Each call moves its object to the end, so after the friend cells the final order is
            // suggested friends, share link, contacts, show contacts, then the end spacer.
            suggestedFriendsScrollRect.SetAsLastSibling();
            shareLinkButton.SetAsLastSibling();
            contactsContainer.SetAsLastSibling();
            showContactsContainer.SetAsLastSibling();
            endListEmptySpace.SetAsLastSibling();
            refreshToTop();
        }

        private void refreshToTop() {
            friendsListContent.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 0);
        }

        public void clear() {
            Debug.Log("[FriendsScrollView] clear");
            // Walks the children backward and destroys only objects that carry a UserCell, so the
            // section objects placed among them survive.
            if (friendsListContent.transform.childCount > 0)
            {
                for (int i = friendsListContent.transform.childCount - 1; i >= 0; i--) {
                    GameObject childGameObject = friendsListContent.transform.GetChild(i).gameObject;
                    UserCell userCell = childGameObject.GetComponent<UserCell>();
                    if(userCell != null){
                        userCell.clear();
                        Destroy(childGameObject);
                        childGameObject = null;
                        userCell = null;
                    }
                }
            }

            Resources.UnloadUnusedAssets();
            Canvas.ForceUpdateCanvases();

            GetComponent<ScrollRectSpeed>().verticalNormalizedPosition = 0;
  
            Canvas.ForceUpdateCanvases();
        }

        public void setVisibility(bool isVisible) {
            if (friendsListContent.transform.childCount > 0)
            {
                for (int i = friendsListContent.transform.childCount - 1; i >= 0; i--) {
                    GameObject childGameObject = friendsListContent.transform.GetChild(i).gameObject;
                    UserCell friendCell = childGameObject.GetComponent<UserCell>();
                    if(friendCell != null){
                        friendCell.gameObject.SetActive(isVisible);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the same list object that was given to initFriends, not a copy.
        /// </summary>
        public List<User> getUsers() {
            return _users;
        }
    }
}
