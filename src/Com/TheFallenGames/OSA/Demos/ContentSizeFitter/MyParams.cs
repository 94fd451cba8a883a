using Com.TheFallenGames.OSA.Core;
using Com.TheFallenGames.OSA.CustomParams;
using System;
using UnityEngine;


namespace Com.TheFallenGames.OSA.Demos.ContentSizeFitter
{
	/// <summary>
	/// The freeze flag is NonSerialized, so it is not saved with the scene and starts false on
	/// every run.
	/// </summary>
	[Serializable]
	public class MyParams : BaseParamsWithPrefab
	{
		/// <summary>
		/// Additional options assigned on the editor
		/// </summary>
		public Texture2D[] availableIcons;

		// Set this to true to scroll to a fixed position from the end when the Count is changed. 
		// It's difficult to precisely set the end edge for each items count changes, so this feature was left for demo purposes
		[NonSerialized] public bool freezeContentEndEdgeOnCountChange = false;
	}
}
