// Stand-in for the Amplitude Unity SDK: an analytics service that takes the calls and keeps nothing.
using System;
using System.Collections.Generic;

public class Amplitude
{
    static Amplitude instance;
    readonly string deviceId = Guid.NewGuid().ToString();

    public static Amplitude Instance => instance ?? (instance = new Amplitude());

    public bool logging { get; set; }

    public void init(string apiKey) { }

    public void logEvent(string eventType, IDictionary<string, object> eventProperties) { }

    public void setUserProperty(string property, string value) { }

    public void setUserId(string userId) { }

    public string getDeviceId() => deviceId;
}
