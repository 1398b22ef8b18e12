/*
 * Scales the object uniformly by factor divided by screen height: 768 / 1536 gives 0.5.
 */
using UnityEngine;

public class AutoScaling : MonoBehaviourExtension
{
	public float factor;

	protected void OnUpdate ()
	{
		var scale = factor / Screen.height;
		transform.localScale = new Vector3 (scale, scale, scale);
	}
}
