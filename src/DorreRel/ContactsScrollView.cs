/*
 * Fills a scroll list with contact cells seven at a time. Each initContacts call instantiates the
 * next batch starting at _index. A short delayed refresh then either shows "LOAD MORE" or hides
 * the button once the end is reached, and after that it re-enables layout fitting and resets the
 * scroll position. Passing isClear removes the earlier cells and starts again from the first
 * contact.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;

namespace DorreRel {
    public class ContactsScrollView : MonoBehaviour
    {
        public Transform contactContainer;
        public GameObject contactCellPrefab;
        public GameObject showContactsButton;
        public GameObject loadingContactsText;

        int _index = 0;
        int _toShowIndex = 0;

        [SerializeField] bool _reachedEndOfContactsList = false;

        public void initContacts(List<Contact> contacts, bool isClear = false) {
            if (isClear) {
                foreach (Transform child in contactContainer) {
                    // The title child is kept; every other child is a contact cell from an earlier
                    // call.
                    if (child.name != "yourContactsTitle") {
                        GameObject.Destroy(child.gameObject);
                    }
                }
                _index = 0;
                _toShowIndex = 0;
                _reachedEndOfContactsList = false;
            }
            showContactsButton.SetActive(false);
            loadingContactsText.SetActive(false);
            // Fitting stays off while cells are added and is turned back on in refresh.
            contactContainer.GetComponent<ContentSizeFitter>().enabled = false;
            // Finds where this batch ends. With 20 contacts, successive calls show 0-6 and then
            // 7-13; on the third call, 14+7=21 is more than 20, so the end is clipped to 20 and
            // the end flag is set. With seven or fewer contacts, all of them appear in one call.
            if (contacts.Count > 7) {
                _toShowIndex = _index + 7;
            } else {
                _toShowIndex = contacts.Count;
                _reachedEndOfContactsList = true;
            }
            if (_index + 7 > contacts.Count) {
                _toShowIndex = contacts.Count;
                _reachedEndOfContactsList = true;
            }
            for (int i = _index; i < _toShowIndex; i++) {
                GameObject contactCell = Instantiate(contactCellPrefab);
                contactCell.transform.SetParent(contactContainer);
                contactCell.GetComponent<DorreRel.ContactCell>().init(contacts[i]);
                contactCell.transform.localScale = new Vector3(1,1,1);
            }
            _index = _toShowIndex;

            // Waits 0.2 seconds before calling refresh by name. Destroy on the cleared cells only
            // takes effect at the end of the frame, so the layout is rebuilt after they are gone.
            Invoke("refresh", 0.2f);
        }

        void refresh() {
            if (!_reachedEndOfContactsList) {
                FriendsManager.instance.enableContactsButton(true);
                showContactsButton.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = "LOAD MORE";
            } else {
                showContactsButton.SetActive(false);
                loadingContactsText.SetActive(false);
            }

            contactContainer.GetComponent<ContentSizeFitter>().enabled = true;

            contactContainer.GetComponent<ContentSizeFitter>().SetLayoutVertical();
            GetComponent<ScrollRectSpeed>().verticalNormalizedPosition = 0;
        }
    }
}
