/*
 * Shows a subset of the named condition icons under conditionsBar, matching each given string to a
 * child object's name. It first hides every child, including the blank spacers.
 */
using UnityEngine;

namespace TeltaBex
{
	public class UIDndConditionController : MonoBehaviour
	{
		public static UIDndConditionController instance;
		public Transform conditionsBar;
		public GameObject firstBlank;
		public GameObject lastBlank;
		void Start()
		{
			instance = this;
		}
		public void showCondition(string[] conditions) {
			hideAllConditions();
			// Five or more conditions hide both spacers; fewer keep them visible. Unmatched names
			// are ignored.
			if (conditions.Length>=5) {
				firstBlank.SetActive(false);
				lastBlank.SetActive(false);
			} else {
				firstBlank.SetActive(true);
				lastBlank.SetActive(true);
			}
			foreach (string condition in conditions) {
			   foreach(Transform child in conditionsBar) {
			       if (condition==child.name) {
			       	child.gameObject.SetActive(true);
			       }
			   }
			}
		}
		public void hideAllConditions() {
			foreach(Transform child in conditionsBar) {
				child.gameObject.SetActive(false);
			}
		}
	}
}
