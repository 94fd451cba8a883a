/*
 * Backs one row of a custom media list. setCustomInfo caches the item's title, url and id, and the
 * row's handlers pass those cached values to UploadManager and the player panel to rename, select
 * or delete that item.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

#pragma warning disable CS0108, CS0414
namespace TeltaBex
{
	public class CustomMedia : MonoBehaviour
	{
		public TMP_InputField customMediaInputField;

		string _mediaUrl;
		string _mediaId;
		string _currentTitle;

		public void setCustomInfo(Media media)
		{
			customMediaInputField.text = media.title;
			_currentTitle = media.title;
			_mediaUrl = media.url;
			_mediaId = media.mediaId;
		}

		public void onEndEditTitle(TMP_InputField inputField)
		{
			// Only a changed title is sent. _currentTitle is not updated afterwards, so a later
			// edit back to the original title sends nothing.
			if (_currentTitle != inputField.text)
			{
				UploadManager.instance.editMedia(_mediaUrl, inputField.text, _mediaId);
			}
		}

		public void onTapSelectCustomAudio()
		{
			UIDungeonMasterController.instance.tappingAudioPanel();
			UploadManager.instance.showSelectCustomAudioWindow(false);
			UIDndPlayerPanelController.instance.musicSelected = _mediaUrl;
			UIDndPlayerPanelController.instance.updateCustomAudioPanel(customMediaInputField.text);
		}

		public void onTapDeleteCustomAudio()
		{
			UploadManager.instance.showDeleteMediaWindow(true);
			// The row's GameObject and id are stored on UploadManager so the delete window can act
			// on this item later.
			UploadManager.instance.deletingGO = this.gameObject;
			UploadManager.instance.deletingMediaId = _mediaId;
		}
	}
}
