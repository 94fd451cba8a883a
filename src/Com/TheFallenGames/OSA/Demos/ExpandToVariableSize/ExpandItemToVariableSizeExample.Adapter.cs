using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Com.TheFallenGames.OSA.Core;

namespace Com.TheFallenGames.OSA.Demos.ExpandToVariableSize
{
	/// <summary>
	/// The adapter of the spells list: one row per spell that ScrollViewController downloaded.
	/// A row's expand button grows it to fit its whole text and shrinks it back to the default item
	/// size; its learn and remove buttons add or take the spell from OptimizedScrollViewSpellsList,
	/// and an item's more-info button opens its details in UIOptimizedScrollViewController.
	/// The size a row needs expanded is measured once per model, on a shared FitterVH.
	/// </summary>
	public class ExpandItemToVariableSizeExample : OSA<MyParams, MyVH>
	{
		// Seconds a row takes to expand or collapse
		const float EXPAND_ANIMATION_DURATION = .2f;

		readonly List<MyModel> _Data = new List<MyModel>();
		// Rows that are expanded or expanding; the others are collapsed or collapsing
		readonly HashSet<int> _ExpandedItems = new HashSet<int>();
		readonly Dictionary<int, Coroutine> _ExpandAnimations = new Dictionary<int, Coroutine>();
		FitterVH _SharedFitterVH;


		protected override void Start()
		{
			base.Start();

			_SharedFitterVH = new FitterVH(_Params);
			_SharedFitterVH.Init(_Params.ItemPrefab, _Params.Content, -1);

			StartCoroutine(LoadSpellsWhenRetrieved());
		}


		protected override MyVH CreateViewsHolder(int itemIndex)
		{
			var instance = new MyVH();
			instance.Init(_Params.ItemPrefab, _Params.Content, itemIndex);

			// The holder is recycled for other items, so each click reads its current ItemIndex
			instance.expandCollapseButton.onClick.AddListener(() => OnExpandCollapseButtonClicked(instance));
			instance.learnItemButton.onClick.AddListener(() => onTapLearnOrRemoveSpell(instance, true));
			instance.removeItemButton.onClick.AddListener(() => onTapLearnOrRemoveSpell(instance, false));
			instance.moreInfoButton.onClick.AddListener(() => onTapMoreInfo(instance));

			return instance;
		}


		protected override void UpdateViewsHolder(MyVH newOrRecycled)
		{
			newOrRecycled.UpdateFromModel(_Data[newOrRecycled.ItemIndex]);
		}


		/// <summary>
		/// ScrollViewController fills its two lists in one go once the spells arrive. Each spell
		/// becomes a "spells" model whose name is its title and the first line of its properties,
		/// which is how OptimizedScrollViewSpellsList knows it, and whose description follows the
		/// name in the title.
		/// </summary>
		IEnumerator LoadSpellsWhenRetrieved()
		{
			yield return new WaitUntil(() => ScrollViewController.instance != null && ScrollViewController.instance.characterFeatures.Count > 0);

			var spells = ScrollViewController.instance;
			_Data.Clear();
			for (int i = 0; i < spells.characterFeatures.Count; i++)
			{
				var model = new MyModel();
				model.Type = "spells";
				model.Title = spells.characterFeatures[i];
				model.Description = spells.characterDescriptions[i];
				model.Properties = spells.characterFeatures[i];
				_Data.Add(model);
			}

			ResetItems(_Data.Count);
		}


		void OnExpandCollapseButtonClicked(MyVH vh)
		{
			int itemIndex = vh.ItemIndex;
			MyModel model = _Data[itemIndex];

			if (model.HasPendingExpandedSizeChange)
				MeasureExpandedSize(model);

			// A click turns the row around, even halfway through its animation
			float targetAmount;
			if (_ExpandedItems.Remove(itemIndex))
				targetAmount = 0f;
			else
			{
				_ExpandedItems.Add(itemIndex);
				targetAmount = 1f;
			}

			Coroutine running;
			if (_ExpandAnimations.TryGetValue(itemIndex, out running))
				StopCoroutine(running);
			_ExpandAnimations[itemIndex] = StartCoroutine(AnimateExpandedAmount(itemIndex, targetAmount));
		}


		/// <summary>
		/// Moves the model's ExpandedAmount to the target over EXPAND_ANIMATION_DURATION, turning the
		/// arrow and sizing the row between the item prefab's height and the expanded size as it goes.
		/// </summary>
		IEnumerator AnimateExpandedAmount(int itemIndex, float targetAmount)
		{
			MyModel model = _Data[itemIndex];

			while (true)
			{
				model.ExpandedAmount = Mathf.MoveTowards(model.ExpandedAmount, targetAmount, Time.deltaTime / EXPAND_ANIMATION_DURATION);

				var vh = GetItemViewsHolderIfVisible(itemIndex);
				if (vh != null)
				{
					vh.UpdateExpandCollapseArrowRotation(model);
					vh.root.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, Mathf.Lerp(_Params.ItemPrefab.rect.height, model.ExpandedSize, model.ExpandedAmount));
				}

				if (model.ExpandedAmount == targetAmount)
					break;

				yield return null;
			}

			_ExpandAnimations.Remove(itemIndex);
		}


		/// <summary>
		/// Shows the model on the shared fitter and takes the height its ContentSizeFitter gives, but
		/// never less than the collapsed size.
		/// </summary>
		void MeasureExpandedSize(MyModel model)
		{
			_SharedFitterVH.UpdateFromModel(model);
			LayoutRebuilder.ForceRebuildLayoutImmediate(_SharedFitterVH.root);

			model.ExpandedSize = Mathf.Max(_Params.ItemPrefab.rect.height, _SharedFitterVH.root.rect.height);
			model.HasPendingExpandedSizeChange = false;
		}


		void onTapLearnOrRemoveSpell(MyVH vh, bool isLearn)
		{
			MyModel model = _Data[vh.ItemIndex];

			// The same first line of the properties that MyVH looks the spell up by
			string spellNameIndex = model.Properties.Split('\n')[0];
			OptimizedScrollViewSpellsList.instance.addSpellToList(isLearn, spellNameIndex);

			// Swaps the learn and remove buttons
			vh.UpdateFromModel(model);
		}


		void onTapMoreInfo(MyVH vh)
		{
			// An item's description is the relative address of its details
			UIOptimizedScrollViewController.instance.onTapShowMoreInfo(_Data[vh.ItemIndex].Description);
		}
	}
}
