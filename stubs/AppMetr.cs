// Stand-in for the AppMetr analytics SDK and its server: what the SDK would send is printed and
// kept, in order, in Server, which is what the server holds. Commands from the server arrive
// through AppMetrCommandListener.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class AppMetr
{
    public static readonly List<KeyValuePair<string, Dictionary<string, object>>> Server = new List<KeyValuePair<string, Dictionary<string, object>>>();

    public static void Setup(string token, Action onReady) { onReady(); }

    public static void AttachProperties() { Send("attachProperties", new Dictionary<string, object>()); }

    public static void TrackSession() { Send("trackSession", new Dictionary<string, object>()); }

    public static void TrackEvent(string eventName, Dictionary<string, object> properties) { Send(eventName, properties); }

    public static void TrackOptions(Dictionary<string, object> properties, string commandId) { Send("trackOptions " + commandId, properties); }

    internal static void Reset() { Server.Clear(); }

    private static void Send(string action, Dictionary<string, object> properties)
    {
        Server.Add(new KeyValuePair<string, Dictionary<string, object>>(action, new Dictionary<string, object>(properties)));
        Debug.Log("AppMetr " + action + " {" + string.Join(", ", properties.Select(p => p.Key + ": " + p.Value)) + "}");
    }
}

public class AppMetrCommandListener : MonoBehaviour
{
    public static event Action<string> OnCommand;

    internal static void Reset() { OnCommand = null; }

    /// <summary>The server's command arrives here, by message to the listener's object.</summary>
    private void OnAppMetrCommand(string json)
    {
        if (OnCommand != null)
            OnCommand(json);
    }
}
