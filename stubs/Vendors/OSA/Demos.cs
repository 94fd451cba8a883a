// Stand-in for the OSA package's demo helpers that the game's demo scripts use: the date-time picker dialog,
// the demos' command drawer, and the demo scenes' entry components.
using System;
using Com.TheFallenGames.OSA.Core;
using UnityEngine;
using UnityEngine.UI;

namespace Com.TheFallenGames.OSA.CustomAdapters.DateTimePicker
{
    // A date-time picker dialog: Show opens a new one in the scene; nothing reads a chosen date.
    public class DateTimePickerDialog : MonoBehaviour
    {
        public static DateTimePickerDialog Show()
        {
            return new GameObject(nameof(DateTimePickerDialog)).AddComponent<DateTimePickerDialog>();
        }
    }
}

namespace Com.TheFallenGames.OSA.Demos.Common.Drawer
{
    // The demos' side drawer of commands: it keeps the adapters it drives and adds button panels as children.
    public class DrawerCommandPanel : MonoBehaviour
    {
        public LabelWithSliderPanel galleryEffectSetting;

        IOSA[] adapters = new IOSA[0];

        void Awake()
        {
            if (galleryEffectSetting == null)
            {
                var go = new GameObject(nameof(galleryEffectSetting));
                go.transform.SetParent(transform, false);
                galleryEffectSetting = go.AddComponent<LabelWithSliderPanel>();
            }
        }

        // The flags say which of the drawer's standard commands to show; the stand-in shows none.
        public void Init(IOSA[] adapters, bool gravityCommand = true, bool itemEdgeFreezeCommand = true, bool contentEdgeFreezeCommand = true,
            bool serverDelaySetting = true, bool oneItemAddRemovePanel = true, bool insertRemoveAtIndexPanel = true)
        {
            this.adapters = adapters ?? new IOSA[0];
        }

        // Adds a panel with one button labelled by the text.
        public ButtonsWithOptionalInputPanel AddButtonsWithOptionalInputPanel(string label)
        {
            var panelObject = new GameObject(label);
            panelObject.transform.SetParent(transform, false);
            var panel = panelObject.AddComponent<ButtonsWithOptionalInputPanel>();
            var buttonObject = new GameObject("Button1");
            buttonObject.transform.SetParent(panelObject.transform, false);
            panel.button1 = buttonObject.AddComponent<Button>();
            return panel;
        }
    }

    public class ButtonsWithOptionalInputPanel : MonoBehaviour
    {
        public Button button1;
    }

    public class LabelWithSliderPanel : MonoBehaviour
    {
    }
}

namespace Com.TheFallenGames.OSA.Demos.Simple
{
    public class SimpleSceneEntry : MonoBehaviour
    {
    }
}

namespace Com.TheFallenGames.OSA.Demos.ExpandToVariableSize
{
    public class ExpandItemToVariableSizeSceneEntry : MonoBehaviour
    {
    }
}
