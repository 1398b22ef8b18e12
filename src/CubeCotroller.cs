/*
 * Swings the object along x by up to distance while rocking it around y and z, driven by a phase
 * wrapped to stay within one turn.
 */
using UnityEngine;

public class CubeCotroller : MonoBehaviour
{
	private float _f;
	public float distance = 10f;
	public float speed = 1f;

	protected void Update ()
	{
		_f += speed * Time.deltaTime;

		if(_f > Mathf.PI * 2)
		{
			_f -= Mathf.PI * 2;
		}

		Vector3 pos = transform.position;
		pos.x = Mathf.Sin(_f) * distance;
		transform.position = pos;

		Vector3 rot = transform.rotation.eulerAngles;
		rot.y = Mathf.Sin(_f) * 180;
		rot.z = Mathf.Cos(_f) * 180;
		transform.rotation = Quaternion.Euler(rot);
	}
}
