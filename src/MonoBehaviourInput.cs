/*
 * Tracks touches each frame and dispatches them to overridable callbacks. On every update it
 * records, for each finger id below 12, how far the touch moved since the previous frame. The
 * touches property returns copies of Input.touches with deltaPosition replaced by that measured
 * movement. Only touches whose OnTouch_Began returns ADD_WATCH join a watch list. Later phases
 * reach the callbacks only for watched ids, and Ended, Canceled or a REMOVE_WATCH reply drops the
 * id again.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Reflection;

public class MonoBehaviourInput : MonoBehaviourTime
{
    public enum ReturnTouchState
    {
        NOTHING, ADD_WATCH,REMOVE_WATCH, 
    }
    
    /// <summary>
    /// Touch has no setters, so its private fields are reached through reflection. These handles
    /// are resolved once, and GetField yields null if Touch has no field of that name.
    /// </summary>
    static FieldInfo _m_FingerId = _GetField("m_FingerId");
    static FieldInfo _m_Position = _GetField("m_Position");
    static FieldInfo _m_PositionDelta = _GetField("m_PositionDelta");
    static FieldInfo _m_TimeDelta = _GetField("m_TimeDelta");
    static FieldInfo _m_TapCount = _GetField("m_TapCount");
    static FieldInfo _m_Phase = _GetField("m_Phase");
    
    private List<int> _touchIds = new List<int>();
    /// <summary>
    /// Indexed by fingerId, so only ids 0 to 11 get tracked deltas; higher ids keep Unity's own
    /// deltaPosition.
    /// </summary>
    private Vector2[] _touchsLast = new Vector2[12];
    private Vector2[] _touchsDelta = new Vector2[12];
    
    static FieldInfo _GetField(string name)
    {
        return typeof(Touch).GetField(name, BindingFlags.Instance|BindingFlags.NonPublic);
    }
    
    static Touch _NewTouch(int fingerId, Vector2 position, Vector2 positionDelta, float timeDelta, int tapCount, TouchPhase phase)
    {
        // Touch is a struct, so it is boxed. FieldInfo.SetValue then changes the boxed copy, which
        // is unboxed into the result.
        object obj = new Touch();
        _m_FingerId.SetValue(obj, fingerId);
        _m_Position.SetValue(obj, position);
        _m_PositionDelta.SetValue(obj, positionDelta);
        _m_TimeDelta.SetValue(obj, timeDelta);
        _m_TapCount.SetValue(obj, tapCount);
        _m_Phase.SetValue(obj, phase);
        
        return (Touch)obj;
    }
    
    protected virtual ReturnTouchState OnTouch_Began(Touch t)
    {
        return ReturnTouchState.NOTHING;
    }
    
    protected virtual ReturnTouchState OnTouch_Moved(Touch t)
    {
        return ReturnTouchState.NOTHING;
    }
    
    protected virtual ReturnTouchState OnTouch_Stationary(Touch t)
    {
        return ReturnTouchState.NOTHING;
    }
    
    protected virtual void OnTouch_Canceled(Touch t)
    {
    }
    
    protected virtual void OnTouch_Ended(Touch t)
    {
    }
    
    protected virtual ReturnTouchState OnTouch_Exists(Touch t)
    {
        return ReturnTouchState.NOTHING;
    }
    
    protected virtual void OnTouch_Finish(Touch t)
    {}
    
    public new Touch[] touches {
        get {
            Touch[] buff = new Touch[Input.touches.Length];
            for (int i = 0; i < buff.Length; i++) {
                buff[i] = Input.touches[i];
                int fingerId = buff[i].fingerId;
                if (fingerId < _touchsDelta.Length) {
                    // Same boxing step as _NewTouch: passing buff[i] straight to SetValue would
                    // box a temporary copy and leave buff[i] unchanged.
                    object obj = buff[i];
                    _m_PositionDelta.SetValue(obj, _touchsDelta[fingerId]);
                    buff[i] = (Touch)obj;
                }
            }
            return buff;
        }
    }
    
    public bool isWatchTouch {
        get {
            return _touchIds.Count > 0;
        }
    }
    
    public Touch GetTouch(int fingerId)
    {
        // touches is rebuilt on each access. This throws ArgumentException when no current touch
        // has fingerId, so call IsTouch first if the finger may be absent.
        for (int i = 0; i < touches.Length; i++) {
            if (touches[i].fingerId == fingerId) {
                return touches[i];
            }
        }
        throw new System.ArgumentException(string.Format("Don't find finger ID: {0}, touches.Length: {1}", fingerId, touches.Length));
    }
    
    public bool IsTouch(int fingerId)
    {
        for (int i = 0; i < touches.Length; i++) {
            if (touches[i].fingerId == fingerId) {
                return true;
            }
        }
        return false;
    }
    
    protected override void _Update_Event()
    {
        // Base runs first, so MonoBehaviourTime's pending calls fire before any touch callback in
        // the same frame.
        base._Update_Event();
        for (int i = 0; i < Input.touches.Length; i++) {
            int fingerId = Input.touches[i].fingerId;
            if (fingerId < _touchsDelta.Length) {
                // Example: a stored last position of (100,50) and a current position of (110,45)
                // give a delta of (10,-5).
                _touchsDelta[fingerId] = Input.touches[i].position - _touchsLast[fingerId];
                _touchsLast[fingerId] = Input.touches[i].position;
            }
        }
        _TouchCheck();
    }
    
    private void _TouchCheck()
    {
        foreach (Touch t in touches) {
            switch (t.phase) {
                case TouchPhase.Began:
                    // Only the ADD_WATCH reply matters here. Any other reply leaves the touch
                    // unwatched, and it gets no further callbacks.
                    if (OnTouch_Began(t) == ReturnTouchState.ADD_WATCH) {
                        _touchIds.Add(t.fingerId);
                    }
                    if (t.fingerId < _touchsDelta.Length) {
                        // Resets tracking so that the next frame's delta is measured from where
                        // this touch began, not from an earlier touch with the same id.
                        _touchsDelta[t.fingerId] = Vector2.zero;
                        _touchsLast[t.fingerId] = t.position;
                    }
                    break;
                case TouchPhase.Moved:
                    if (_touchIds.Contains(t.fingerId)) {
                        // The non-short-circuit | calls both OnTouch_Moved and OnTouch_Exists
                        // every time. If either returns REMOVE_WATCH the touch is unwatched, and
                        // no OnTouch_Finish is sent in that case.
                        if (OnTouch_Moved(t) == ReturnTouchState.REMOVE_WATCH | OnTouch_Exists(t) == ReturnTouchState.REMOVE_WATCH) {
                            _touchIds.Remove(t.fingerId);
                        }
                    }
                    break;
                case TouchPhase.Stationary:
                    if (_touchIds.Contains(t.fingerId)) {
                        if (OnTouch_Stationary(t) == ReturnTouchState.REMOVE_WATCH | OnTouch_Exists(t) == ReturnTouchState.REMOVE_WATCH) {
                            _touchIds.Remove(t.fingerId);
                        }
                    }
                    break;
                case TouchPhase.Canceled:
                    if (_touchIds.Contains(t.fingerId)) {
                        OnTouch_Canceled(t);
                        OnTouch_Finish(t);
                        _touchIds.Remove(t.fingerId);
                    }
                    break;
                case TouchPhase.Ended:
                    if (_touchIds.Contains(t.fingerId)) {
                        OnTouch_Ended(t);
                        OnTouch_Finish(t);
                        _touchIds.Remove(t.fingerId);
                    }
                    break;
            }
        }
    }
}
