/*
 * A recyclable list row that shows one contact's name and logs a "tap_invite_contact" analytics
 * event when its invite button is tapped. Call init before the row is displayed, because setInfo
 * reads the contact.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace DorreRel {
    public class ContactCell : RecyclingListViewItem
    {
        public TextMeshProUGUI contactName;
        public GameObject inviteButton;

        Contact _contact;

        /// <summary>
        /// The listener is added once in Start, so reusing the row for another contact through init
        /// keeps a single handler.
        /// </summary>
        void Start() {
            inviteButton.GetComponent<Button>().onClick.AddListener(onTapContactInvite);
        }

        public void init(Contact contact) {
            _contact = contact;
            setInfo();
        }

        public void clear() {

        }

        void setInfo() {
            contactName.text = _contact.name;
        }

        void onTapContactInvite() {
            AnalyticsManager.tapButton("invite_contact");
        }
    }
}
