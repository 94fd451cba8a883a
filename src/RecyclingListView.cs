using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A vertical list of RowCount rows that makes only as many items from ChildPrefab as fit in its
/// view, plus one. When the list scrolls, an item whose row has left the view is moved to the row
/// coming in and filled again through ItemCallback.
/// </summary>
[RequireComponent(typeof(ScrollRect))]
public class RecyclingListView : MonoBehaviour
{
    public RecyclingListViewItem ChildPrefab;

    /// <summary>
    /// Fills an item with the data of a row; called each time an item is given a row.
    /// </summary>
    public Action<RecyclingListViewItem, int> ItemCallback;

    private ScrollRect scrollRect;
    private readonly List<RecyclingListViewItem> items = new List<RecyclingListViewItem>();
    private int rowCount;

    /// <summary>
    /// Setting it sizes the content for that many rows and fills every shown row again, so set
    /// ItemCallback first.
    /// </summary>
    public int RowCount
    {
        get { return rowCount; }
        set
        {
            rowCount = Mathf.Max(0, value);
            initIfNeeded();
            reorganiseContent();
        }
    }

    void Awake()
    {
        initIfNeeded();
    }

    /// <summary>
    /// Empties the list and removes its items.
    /// </summary>
    public virtual void Clear()
    {
        RowCount = 0;
    }

    private void initIfNeeded()
    {
        if (scrollRect != null)
        {
            return;
        }
        scrollRect = GetComponent<ScrollRect>();
        scrollRect.onValueChanged.AddListener(onScrollChanged);
    }

    private void onScrollChanged(Vector2 normalizedPosition)
    {
        updateRows(false);
    }

    private float rowHeight()
    {
        // One pixel at least, so an unsized prefab still gives a finite number of rows.
        return Mathf.Max(1f, ChildPrefab.RectTransform.rect.height);
    }

    private float viewportHeight()
    {
        RectTransform viewport = scrollRect.viewport != null ? scrollRect.viewport : (RectTransform)scrollRect.transform;
        return viewport.rect.height;
    }

    /// <summary>
    /// Sizes the content for the rows, makes or removes items so there are enough for the view,
    /// and fills each one anew.
    /// </summary>
    private void reorganiseContent()
    {
        RectTransform content = scrollRect.content;
        content.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, rowCount * rowHeight());

        int itemsNeeded = Mathf.Min(rowCount, Mathf.CeilToInt(viewportHeight() / rowHeight()) + 1);

        while (items.Count > itemsNeeded)
        {
            RecyclingListViewItem extra = items[items.Count - 1];
            items.RemoveAt(items.Count - 1);
            Destroy(extra.gameObject);
        }
        while (items.Count < itemsNeeded)
        {
            RecyclingListViewItem item = Instantiate(ChildPrefab, content);
            item.gameObject.SetActive(true);
            items.Add(item);
        }

        updateRows(true);
    }

    /// <summary>
    /// Row r is always shown by item r % items.Count, so scrolling by one row moves one item. An
    /// item is filled again when its row changes, or always when forced.
    /// </summary>
    private void updateRows(bool force)
    {
        if (items.Count == 0)
        {
            return;
        }

        float height = rowHeight();
        float scrollableHeight = Mathf.Max(0f, rowCount * height - viewportHeight());
        float scrolledDown = (1f - scrollRect.verticalNormalizedPosition) * scrollableHeight;
        int firstRow = Mathf.Clamp(Mathf.FloorToInt(scrolledDown / height), 0, rowCount - items.Count);

        for (int row = firstRow; row < firstRow + items.Count; row++)
        {
            RecyclingListViewItem item = items[row % items.Count];
            if (!force && item.ParentList == this && item.CurrentRow == row)
            {
                continue;
            }

            RectTransform rect = item.RectTransform;
            rect.anchorMin = new Vector2(0f, 1f);
            rect.anchorMax = new Vector2(1f, 1f);
            rect.pivot = new Vector2(0.5f, 1f);
            rect.sizeDelta = new Vector2(0f, height);
            rect.anchoredPosition = new Vector2(0f, -row * height);

            item.NotifyCurrentAssignment(this, row);
            if (ItemCallback != null)
            {
                ItemCallback(item, row);
            }
        }
    }
}
