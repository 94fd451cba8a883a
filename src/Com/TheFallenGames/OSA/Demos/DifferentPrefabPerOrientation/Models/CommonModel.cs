/*
 * Plain data for one list item: a title and a body text.
 */
namespace Com.TheFallenGames.OSA.Demos.DifferentPrefabPerOrientation.Models
{
	public class CommonModel
	{
		public string Title;
		public string Content;
	}
}
