/*
 * Drives a CarouselViewInstructions. Half a second after Start it selects startIndex. Each index
 * the carousel reports goes through Select. Select stores the index in currentIndex and calls
 * SelectIndex with true.
 */
using UnityEngine;
using FM;

public class ExampleScriptInstructions : MonoBehaviour
{
    [SerializeField]
    private CarouselViewInstructions carouselView;
    public int startIndex = 0;
    public int currentIndex;
    void Start()
    {
        // Invoke finds SelectFirstCard by its string name, so renaming that method silently stops
        // the first selection.
        Invoke("SelectFirstCard", 0.5f);
        carouselView.AddOnItemSelectedListener(index =>
        {
            Select(index);
            Debug.Log("Selected: " + index);
        });
    }

    void SelectFirstCard()
    {
        Select(startIndex);
    }

    public void SelectItem()
    {
        Debug.Log("Selected Index: " + carouselView.GetCurrentItem());
        // Unlike Select, this reads the index back from the carousel instead of setting it first.
        currentIndex = carouselView.GetCurrentItem();
    }

    public void ScrollNext()
    {
        carouselView.Next();
    }

    public void GoToSecondCard()
    {
        carouselView.SelectIndex(1, true);
    }

    public void ScrollPrevious()
    {
        carouselView.Previous();
    }

    public void Select(int index)
    {
        currentIndex = index;
        carouselView.SelectIndex(index, true);
    }
}
