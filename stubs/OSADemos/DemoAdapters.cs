// Stand-in for the adapters of the OSA package's demo scenes that the project holds only the parameters, models
// and views holders of; built into the start, which loads those scenes.
using System.Collections.Generic;
using Com.TheFallenGames.OSA.Core;
using Com.TheFallenGames.OSA.Demos.DifferentPrefabPerOrientation.Models;
using Com.TheFallenGames.OSA.Demos.DifferentPrefabPerOrientation.ViewsHolders;
using frame8.Logic.Misc.Other.Extensions;
using UnityEngine;
using UnityEngine.UI;

namespace Player
{
    // Stands in for the adapter of the OSA package's "different prefab per orientation" demo scene, which the project
    // does not hold: each item is made from the portrait or the landscape prefab of the demo's parameters as the
    // screen is turned, and shown by that prefab's views holder; a turn of the screen makes the items again.
    public class OrientationDemo : OSA<Com.TheFallenGames.OSA.Demos.DifferentPrefabPerOrientation.MyParams, BaseVH>
    {
        public List<CommonModel> items = new List<CommonModel>();
        bool landscape;

        protected override void Start()
        {
            base.Start();
            landscape = Screen.width > Screen.height;
            ResetItems(items.Count);
        }

        void Update()
        {
            if (landscape == Screen.width > Screen.height) return;
            landscape = !landscape;
            ResetItems(0);
            ResetItems(items.Count);
        }

        protected override BaseVH CreateViewsHolder(int itemIndex)
        {
            BaseVH vh = landscape ? new LandscapeVH() : (BaseVH)new PortraitVH();
            vh.Init(landscape ? _Params.landscapePrefab : _Params.portraitPrefab, _Params.Content, itemIndex);
            return vh;
        }

        protected override void UpdateViewsHolder(BaseVH vh) => vh.UpdateViews(items[vh.ItemIndex]);
    }

    // Stands in for the adapter of the OSA package's "content size fitter" demo scene: each item shows one of the
    // parameters' icons in turn; a change of the count keeps the content's end edge when the parameters say so.
    public class ContentSizeFitterDemo : OSA<Com.TheFallenGames.OSA.Demos.ContentSizeFitter.MyParams, ContentSizeFitterDemo.IconVH>
    {
        public class IconVH : BaseItemViewsHolder
        {
            public RawImage icon;
            public Text titleText;

            public override void CollectViews()
            {
                base.CollectViews();
                root.GetComponentAtPath("Icon", out icon);
                root.GetComponentAtPath("TitleText", out titleText);
            }
        }

        public void SetItemsCount(int count) => ResetItems(count, _Params.freezeContentEndEdgeOnCountChange);

        protected override IconVH CreateViewsHolder(int itemIndex) => new IconVH();

        protected override void UpdateViewsHolder(IconVH vh)
        {
            vh.titleText.text = "Item " + vh.ItemIndex;
            vh.icon.texture = _Params.availableIcons.Length == 0 ? null : _Params.availableIcons[vh.ItemIndex % _Params.availableIcons.Length];
        }
    }
}
