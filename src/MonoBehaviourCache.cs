/*
 * Caches component lookups on a MonoBehaviour. Each property keeps the first non-null result of
 * the inherited Unity accessor. GetComponent<T> keeps found components in a list that it scans
 * before asking Unity. These members hide the inherited ones rather than override them, so code
 * that holds the object through a base type such as MonoBehaviour calls Unity's versions and skips
 * the cache.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class MonoBehaviourCache : MonoBehaviourSplit
{
    private Transform _transform;
    private Rigidbody _rigidbody;
    private GameObject _gameObject;
    private Collider _collider;
    private AudioSource _audio;
    private Camera _camera;
    private Renderer _renderer;
    private Animation _animation;
    /// <summary>
    /// Grows by one entry for each component that a GetComponent&lt;T&gt; miss finds; nothing in
    /// this class removes entries.
    /// </summary>
    private List<Component> _componentCache = new List<Component>();
    
    public new Transform transform
    {
        get {
            // Unity's overloaded == treats a destroyed object as null, so a destroyed or absent
            // component is looked up again on every access instead of being cached as null.
            if (_transform == null) {
                _transform = base.transform;
            }
            return _transform;
        }
    }
    
    public new GameObject gameObject
    {
        get {
            if (_gameObject == null) {
                _gameObject = base.gameObject;
            }
            return _gameObject;
        }
    }
    
    public new Rigidbody rigidbody
    {
        get {
            if (_rigidbody == null) {
                _rigidbody = base.rigidbody;
            }
            return _rigidbody;
        }
    }
    
    public new Collider collider
    {
        get {
            if (_collider == null) {
                _collider = base.collider;
            }
            return _collider;
        }
    }
    
    public new AudioSource audio
    {
        get {
            if (_audio == null) {
                _audio = base.audio;
            }
            return _audio;
        }
    }
    
    public new Camera camera
    {
        get {
            if (_camera == null) {
                _camera = base.camera;
            }
            return _camera;
        }
    }
    
    public new Renderer renderer
    {
        get {
            if (_renderer == null) {
                _renderer = base.renderer;
            }
            return _renderer;
        }
    }
    
    public new Animation animation
    {
        get {
            if (_animation == null) {
                _animation = base.animation;
            }
            return _animation;
        }
    }
    
    public new T GetComponent<T>()where T : Component
    {
        Type tpe = typeof(T);
        for (int i = 0; i < _componentCache.Count; i++) {
            // IsInstanceOfType lets a cached subclass answer a base-type request: a cached
            // BoxCollider is returned for GetComponent<Collider>(). The first matching entry wins.
            if (tpe.IsInstanceOfType(_componentCache[i])) {
                return (T)_componentCache[i];
            }
        }
        Component c = base.GetComponent<T>();
        // Only found components are cached, so asking for a type the object lacks queries Unity on
        // every call.
        if (c != null) {
            _componentCache.Add(c);
        }
        return base.GetComponent<T>();
    }
}
