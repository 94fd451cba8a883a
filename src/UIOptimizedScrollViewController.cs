/*
 * Shows an item's extra details in two description windows at once, the normal panel and the
 * toolbar, and tracks which optimized scroll view is on screen. A tap calls onTapShowMoreInfo,
 * which opens both windows and starts a coroutine. The coroutine takes the text from a per-path
 * cache or fetches JSON from the remote API. setDescription then writes the text into the shared
 * _description field, and loadDescription copies it to both labels.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using ScrollviewJSON;

/// <summary>
/// Add on script for highlight and toolbar that need to refer to 2 different 
/// description windows. Also handles async calls for additional descriptions.
/// </summary>
public class UIOptimizedScrollViewController : MonoBehaviour
{
    /// <summary>
    /// Assigned only in Start, so it stays null until this object's first frame runs.
    /// </summary>
    public static UIOptimizedScrollViewController instance;

    //setup for transferring information to the render content window
    //description for normal inventory panel
    public GameObject moreInfoWindow;
    public GameObject moreInfoToolbarWindow;
    public TextMeshProUGUI inventoryDescriptionText;
    public TextMeshProUGUI inventoryDescriptionToolbarText;
    public RectTransform inventoryDescriptionContainer;
    public RectTransform inventoryDescriptionToolbarContainer;

    /// <summary>
    /// This pair is only read here. Callers must update both after building a new scroll view, or
    /// the name check keeps comparing against the old one.
    /// </summary>
    public GameObject currentActiveOptimizedScrollView;
    public string currentScrollViewName;

    private readonly string baseDnDURL = "https://www.dnd5eapi.co";
    /// <summary>
    /// Keyed by the relative path as passed in, not the full URL, so the same path always hits the
    /// same entry.
    /// </summary>
    private Dictionary<string, string> _loadedAPIDescriptions = new Dictionary<string, string>();
    /// <summary>
    /// Written by setDescription or a cache lookup just before each loadDescription call, which
    /// reads it.
    /// </summary>
    private string _description;

    // Start is called before the first frame update
    void Start()
    {
        instance = this;
    }

    /// <summary>destroy the currently active scroll view when a different one is selected.</summary>
    /// <param name="activeScrollView">active selected scroll view</param>
    public bool isActiveOptimizedScrollView(string activeScrollView)
    {
        // If the current name is "Spells" and the request is "Armor", the old view is destroyed
        // and false is returned. A matching name returns true and destroys nothing.
        if (currentScrollViewName != activeScrollView)
        {
            if (currentActiveOptimizedScrollView != null)
            {
                Destroy(currentActiveOptimizedScrollView);
            }
            return false;
        }

        return true;
    }

    public void onTapShowMoreInfo(string apiLink)
    {
        moreInfoWindow.SetActive(true);
        moreInfoToolbarWindow.SetActive(true);
        // Both windows show at once. On a cache hit the text fills in within this same call,
        // before the first yield. Otherwise it fills in after the request completes.
        StartCoroutine(gettingMoreInfo(apiLink));
    }

    private IEnumerator gettingMoreInfo(string url)
    {
        if (_loadedAPIDescriptions.ContainsKey(url))
        {
            _description = _loadedAPIDescriptions[url];
            loadDescription();
            yield break;
        }

        // The base has no trailing slash, so url must start with '/'.
        string getDnDURL = baseDnDURL + url;
        UnityWebRequest dndInfoRequest = UnityWebRequest.Get(getDnDURL);
        yield return dndInfoRequest.SendWebRequest();

        // Check for errors.
        if (dndInfoRequest.isNetworkError || dndInfoRequest.isHttpError)
        {
            Debug.Log(dndInfoRequest.error);
            yield break;
        }

        var jsonResponse = JSON.Parse(dndInfoRequest.downloadHandler.text);

        setDescription(jsonResponse);
        // Cached only after a successful parse, so later taps on the same path skip the network.
        _loadedAPIDescriptions[url] = _description;
        loadDescription();
    }

    private void loadDescription()
    {
        inventoryDescriptionText.text = _description;
        inventoryDescriptionToolbarText.text = _description;
        //manually call layout group to adjust size of content
        LayoutRebuilder.ForceRebuildLayoutImmediate(inventoryDescriptionContainer.GetComponent<RectTransform>());
        LayoutRebuilder.ForceRebuildLayoutImmediate(inventoryDescriptionToolbarContainer.GetComponent<RectTransform>());
    }

    /// <summary>
    /// helper function to check for description existence and construct description from partial responses
    /// </summary>
    /// <param name="dndItem"></param>
    private void setDescription(JSONNode dndItem)
    {
        // Cleared first so the previous item's fields don't carry over.
        _description = "";

        if (dndItem["weight"] != null)
        {
            _description += "weight: " + dndItem["weight"] + "\n";
        }
        if (dndItem["cost"] != null)
        {
            // Quantity and unit are joined with no space, so quantity 10 with unit gp gives "cost:
            // 10gp".
            _description += "cost: " + dndItem["cost"]["quantity"].ToString() + dndItem["cost"]["unit"] + "\n";
        }
        if (dndItem["duration"] != null)
        {
            _description += "duration: " + dndItem["duration"] + "\n";
        }
        if (dndItem["casting_time"] != null)
        {
            _description += "casting time: " + dndItem["casting_time"] + "\n";
        }
        if (dndItem["damage"]["damage_dice"] != null)
        {
            _description += "damage: " + dndItem["damage"]["damage_dice"] + "\n";
        }
        if (dndItem["damage"]["damage_type"]["index"] != null)
        {
            _description += "damage type: " + dndItem["damage"]["damage_type"]["index"] + "\n";
        }
        if (dndItem["armor_class"]["base"] != null)
        {
            _description += "armor: " + dndItem["armor_class"]["base"] + "\n";
        }
        if (dndItem["armor_class"]["dex_bonus"] != null)
        {
            _description += "dex bonus: " + dndItem["armor_class"]["dex_bonus"] + "\n";
        }
        if (dndItem["armor_class"]["max_bonus"] != null)
        {
            _description += "max bonus: " + dndItem["armor_class"]["max_bonus"] + "\n";
        }
        string properties = "";
        if (dndItem["properties"] != null)
        {
            // Each property's name goes on its own line, and a blank line follows the block.
            for (int i = 0; i < dndItem["properties"].Count; i++)
            {
                properties += dndItem["properties"][i]["name"] + "\n";
            }
            _description += "properties:\n" + properties + "\n";
        }
        if (dndItem["desc"] != null)
        {
            // Description entries are joined with no separator between them.
            for (int i = 0; i < dndItem["desc"].Count; i++)
            {
                if(dndItem["desc"] != null)
                {
                    _description = _description + dndItem["desc"][i];
                }
            }
        }
    }
}
