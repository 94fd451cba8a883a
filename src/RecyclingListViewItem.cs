/*
 * Lets a list row remember its owning RecyclingListView and current row, and caches its
 * RectTransform.
 */
using UnityEngine;
[RequireComponent(typeof(RectTransform))]
public class RecyclingListViewItem : MonoBehaviour
{
    private RecyclingListView parentList;
    private int currentRow;
    public RecyclingListView ParentList { get { return parentList; } }
    public int CurrentRow { get { return currentRow; } }
    private RectTransform rectTransform;
    public RectTransform RectTransform
    {
        get
        {
            // The lazy lookup covers access before Awake has run, for example on an inactive
            // object.
            if (rectTransform == null) rectTransform = GetComponent<RectTransform>();
            return rectTransform;
        }
    }

    void Awake()
    {
        rectTransform = GetComponent<RectTransform>();
    }
    /// <summary>
    /// Each call overwrites both fields.
    /// </summary>
    public void NotifyCurrentAssignment(RecyclingListView v, int row)
    {
        parentList = v;
        currentRow = row;
    }
}
