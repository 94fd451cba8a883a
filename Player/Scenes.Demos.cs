using System.Collections.Generic;
using System.Reflection;
using AS.MicControl;
using Com.TheFallenGames.OSA.Core;
using Com.TheFallenGames.OSA.Demos.Common.Drawer;
using Com.TheFallenGames.OSA.Demos.DateTimePicker;
using Com.TheFallenGames.OSA.Demos.DifferentPrefabPerOrientation.Models;
using Com.TheFallenGames.OSA.Demos.DifferentPrefabPerOrientation.ViewsHolders;
using Com.TheFallenGames.OSA.Demos.ExpandToVariableSize;
using frame8.Logic.Misc.Other.Extensions;
using FM;
using TeltaBex;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Player
{
    // The demo and tool scenes: scripts that run in scenes of their own.
    public static partial class Scenes
    {
        // The spells list (open5e) in the expandable OSA rows, the learned counts, and the more-info panel (dnd5eapi).
        static void SpellListScene()
        {
            Add("EventSystem", typeof(EventSystem));
            Add("Spells", typeof(ScrollViewController), typeof(ExpandItemToVariableSizeExample), typeof(OptimizedScrollViewSpellsList));
            Add("MoreInfo", typeof(UIOptimizedScrollViewController));
            Hide<UIOptimizedScrollViewController>("moreInfoWindow", "moreInfoToolbarWindow");
        }

        // The OSA demos: the date-time picker opened at start, from the drawer's button and from a button of its own.
        static void OSADemosScene()
        {
            Add("EventSystem", typeof(EventSystem));
            Add(nameof(DrawerCommandPanel), typeof(DrawerCommandPanel));
            Add("DateTimePicker", typeof(DateTimePickerSimpleSceneEntry));
            Add("ShowDateTimePickerButton", typeof(Button), typeof(ShowDateTimePickerButton));
            Add("DifferentPrefabPerOrientation", typeof(OrientationDemo)).GetComponent<OrientationDemo>().items.AddRange(new[]
            {
                new CommonModel { Title = "Fire Bolt", Content = "A streak of flame." },
                new CommonModel { Title = "Light", Content = "An object sheds bright light." },
                new CommonModel { Title = "Shield", Content = "An invisible barrier of magical force." }
            });
            var fitter = Add("ContentSizeFitter", typeof(ContentSizeFitterDemo)).GetComponent<ContentSizeFitterDemo>();
            typeof(ContentSizeFitterDemo).BaseType.GetField("_Params", BindingFlags.Instance | BindingFlags.NonPublic)
                .SetValue(fitter, new Com.TheFallenGames.OSA.Demos.ContentSizeFitter.MyParams { availableIcons = new[] { new Texture2D(64, 64), new Texture2D(32, 32) } });
        }

        // Mic Control's demo visuals on the machine's silent microphone: spectrum bars, a light, the time scale, ranges, devices.
        static void MicrophoneScene()
        {
            GameObject microphone = Add("MicControl", typeof(MicControlC), typeof(Range_Selection));
            microphone.GetComponent<MicControlC>().enableSpectrumData = true;
            microphone.GetComponent<Range_Selection>().selectRanges = new[] { new MinMaxSpectrumRange { min = 0, max = 63 }, new MinMaxSpectrumRange { min = 64, max = 511 } };
            Add("Devices", typeof(Dropdown), typeof(UI_devices_dropdown_list));
            Add("SpectrumCurve", typeof(Sample_spectrumCurve)).GetComponent<Sample_spectrumCurve>().objectList = Bars("SpectrumCurve", 4);
            Add("SpectrumData", typeof(Scale_SpectrumData)).GetComponent<Scale_SpectrumData>().objectList = Bars("SpectrumData", 4);
            Add("Light", typeof(Light), typeof(LightIntensity_Loudness));
            Add("TimeScale", typeof(timeScale_Loudness));
            Wire("controller", microphone);
        }

        static Transform[] Bars(string parent, int count)
        {
            var bars = new Transform[count];
            for (int i = 0; i < count; i++)
            {
                bars[i] = new GameObject("Bar" + i).transform;
                bars[i].SetParent(GameObject.Find(parent).transform, false);
            }
            return bars;
        }

        // The webcam test: it opens the front camera, or the first one, on a renderer.
        static void WebcamScene()
        {
            Add("Webcam", typeof(MeshRenderer), typeof(TestCam));
        }

        // The carousel of instruction cards: next, previous, the second card, select.
        static void CarouselScene()
        {
            GameObject carousel = Add("Carousel", typeof(CarouselViewInstructions));
            for (int i = 0; i < 4; i++) new GameObject("Card" + i).transform.SetParent(carousel.transform, false);
            Add("Instructions", typeof(ExampleScriptInstructions));
        }

        // The realtime reflection: a probe that follows the main camera mirrored below the floor.
        static void ReflectionScene()
        {
            Add("Main Camera", typeof(Camera)).tag = "MainCamera";
            Add("Reflection", typeof(ReflectionProbe), typeof(RFX4_RealtimeReflection));
        }

        // Dragging UI: a panel dragged in screen space, and one dragged through the game camera inside its parent.
        static void DragUIScene()
        {
            Add("EventSystem", typeof(EventSystem));
            Add("UIDndCameraController", typeof(UIDndCameraController));
            GameObject canvas = Add("Canvas", typeof(Canvas));
            ((RectTransform)canvas.transform).sizeDelta = new Vector2(200, 150);
            new GameObject("Panel", typeof(DragUI)).transform.SetParent(canvas.transform, false);
            new GameObject("CustomPanel", typeof(DragUICustom)).transform.SetParent(canvas.transform, false);
        }

        // A menu scene: it resets the time scale, adds combat entries to a container, and loads a scene by name.
        static void MenuScene()
        {
            Add("Menu", typeof(resetTime), typeof(nextScene), typeof(TestAddObject));
        }

        // The party-video app's developer test script against the server.
        static void DorreRelTestScene()
        {
            Add("Test", typeof(DorreRel.Test));
        }

        // The tabletop's developer test script against the server.
        static void TeltaBexTestScene()
        {
            Add("Test", typeof(TeltaBex.Test));
        }
    }
}
