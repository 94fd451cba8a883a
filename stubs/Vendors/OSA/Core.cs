// Stand-in for Optimized ScrollView Adapter (OSA, Com.TheFallenGames.OSA.Core): a small working list adapter that
// keeps one views holder per item, each made from the item prefab under Content, and binds them through the
// adapter's CreateViewsHolder and UpdateViewsHolder. It neither virtualizes nor scrolls.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Com.TheFallenGames.OSA.Core
{
    public interface IOSA
    {
    }

    [Serializable]
    public class BaseParams
    {
        public RectTransform Content;
        public RectOffset ContentPadding = new RectOffset();

        public virtual void InitIfNeeded(IOSA iAdapter)
        {
        }

        // Refuses a missing transform or one with no width or height, which a list could not lay out.
        protected void AssertValidWidthHeight(RectTransform rt)
        {
            if (rt == null) throw new InvalidOperationException("OSA: a RectTransform the parameters need is not set");
            Rect r = rt.rect;
            if (r.width <= 0f || r.height <= 0f) throw new InvalidOperationException("OSA: " + rt.name + " has no width or height (" + r.width + " x " + r.height + ")");
        }
    }

    // Holds the views of one item: root is the item's instance of the prefab.
    public class BaseItemViewsHolder
    {
        public RectTransform root;

        public int ItemIndex { get; set; }

        // Makes the root from the prefab under parent, then collects the views from it.
        public virtual void Init(RectTransform rootPrefab, RectTransform parent, int itemIndex, bool activateRootGameObject = true, bool callCollectViews = true)
        {
            root = UnityEngine.Object.Instantiate(rootPrefab.gameObject, parent, false).transform as RectTransform;
            if (activateRootGameObject) root.gameObject.SetActive(true);
            ItemIndex = itemIndex;
            if (callCollectViews) CollectViews();
        }

        public virtual void CollectViews()
        {
        }
    }

    public abstract class OSA<TParams, TItemViewsHolder> : MonoBehaviour, IOSA
        where TParams : BaseParams
        where TItemViewsHolder : BaseItemViewsHolder
    {
        [SerializeField]
        protected TParams _Params;

        // The holders, in item order: one per item.
        protected readonly List<TItemViewsHolder> _VisibleItems = new List<TItemViewsHolder>();

        public TParams Parameters => _Params;
        public bool IsInitialized { get; private set; }
        public int VisibleItemsCount => _VisibleItems.Count;

        protected virtual void Awake()
        {
        }

        protected virtual void Start() => Init();

        // Finds Content when the parameters lack it (the scroll view's content, or a child named Content).
        public virtual void Init()
        {
            if (IsInitialized) return;
            if (_Params.Content == null)
            {
                ScrollRect scrollRect = GetComponent<ScrollRect>();
                Transform found = scrollRect != null && scrollRect.content != null ? scrollRect.content : transform.Find("Viewport/Content") ?? transform.Find("Content");
                if (found == null)
                {
                    found = new GameObject("Content").transform;
                    found.SetParent(transform, false);
                }
                _Params.Content = found as RectTransform;
            }
            _Params.InitIfNeeded(this);
            IsInitialized = true;
        }

        public TItemViewsHolder GetItemViewsHolderIfVisible(int withItemIndex) => _VisibleItems.Find(vh => vh.ItemIndex == withItemIndex);

        // Keeps (recycles) the holders that are there for the first items, makes new ones for the rest (a holder
        // that CreateViewsHolder did not Init gets its root from ItemPrefab), destroys the ones left over, and
        // updates every holder.
        public virtual void ResetItems(int itemsCount, bool contentPanelEndEdgeStationary = false, bool keepVelocity = false)
        {
            if (!IsInitialized) Init();
            itemsCount = Math.Max(0, itemsCount);
            while (_VisibleItems.Count > itemsCount)
            {
                TItemViewsHolder extra = _VisibleItems[_VisibleItems.Count - 1];
                _VisibleItems.RemoveAt(_VisibleItems.Count - 1);
                if (extra.root != null)
                {
                    extra.root.SetParent(null, false);
                    Destroy(extra.root.gameObject);
                }
            }
            for (int i = 0; i < itemsCount; i++)
            {
                TItemViewsHolder vh;
                if (i < _VisibleItems.Count)
                {
                    vh = _VisibleItems[i];
                }
                else
                {
                    vh = CreateViewsHolder(i);
                    if (vh.root == null && _Params is CustomParams.BaseParamsWithPrefab withPrefab) vh.Init(withPrefab.ItemPrefab, _Params.Content, i);
                    if (vh.root == null) throw new InvalidOperationException("OSA: CreateViewsHolder(" + i + ") gave a views holder without a root");
                    _VisibleItems.Add(vh);
                }
                vh.ItemIndex = i;
                vh.root.SetSiblingIndex(i);
                UpdateViewsHolder(vh);
            }
        }

        protected abstract TItemViewsHolder CreateViewsHolder(int itemIndex);

        protected abstract void UpdateViewsHolder(TItemViewsHolder newOrRecycled);
    }
}
