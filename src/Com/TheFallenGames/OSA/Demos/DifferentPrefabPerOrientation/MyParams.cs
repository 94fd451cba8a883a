using Com.TheFallenGames.OSA.Core;
using Com.TheFallenGames.OSA.CustomParams;
using System;
using UnityEngine;


namespace Com.TheFallenGames.OSA.Demos.DifferentPrefabPerOrientation
{
	/// <summary>
	/// Parameters for adapters that choose a portrait or a landscape prefab. The base prefab
	/// settings still apply through BaseParamsWithPrefab.
	/// </summary>
	[Serializable]
	public class MyParams : BaseParamsWithPrefab
	{
		// Prefabs for the PortraitVH and the LandscapeVH
		public RectTransform portraitPrefab, landscapePrefab;


		/// <summary>
		/// Inside this method we assert that both of the referenced prefabs
		/// have a valid width and height
		/// </summary>
		public override void InitIfNeeded(IOSA iAdapter)
		{
			base.InitIfNeeded(iAdapter);

			// Checked only after the base init, so both orientation prefabs must be assigned by
			// then.
			AssertValidWidthHeight(portraitPrefab);
			AssertValidWidthHeight(landscapePrefab);
		}
	}
}
