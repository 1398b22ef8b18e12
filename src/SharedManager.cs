/*
 * An empty MonoBehaviour, adding no fields, messages or behaviour of its own.
 */
using UnityEngine;

public class SharedManager : MonoBehaviour
{
}
