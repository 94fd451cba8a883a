/*
 * Shows the date-time picker dialog as soon as the scene starts, and again each time the "Show
 * another" button is pressed. It does this through the scene's drawer panel, which it initializes
 * with an empty adapter array and six false flags, and it hides that panel's gallery-effect
 * setting.
 */
using UnityEngine;
using Com.TheFallenGames.OSA.Demos.Common.Drawer;
using Com.TheFallenGames.OSA.CustomAdapters.DateTimePicker;
using Com.TheFallenGames.OSA.Core;


namespace Com.TheFallenGames.OSA.Demos.DateTimePicker
{
    public class DateTimePickerSimpleSceneEntry : MonoBehaviour
    {
        void Start()
        {
            // GameObject.Find matches an active object whose name is exactly "DrawerCommandPanel",
            // so renaming that object makes this lookup return null and the next calls throw.
            var panel = GameObject.Find(nameof(DrawerCommandPanel)).GetComponent<DrawerCommandPanel>();
            panel.Init(new IOSA[] { }, false, false, false, false, false, false);
            panel.AddButtonsWithOptionalInputPanel("Show another").button1.onClick.AddListener(Show);
            panel.galleryEffectSetting.gameObject.SetActive(false);

            Show();
        }


        public void Show()
        {
			DateTimePickerDialog.Show();
        }
	}
}
