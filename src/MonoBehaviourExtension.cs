/*
 * Empty top of the chain; subclasses inherit timers, touch callbacks and component caching.
 */
using UnityEngine;

public class MonoBehaviourExtension : MonoBehaviourInput
{
}//class
