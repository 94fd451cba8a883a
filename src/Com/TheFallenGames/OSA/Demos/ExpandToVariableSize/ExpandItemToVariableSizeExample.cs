using UnityEngine;
using UnityEngine.UI;
using System;
using Com.TheFallenGames.OSA.Core;
using Com.TheFallenGames.OSA.CustomParams;
using frame8.Logic.Misc.Other.Extensions;
using TMPro;
using ScrollviewJSON;

namespace Com.TheFallenGames.OSA.Demos.ExpandToVariableSize
{
	/// <summary>
	/// Per-item model. Changing Title, Description or Properties marks the expanded size for
	/// re-measuring. Changing Type does not.
	/// </summary>
	public class MyModel
	{
		string _Title, _Description, _Type, _Properties;
		bool _HasPendingSizeChange;


		public string Title { get { return _Title; } set { if (_Title != value) { _Title = value; HasPendingExpandedSizeChange = true; } } }
		public string Description { get { return _Description; } set { if (_Description != value) { _Description = value; HasPendingExpandedSizeChange = true; } } }
		public string Properties { get { return _Properties; } set { if (_Properties != value) { _Properties = value; HasPendingExpandedSizeChange = true; } } }
		public string Type { get { return _Type; } set { if (_Type != value) {_Type = value; } } }
		// Note: for the expanded size to be updated, you should set HasPendingExpandedSizeChange = true
		public float ExpandedSize { get; set; }
		/// <summary>
		/// Drives the arrow rotation: 0 gives 270 degrees, 1 gives 90 degrees, and 0.5 gives 180
		/// degrees.
		/// </summary>
		public float ExpandedAmount { get; set; }


		/// <summary>
		/// Used by the logic to detect whether the expanded size needs to be re-measured
		/// </summary>
		public bool HasPendingExpandedSizeChange
		{ 
			get { return _HasPendingSizeChange; }
			set 
			{ 
				_HasPendingSizeChange = value;
				// Setting the flag to true also resets ExpandedSize to -1, so -1 means "not
				// measured yet". Setting it to false keeps the current size.
				if (_HasPendingSizeChange)
					ExpandedSize = -1;
			}
		}


		/// <summary>
		/// New models start with the flag set and ExpandedSize at -1.
		/// </summary>
		public MyModel() { HasPendingExpandedSizeChange = true; }
	}


	[Serializable]
	public class MyParams : BaseParamsWithPrefab
	{
	}


	/// <summary>
	/// Views holders can override CollectViews to add different behaviours 
	/// and then call the base implementation to get the default visuals behaviours
	/// </summary>
	public class MyVH : BaseItemViewsHolder
	{
		public RectTransform barImage;
		public Text titleText;
		public Text itemNameText;
		public Text urlText;
		public Text itemPropertiesText;
		public Text addedSpellText;

		public UnityEngine.UI.Button expandCollapseButton;
		public UnityEngine.UI.Button addItemButton;
		public UnityEngine.UI.Button removeItemButton;
		public UnityEngine.UI.Button learnItemButton;
		public UnityEngine.UI.Button moreInfoButton;

		public RectTransform expandCollapseArrow;
		public UnityEngine.UI.Button getItemURLButton;
		public UnityEngine.UI.Button getSpellPropertiesButton;

		public override void CollectViews()
		{
			base.CollectViews();

			root.GetComponentAtPath("BarImage", out barImage);
			root.GetComponentAtPath("TitlePanel/TitleText", out titleText);
			root.GetComponentAtPath("Properties/ItemNameText", out itemNameText);
			root.GetComponentAtPath("Properties/UrlText", out urlText);
			root.GetComponentAtPath("Properties/PropertiesText", out itemPropertiesText);
			root.GetComponentAtPath("Properties/AddedSpellText", out addedSpellText);

			root.GetComponentAtPath("ExpandCollapseButton", out expandCollapseButton);
			root.GetComponentAtPath("MoreInfoButton", out moreInfoButton);
			root.GetComponentAtPath("AddItemButton", out addItemButton);
			root.GetComponentAtPath("RemoveItemButton", out removeItemButton);
			root.GetComponentAtPath("LearnItemButton", out learnItemButton);
			root.GetComponentAtPath("GetItemURLButton", out getItemURLButton);
			root.GetComponentAtPath("GetSpellPropertiesButton", out getSpellPropertiesButton);

			// The arrow must stay the first child of the expand button. Otherwise GetChild throws,
			// or the cast gives null.
			expandCollapseArrow = expandCollapseButton.transform.GetChild(0).transform as RectTransform;
		}


		public void UpdateFromModel(MyModel model)
		{
			UpdateExpandCollapseArrowRotation(model);

			UpdateTitleByItemIndex(model);
		}

