/*
 * Starts the scene in landscape, then after one second restores auto-rotation and loads the Main
 * scene.
 */
using UnityEngine;

public class ConfigScene : MonoBehaviour
{
	private void Awake()
	{
		Screen.orientation = ScreenOrientation.LandscapeRight;
	}

	private void Start()
	{
		base.Invoke("_Rotate", 1f);
	}

	private void _Rotate()
	{
		Screen.orientation = ScreenOrientation.AutoRotation;
		Application.LoadLevel("Main");
	}
}
