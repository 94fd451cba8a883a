/*
 * Fills one shared results container with user cells and contact cells built from prefabs.
 * initUsers and initContacts only append, so callers run Clear first to replace the results.
 * Calling both shows users and contacts together, in call order.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DorreRel
{
    public class SearchUsersAndContactsScrollView : MonoBehaviour
    {
        public Transform searchResultsContainer;
        public GameObject userCellPrefab;
        public GameObject contactCellPrefab;

        public void Clear()
        {
            foreach (Transform child in searchResultsContainer)
            {
                // Destroy is deferred to the end of the frame, so the old cells are still children
                // until then.
                Destroy(child.gameObject);
            }
        }

        public void initUsers(List<User> users)
        {
            //Instantiate user items
            for (int i = 0; i < users.Count; i++)
            {
                GameObject userCell = Instantiate(userCellPrefab);
                userCell.GetComponent<UserCell>().init(users[i], true);
                // SetParent keeps world scale, so the local scale is reset to 1 afterwards.
                userCell.transform.SetParent(searchResultsContainer);
                userCell.transform.localScale = new Vector3(1f, 1f, 1f);
            }
        }

        public void initContacts(List<Contact> contacts)
        {
            //Instantiate contact items
            for (int i = 0; i < contacts.Count; i++)
            {
                GameObject contactCell = Instantiate(contactCellPrefab);
                contactCell.GetComponent<ContactCell>().init(contacts[i]);
                contactCell.transform.SetParent(searchResultsContainer);
                contactCell.transform.localScale = new Vector3(1f, 1f, 1f);
            }
        }
    }
}