		/// <summary>
		/// Picks buttons and texts by model.Type: "inventory", "spells" or "textDescription".
		/// Holders are recycled, so any other type leaves the views as they were last set.
		/// </summary>
		public void UpdateTitleByItemIndex(MyModel model)
		{
			string nameIndexInString = model.Title;
			string urlInString = model.Description;
			string propertiesInString = model.Properties;
			string typeInString = model.Type;

			if (typeInString == "inventory")
            {
				expandCollapseButton.gameObject.SetActive(false);
				learnItemButton.gameObject.SetActive(false);
				removeItemButton.gameObject.SetActive(false);
				getSpellPropertiesButton.gameObject.SetActive(false);

				moreInfoButton.gameObject.SetActive(true);
				addItemButton.gameObject.SetActive(true);
				getItemURLButton.gameObject.SetActive(true);

				itemNameText.text = nameIndexInString;
				urlText.text = urlInString;

				titleText.text = nameIndexInString + "\n" + urlInString + "\n";
                // Invoke runs the button's listeners at once, as if it were clicked, on every
                // update of this view.
                getItemURLButton.onClick.Invoke();
			}
			else if (typeInString == "spells")
			{
				moreInfoButton.gameObject.SetActive(false);
				addItemButton.gameObject.SetActive(false);

				expandCollapseButton.gameObject.SetActive(true);
				learnItemButton.gameObject.SetActive(true);
				getSpellPropertiesButton.gameObject.SetActive(true);

				titleText.text = nameIndexInString + "\n" + urlInString + "\n";

				itemPropertiesText.text = propertiesInString;
				getSpellPropertiesButton.onClick.Invoke();

				// The added state is looked up by the first line of Properties. That line must
				// match the entries in spellsAdded exactly.
				if (!isSpellAdded(propertiesInString))
				{
					removeItemButton.gameObject.SetActive(false);
					learnItemButton.gameObject.SetActive(true);
				}
				else
				{ 
					learnItemButton.gameObject.SetActive(false);
					removeItemButton.gameObject.SetActive(true);
				}

			}
			else if (typeInString == "textDescription")
			{
				moreInfoButton.gameObject.SetActive(false);
				addItemButton.gameObject.SetActive(false);
				expandCollapseButton.gameObject.SetActive(false);
				learnItemButton.gameObject.SetActive(false);

				titleText.text = nameIndexInString + "\n" + urlInString + "\n";
			}
		}

		private bool isSpellAdded(string spellNameIndexIn)
		{
			// Only the text before the first newline is compared. A string with no newline is
			// compared whole, and a null string throws.
			string spellNameIndex = spellNameIndexIn.Split('\n')[0];
			foreach (string spellIndex in OptimizedScrollViewSpellsList.instance.spellsAdded)
			{
				if (spellIndex == spellNameIndex)
					return true;
			}
			return false;
		}

		private void UpdateBarVisual()
		{
			Vector3 v = barImage.localScale;
			// The bar widens with the title length. 250 characters give 1 + 10 * 0.5 = 6, and 450
			// or more characters are capped at 10.
			v.x = 1f + 10f * (titleText.text.Length / 500f);
			v.x = Mathf.Min(10f, v.x);
			barImage.localScale = v;
		}


		public void UpdateExpandCollapseArrowRotation(MyModel model)
		{
			Vector3 v = expandCollapseArrow.localEulerAngles;
			v.z = Mathf.Lerp(270f, 90f, model.ExpandedAmount);
			expandCollapseArrow.localEulerAngles = v;
		}

	}


	/// <summary>
	/// A VH extension which uses a ContentSizeFitter on its root, to work for shared expanded sizes
	/// Notice how it initializes and configures the root, instead of overriding or otherwise calling MyParams.SetAnchorAndSizeFromItem
	/// </summary>
	public class FitterVH : MyVH
	{
		MyParams _Params;

		UnityEngine.UI.ContentSizeFitter CSF { get; set; }


		public FitterVH(MyParams myParams)
		{
			this._Params = myParams;
		}


		public override void CollectViews()
		{
			base.CollectViews();
			this.root.name = "SharedFitter";
			CSF = root.gameObject.AddComponent<UnityEngine.UI.ContentSizeFitter>();

			// Vertical Fit is set to PreferedSize while the horizontal will always conform to the parent's width
			CSF.verticalFit = UnityEngine.UI.ContentSizeFitter.FitMode.PreferredSize;

			// Stretch horizontally along the parent's bottom edge, with the pivot at the top
			root.anchorMin = Vector2.zero;
			root.anchorMax = new Vector2(1f, 0f);
			root.pivot = new Vector2(0.5f, 1f);

			// Place it far below the bottom edge, with a temporary height until the fitter resizes it
			float temporaryHeight = 1234f;
			root.SetInsetAndSizeFromParentBottomEdgeWithCurrentAnchors(-30000f, temporaryHeight);

			// Conform to the content's width, taking its horizontal padding into account
			RectOffset padding = _Params.ContentPadding;
			// The width is the content width minus the right padding, placed at the left padding.
			// For example, 800 wide with padding 10/20 gives an inset of 10 and a width of 780.
			root.SetInsetAndSizeFromParentLeftEdgeWithCurrentAnchors(padding.left, _Params.Content.rect.width - padding.right);
		}
	}
}
