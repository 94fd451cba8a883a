/*
 * Base views holder shared by both orientation layouts. It finds the TitleText child under the
 * item root and copies the model's title into it.
 */
using Com.TheFallenGames.OSA.Core;
using Com.TheFallenGames.OSA.Demos.DifferentPrefabPerOrientation.Models;
using frame8.Logic.Misc.Other.Extensions;
using UnityEngine;
using UnityEngine.UI;


namespace Com.TheFallenGames.OSA.Demos.DifferentPrefabPerOrientation.ViewsHolders
{
	public abstract class BaseVH : BaseItemViewsHolder
	{
		public Text titleText;


		public override void CollectViews()
		{
			base.CollectViews();

			root.GetComponentAtPath("TitleText", out titleText);
		}


		public virtual void UpdateViews(CommonModel model)
		{
			// Unity's bool conversion treats a missing or destroyed Text as false, so a prefab
			// without TitleText still binds.
			if (titleText)
				titleText.text = model.Title;
		}
	}
}
