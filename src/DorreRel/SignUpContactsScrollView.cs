/*
 * Shows a contact list through RecyclingListView. init sets the row callback, clears the old rows,
 * stores the list and sets RowCount, and PopulateItem fills each row's ContactCell from the stored
 * list by row index.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace DorreRel {
    public class SignUpContactsScrollView : RecyclingListView
    {
        List<Contact> _contacts;

        public void init(List<Contact> contacts) {
            ItemCallback = PopulateItem;
            Clear();
            _contacts = contacts;
            RowCount = _contacts.Count;
        }

        void PopulateItem(RecyclingListViewItem item, int rowIndex) {
            var contactCell = item as ContactCell;
            contactCell.init(_contacts[rowIndex]);
        }
    }
}
