/*
 * Pairs a GameObject instance with a float time, and is serializable so Unity can store and show
 * it in the inspector.
 */
using System;
using UnityEngine;

[Serializable]
public class PoolTimeObject{

	public GameObject instance;
	public float time;
	
}
