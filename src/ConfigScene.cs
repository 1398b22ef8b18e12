using System.Runtime.CompilerServices;
using UnityEngine;

public class ConfigScene : MonoBehaviour
{
	private void Awake()
	{
		UnityEngine.Screen.orientation = ScreenOrientation.LandscapeRight;
	}

	private void Start()
	{
		base.Invoke("_Rotate", 1f);
	}

	private void _Rotate()
	{
		UnityEngine.Screen.orientation = ScreenOrientation.AutoRotation;
		Application.LoadLevel("Main");
	}
}
