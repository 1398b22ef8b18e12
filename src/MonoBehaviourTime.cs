/*
 * Runs delayed callbacks from the update loop. LateCall and GapCall queue a CallDetail that holds
 * a countdown. Each _Update_Event fires and removes the entries whose countdown has gone below
 * zero. It lowers the rest either by Unity's scaled frame time or by this class's own
 * stopwatch-measured deltaTime.
 */
using UnityEngine;
using System;
using System.Diagnostics;
using System.Collections.Generic;

public class MonoBehaviourTime : MonoBehaviourCache
{
    private float _deltaTime;
    private List<CallDetail> _timers = new List<CallDetail>();
    private Stopwatch _watch = new Stopwatch();
    
    public void GapCall(Action callback)
    {
        // A zero countdown is not below zero, so this callback fires on the second update after
        // the call at the earliest, never on the first.
        _LateCall(0, callback, null, false);
    }
    
    public void LateCall(float time, Action callback)
    {
        _LateCall(time, callback, null, true);
    }
    
    public void LateCall(float time, Action<object> callback, object userData)
    {
        _LateCall(time, callback, userData, true);
    }
    
    public void LateCall(float time, Action callback, bool useTimeScale)
    {
        _LateCall(time, callback, null, useTimeScale);
    }
    
    public void LateCall(float time, Action<object> callback, object userData, bool useTimeScale)
    {
        _LateCall(time, callback, userData, useTimeScale);
    }
    
    protected void _LateCall(float time, Delegate callback, object userData, bool useTimeScale)
    {
        _timers.Add(new CallDetail(time, callback, userData, useTimeScale));
    }
    
    public void BreakLateCall()
    {
        _timers.Clear();
    }
    
    public void BreakLateCall(Action callback)
    {
        _BreakLateCall(callback);
    }
    
    public void BreakLateCall(Action<object> callback)
    {
        _BreakLateCall(callback);
    }
    
    private void _BreakLateCall(Delegate callback)
    {
        for (int i = 0; i < _timers.Count; i++) {
            Delegate d = _timers[i].callback;
            // Delegate equality matches the same method on the same target, and only the first
            // such pending call is removed.
            if (d == callback) {
                _timers.RemoveAt(i);
                return;
            }
        }
    }
    
    public float deltaTime {
        get {
            return _deltaTime;
        }
    }
    
    protected override void _Update_Event()
    {
        base._Update_Event();
        // Counts whole milliseconds since the end of the previous update, so it is 0 on the first
        // update, before the stopwatch has ever started.
        _deltaTime = _watch.ElapsedMilliseconds / 1000f;
        // Count is read on every pass, so a call queued from inside a callback is checked and
        // counted down in this same loop.
        for (int i = 0; i < _timers.Count; i++) {
            if (_timers[i].time < 0) {
                object obj = _timers[i].callback;
                object userData = _timers[i].userData;
                // Taken out before the call, which may break other timers or all of them.
                _timers.RemoveAt(i--);
                if (obj is Action) {
                    ((Action)obj)();
                } else {
                    ((Action<object>)obj)(userData);
                }
            } else {
                // Example: LateCall(0.5, cb) with 0.2 s frames counts 0.5, 0.3, 0.1, -0.1 and
                // fires on the fourth update.
                _timers[i].time -= _timers[i].useTimeScale ? Time.deltaTime : deltaTime;
            }
        }
        _watch.Reset();
        _watch.Start();
    }
    
    private class CallDetail
    {
        public float time;
        public object userData;
        public Delegate callback;
        public bool useTimeScale;
        
        public CallDetail(float time, Delegate callback, object userData, bool useTimeScale)
        {
            this.time = time;
            this.userData = userData;
            this.callback = callback;
            this.useTimeScale = useTimeScale;
        }
    }
}
