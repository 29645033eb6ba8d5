/*
 * Passes log messages to Unity's Debug.Log unchanged.
 */
using UnityEngine;

namespace Common
{
    public static class Debugger
    {
        public static void Log(object message)
        {
            Debug.Log(message);
        }
    }
}
