// Stand-in for the Branch deep-link SDK: initSession answers, on the player loop's thread, with the link
// parameters of the setting STUB_DEEP_LINK (a query string such as "c=ABCD"), none by default.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

public static class Branch
{
    static readonly Dictionary<string, string> requestMetadata = new Dictionary<string, string>();

    // Calls back once, in a next frame, with the link that opened the app; error is null.
    public static void initSession(Action<BranchUniversalObject, BranchLinkProperties, string> callback)
    {
        var linkProperties = new BranchLinkProperties();
        foreach (var p in Parse(Environment.GetEnvironmentVariable("STUB_DEEP_LINK"))) linkProperties.controlParams[p.Key] = p.Value;
        PlayerLoop.Post(() => callback?.Invoke(new BranchUniversalObject(), linkProperties, null));
    }

    // Kept with the session; nothing is sent.
    public static void setRequestMetadata(string key, string value)
    {
        if (key != null) requestMetadata[key] = value;
    }

    // "c=ABCD&x=1", with or without a leading address and "?".
    static IEnumerable<KeyValuePair<string, string>> Parse(string link)
    {
        if (string.IsNullOrWhiteSpace(link)) yield break;
        link = link.Trim();
        int question = link.IndexOf('?');
        if (question >= 0) link = link.Substring(question + 1);
        foreach (string pair in link.Split('&'))
        {
            if (pair.Length == 0) continue;
            int eq = pair.IndexOf('=');
            string key = eq < 0 ? pair : pair.Substring(0, eq);
            string value = eq < 0 ? "" : pair.Substring(eq + 1);
            yield return new KeyValuePair<string, string>(Uri.UnescapeDataString(key.Replace('+', ' ')), Uri.UnescapeDataString(value.Replace('+', ' ')));
        }
    }
}

// The content a link points at; the stand-in's links carry only their parameters, so it holds nothing.
public class BranchUniversalObject
{
    public string ToJsonString() => "{}";
}

// The link's parameters.
public class BranchLinkProperties
{
    public Dictionary<string, string> controlParams = new Dictionary<string, string>();

    public string ToJsonString() => JsonConvert.SerializeObject(new Dictionary<string, object> { { "controlParams", controlParams } });
}
