// Stand-in for OSA's parameters with an item prefab (Com.TheFallenGames.OSA.CustomParams.BaseParamsWithPrefab).
using System;
using Com.TheFallenGames.OSA.Core;
using UnityEngine;

namespace Com.TheFallenGames.OSA.CustomParams
{
    [Serializable]
    public class BaseParamsWithPrefab : BaseParams
    {
        public RectTransform ItemPrefab;

        public override void InitIfNeeded(IOSA iAdapter)
        {
            base.InitIfNeeded(iAdapter);
            AssertValidWidthHeight(ItemPrefab);
        }
    }
}
