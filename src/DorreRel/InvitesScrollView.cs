/*
 * Rebuilds the pending invites list: it removes the old rows, adds one invite-mode UserCell per
 * user, and shows the empty-state text only when there are no users.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DorreRel
{
    public class InvitesScrollView : MonoBehaviour
    {
        public Transform inviteUsersContainer;
        public GameObject usersPrefab;
        public GameObject noNotificationsText;

        public void initInviteUsers(List<User> users) {
            foreach (Transform child in inviteUsersContainer) {
                // The placeholder is kept by matching names, so any other child with the same name
                // also survives.
                if(child.name != noNotificationsText.name) {
                    Destroy(child.gameObject);
                }
            }

            for (int i = 0; i < users.Count; i++) {  
                GameObject userCell = Instantiate(usersPrefab);
                userCell.transform.SetParent(inviteUsersContainer);
                userCell.GetComponent<UserCell>().init(users[i], false, false);
                userCell.GetComponent<UserCell>().setInvite(true);
                userCell.transform.localScale = new Vector3(1f, 1f, 1f);
            }

            if(users.Count == 0) {
                noNotificationsText.SetActive(true);
            }else {
                noNotificationsText.SetActive(false);
            }
        }
    }
}
