// Stand-in for the ad SDK (GroMore/ABU): what every stand-in ad shares, a filled ad at a fixed price.
using System;
using UnityEngine;
using UnityTimer;

namespace FenvaDex.Union
{
    internal static class AdStandIn
    {
        public const string Ecpm = "12.50";
        public const string RitId = "stand-in-rit";
        public const ABUAdnType Platform = ABUAdnType.ABUAdnPangle;

        // A load answers after 0.3 s
        public static void Load(string what, ABUAdUnit unit, Action loaded)
        {
            Debug.Log("[AD] load " + what + " " + unit.CodeId);
            Timer.Register(0.3f, loaded);
        }

        // A show answers on the next frames and closes after 1 s, as a watched ad does
        public static void Show(string what, Action shown, Action closed)
        {
            Debug.Log("[AD] show " + what);
            Timer.Register(0.1f, shown);
            Timer.Register(1f, closed);
        }
    }
}
