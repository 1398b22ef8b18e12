/*
 * Routes Unity's Awake, Start and Update first through virtual _X_Event hooks for the base
 * classes, then to any OnAwake, OnStart or OnUpdate method the runtime type declares, found by
 * reflection in Awake and kept as delegates.
 */
using System;
using System.Reflection;
using UnityEngine;

public class MonoBehaviourSplit : MonoBehaviour
{
    private Action _OnAwake;
    private Action _OnStart;
    private Action _OnUpdate;

    private Action _GetAction(string name)
    {
        // GetMethod throws AmbiguousMatchException if the name is overloaded. CreateDelegate
        // throws unless the method takes no arguments and returns void.
        var method = GetType().GetMethod(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
        if (method != null) {
            return (Action)Delegate.CreateDelegate(typeof(Action), this, method);
        }
        return null;
    }
    
    void Awake()
    {
        _OnAwake    = _GetAction("OnAwake");
        _OnStart    = _GetAction("OnStart");
        _OnUpdate   = _GetAction("OnUpdate");
        
        _Awake_Event();
        if (_OnAwake != null) {
            _OnAwake();
        }
    }
    
    void Start()
    {
        _Start_Event();
        if (_OnStart != null) {
            _OnStart();
        }
    }
    
    void Update()
    {
        _Update_Event();
        if (_OnUpdate != null) {
            _OnUpdate();
        }
    }
    
    protected virtual void _Awake_Event()
    {
    }
    
    protected virtual void _Start_Event()
    {
    }
    
    protected virtual void _Update_Event()
    {
    }
}
