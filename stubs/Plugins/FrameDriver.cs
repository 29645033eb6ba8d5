// Shared by the plug-in replacements: the hidden GameObject whose Update does a plug-in's per-frame work.
using System;
using UnityEngine;

namespace Plugins
{
    internal sealed class FrameDriver : MonoBehaviour
    {
        private Action tick;

        public static FrameDriver Create(string name, Action tick)
        {
            var go = new GameObject(name);
            DontDestroyOnLoad(go);
            var driver = go.AddComponent<FrameDriver>();
            driver.tick = tick;
            return driver;
        }

        public static void Run(Action callback)
        {
            try
            {
                callback();
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
        }

        private void Update()
        {
            tick();
        }
    }
}
