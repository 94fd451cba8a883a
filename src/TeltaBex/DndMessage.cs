using UnityEngine;
using TMPro;
namespace TeltaBex
{
    /// <summary>
    /// Contains methods for informing the player of the text to display for the chat interface in the DND campaign scene, and the DND campaign creation chat.
    /// </summary>
    public class DndMessage : MonoBehaviour
    {
        /// <summary>
        /// This method is used to add text to the chat interface referenced by a TMPro TextMeshProUGUI component.  Used
        /// by the DND campaign scene, and the DND campaign creation chat.
        /// </summary>
        /// <param name="nameIn">The player to whom the message belongs</param>
        /// <param name="message">The message they are sending.</param>
        public void setMessageText(string nameIn, string message)
        {
            // This overwrites the whole label rather than appending. A TextMeshProUGUI must sit on
            // the same object, or this throws.
            GetComponent<TextMeshProUGUI>().text = nameIn+": "+message;
        }
        /// <summary>
        /// This method is used to add text to the chat interface referenced by a TMPro TextMeshProUGUI component, without a sender name.
        /// </summary>
        /// <param name="message">The message text to display.</param>
        public void setDiceMessageText(string message)
        {
            // No sender prefix is added here, so dice results appear exactly as passed in.
            GetComponent<TextMeshProUGUI>().text = message;
        }
    }
}
