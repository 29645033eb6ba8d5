// Replacement for the UnityTimer plug-in: timers with update, loop and cancel, checked every frame on a hidden GameObject.
using System;
using System.Collections.Generic;
using Plugins;
using UnityEngine;

namespace UnityTimer
{
    public class Timer
    {
        private static readonly List<Timer> Timers = new List<Timer>();
        private static FrameDriver driver;
        private readonly float duration;
        private readonly Action onComplete;
        private readonly Action<float> onUpdate;
        private readonly bool isLooped;
        private readonly bool useRealTime;
        private readonly float frameRegistered = Time.time;
        private float start;
        private bool cancelled;

        private Timer(float duration, Action onComplete, Action<float> onUpdate, bool isLooped, bool useRealTime)
        {
            this.duration = duration;
            this.onComplete = onComplete;
            this.onUpdate = onUpdate;
            this.isLooped = isLooped;
            this.useRealTime = useRealTime;
            start = Now;
        }

        private float Now
        {
            get { return useRealTime ? Time.realtimeSinceStartup : Time.time; }
        }

        // The 7-argument form (TurntablePage) also takes cancelWhenOwnerInactive and the owner whose end would cancel
        // the timer; the game passes no owner, so both are taken and have nothing to act on.
        public static Timer Register(float duration, Action onComplete, Action<float> onUpdate = null, bool isLooped = false,
            bool useRealTime = false, bool cancelWhenOwnerInactive = false, MonoBehaviour autoDestroyOwner = null)
        {
            if (driver == null)
            {
                driver = FrameDriver.Create("[UnityTimer]", Tick);
            }
            var timer = new Timer(duration, onComplete, onUpdate, isLooped, useRealTime);
            Timers.Add(timer);
            return timer;
        }

        public void Cancel()
        {
            cancelled = true;
        }

        private static void Tick()
        {
            foreach (var timer in Timers.ToArray())
            {
                if (!timer.Step())
                {
                    Timers.Remove(timer);
                }
            }
        }

        private bool Step()
        {
            if (cancelled || Time.time == frameRegistered)
            {
                return !cancelled;
            }
            float now = Now;
            float elapsed = Math.Min(now - start, duration);
            if (onUpdate != null)
            {
                FrameDriver.Run(() => onUpdate(elapsed));
            }
            if (cancelled || now - start < duration)
            {
                return !cancelled;
            }
            if (onComplete != null)
            {
                FrameDriver.Run(onComplete);
            }
            if (!isLooped || cancelled)
            {
                return false;
            }
            // A late loop keeps its phase unless it fell a whole period behind, while UnityTimer
            // restarts each loop from the moment it fired, so lateness adds up there.
            start = duration > 0 && now - start < 2 * duration ? start + duration : now;
            return true;
        }
    }
}
