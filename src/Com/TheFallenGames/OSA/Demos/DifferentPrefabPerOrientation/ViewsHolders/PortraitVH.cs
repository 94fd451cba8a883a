/*
 * Inherits everything from BaseVH, so only the title is bound.
 */
using UnityEngine;
using UnityEngine.UI;


namespace Com.TheFallenGames.OSA.Demos.DifferentPrefabPerOrientation.ViewsHolders
{
	public class PortraitVH : BaseVH
	{
	}
}
