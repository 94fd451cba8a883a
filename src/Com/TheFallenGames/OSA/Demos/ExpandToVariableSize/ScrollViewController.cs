/*
 * Downloads a spell list from a public web API when the object awakes, and exposes itself through
 * a static instance. The coroutine fills two parallel lists, so the name at index i of
 * characterFeatures matches the description at index i of characterDescriptions. The lists stay
 * empty until the request finishes, which is frames after Awake.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using ScrollviewJSON;
using Com.TheFallenGames.OSA.Demos.Simple;
using Com.TheFallenGames.OSA.Demos.ExpandToVariableSize;

namespace Com.TheFallenGames.OSA.Demos.ExpandToVariableSize
{
public class ScrollViewController : MonoBehaviour
{

    private readonly string baseDnDURL = "https://www.dnd5eapi.co";

    public List<string> characterFeatures = new List<string>();
    public List<string> characterDescriptions = new List<string>();

    public static ScrollViewController instance;
    public ExpandItemToVariableSizeExample expandItemToVariableSizeExample;
    public ExpandItemToVariableSizeSceneEntry expandItemToVariableSizeSceneEntry;
    public SimpleSceneEntry simpleSceneEntry;

    void Awake()
    {
        instance = this;

        StartCoroutine(gettingClassLevels());

        Invoke("delay", 1f);
    }

    void delay()
    {
    }

    IEnumerator gettingClassLevels()
    {
        //////////////////////////////////////
        // DND API ///////////////////////////
        //////////////////////////////////////
        
        string dndInfoURL = "https://api.open5e.com/spells/";
        UnityWebRequest dndInfoRequest = UnityWebRequest.Get(dndInfoURL);
        // The coroutine resumes here only after the response arrives, then parses the body as
        // JSON.
        yield return dndInfoRequest.SendWebRequest();

        JSONNode dndInfo = JSON.Parse(dndInfoRequest.downloadHandler.text);
        Debug.Log("dndInfo: " + dndInfo["results"].Count.ToString());

        // Each element of the "results" array adds one name and one description, which keeps the
        // two lists the same length.
        for (int i = 0; i < dndInfo["results"].Count; i++)
        {
            characterFeatures.Add((string)dndInfo["results"][i]["name"]);
            characterDescriptions.Add((string)dndInfo["results"][i]["desc"]);
        }


    }

}
}
