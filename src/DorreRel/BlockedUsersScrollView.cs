/*
 * Clears the blocked-user list, asks NetworkAPIManager for the blocked users, and on success
 * builds one cell per user with its block button shown. A network error is only logged, leaving
 * the list empty. The ContentSizeFitter is turned off while cells are added and turned back on 0.2
 * seconds later in refresh.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DorreRel
{
    public class BlockedUsersScrollView : MonoBehaviour
    {
        public Transform blockedUsersContainer;
        public GameObject usersPrefab;

        public GameObject noBlocksText;

        public void showBlockedUsers()
        {
            foreach (Transform child in blockedUsersContainer)
            {
                // noBlocksText sits inside the container, so it is kept and reused as the
                // empty-state label instead of being destroyed.
                if (child.gameObject != noBlocksText)
                {
                    Destroy(child.gameObject);
                }
            }

            NetworkAPIManager.getBlocks(delegate (List<User> users)
            {
                initBlockedUsers(users);
            },
            delegate (string error)
            {
                Debug.Log("[BlockedUsersScrollView] onError: " + error);
            });

        }

        public void initBlockedUsers(List<User> users)
        {
            // The fitter stays off until refresh runs, so adding cells one by one does not resize
            // the container each time.
            blockedUsersContainer.GetComponent<ContentSizeFitter>().enabled = false;
            for (int i = 0; i < users.Count; i++)
            {
                GameObject userCell = Instantiate(usersPrefab);
                userCell.transform.SetParent(blockedUsersContainer);

                userCell.GetComponent<UserCell>().init(users[i], false);
                userCell.GetComponent<UserCell>().showBlockButton();
                // SetParent keeps world-space scale by default, so the cell's local scale is reset
                // to 1 under the container.
                userCell.transform.localScale = new Vector3(1f, 1f, 1f);

            }

            //Show no blocks text
            if (users.Count == 0)
            {
                noBlocksText.SetActive(true);
            }
            else
            {
                noBlocksText.SetActive(false);
            }

            // Invoke looks up the method by its string name, so renaming refresh breaks this call
            // without a compile error.
            Invoke("refresh", 0.2f);
        }

        void refresh()
        {
            blockedUsersContainer.GetComponent<ContentSizeFitter>().enabled = true;
            blockedUsersContainer.GetComponent<ContentSizeFitter>().SetLayoutVertical();
            // A normalized position of 0 scrolls the view to its bottom end.
            GetComponent<ScrollRect>().verticalNormalizedPosition = 0;
        }
    }

}
