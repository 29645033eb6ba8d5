// Stand-in for the UMeng analytics SDK: records each event name in Events and prints it.
using System.Collections.Generic;
using UnityEngine;

namespace UMeng
{
    public static class Analytics
    {
        public static readonly List<string> Events = new List<string>();

        public static void Event(string eventId)
        {
            Events.Add(eventId);
            Debug.Log("[UMeng] event " + eventId);
        }
    }
}
