/*
 * Extends the shared holder with a ContentText child found under ContentPanel. After the base sets
 * the title, it fills that child from the model's content; a missing child is skipped.
 */
using Com.TheFallenGames.OSA.Demos.DifferentPrefabPerOrientation.Models;
using frame8.Logic.Misc.Other.Extensions;
using UnityEngine;
using UnityEngine.UI;


namespace Com.TheFallenGames.OSA.Demos.DifferentPrefabPerOrientation.ViewsHolders
{
	public class LandscapeVH : BaseVH
	{
		public Text contentText;


		public override void CollectViews()
		{
			base.CollectViews();

			root.GetComponentAtPath("ContentPanel/ContentText", out contentText);
		}


		public override void UpdateViews(CommonModel model)
		{
			// The base call must stay, or the title would no longer be written.
			base.UpdateViews(model);
			
			if (contentText)
				contentText.text = model.Content;
		}
	}
}
