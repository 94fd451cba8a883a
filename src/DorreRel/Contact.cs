/*
 * Holds one address-book contact, a name and two phone fields, and converts it to and from a
 * dictionary keyed "n", "P" and "p". stringify serializes that same dictionary to JSON. The copy
 * constructor round-trips through getDictionary and parse, and empty fields are left out of the
 * dictionary.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace DorreRel {
    public class Contact
    {
        public List<string> phoneNumbers = new List<string>();
        public string name = "";
        public string phone = "";
        public string toPhone = "";

        public Contact(Dictionary<string,object> obj = null) {
            if (obj != null) {
                parse(obj);
            }
        }

        public Contact(Contact contact) {
            parse(contact.getDictionary());
        }

        public void parse(Dictionary<string,object> obj) {
            name = DorreRel.Parser.getString(obj, "n", "");
            // Keys are case-sensitive: uppercase "P" fills phone, and lowercase "p" fills toPhone.
            phone = DorreRel.Parser.getString(obj, "P", "");
            toPhone = DorreRel.Parser.getString(obj, "p", "");
        }

        /// <summary>
        /// Splits on single spaces, so "Ann Lee" gives "Ann". Split always returns at least one
        /// element, and an empty name returns "".
        /// </summary>
        public string getFirstName() {
            string[] nameComponents = name.Split(' ');

            if (nameComponents.Length > 0) {
                return nameComponents[0];
            } else {
                return "";
            }
        }

        /// <summary>
        /// Returns the last space-separated piece when there are at least two, so "Ann Marie Lee"
        /// gives "Lee". A one-word name returns "".
        /// </summary>
        public string getLastName() {
            string[] nameComponents = name.Split(' ');

            if (nameComponents.Length >= 2) {
                return nameComponents[nameComponents.Length-1];
            } else {
                return "";
            }
        }

        public Dictionary<string,object> getDictionary() {
            Dictionary<string,object> obj = new Dictionary<string, object>();
            // Empty fields are skipped, and parsing the result back restores them as "" through
            // parse's defaults.
            if (name != "") {
                obj.Add("n", name);
            }
            if (phone != "") {
                obj.Add("P", phone);
            }
            if (toPhone != "") {
                obj.Add("p", toPhone);
            }

            return obj;
        }

        public string stringify() {
            return Json.Serialize(getDictionary());
        }
    }
}
