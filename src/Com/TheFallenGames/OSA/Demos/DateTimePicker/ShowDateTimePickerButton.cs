/*
 * Makes its GameObject open the date-time picker dialog when clicked, adding a Button component
 * first if none is present.
 */
using UnityEngine;
using UnityEngine.UI;
using Com.TheFallenGames.OSA.CustomAdapters.DateTimePicker;


namespace Com.TheFallenGames.OSA.Demos.DateTimePicker
{
	public class ShowDateTimePickerButton : MonoBehaviour 
	{
		void Start()
		{
			var btn = GetComponent<Button>();
			if (btn == null)
				btn = gameObject.AddComponent<Button>();

			btn.onClick.AddListener(() => DateTimePickerDialog.Show());
		}
	}
}
