/*
 * Shows an on-screen frames-per-second button that reloads the current scene when pressed. Update
 * measures frame time from Environment.TickCount and every half second publishes the mean of the
 * per-frame rates; frames of 10 ms and 30 ms average to about 66.
 */
using System;
using UnityEngine;

public class FpsCounter : MonoBehaviour
{
	private int _fps;

	private int _tempTime;

	private float _deltaTime;

	private double _accum;

	private uint _frames;

	private float _timeleft;

	private float _updateInterval = 0.5f;

	public int fps
	{
		get
		{
			return this._fps;
		}
	}

	protected void Start()
	{
		this._timeleft = this._updateInterval;
		this._frames = 0u;
		this._accum = 0.0;
		this._tempTime = Environment.TickCount;
	}

	protected void Update()
	{
		try
		{
			this._deltaTime = (Environment.TickCount - this._tempTime) / 1000f;
			this._timeleft -= this._deltaTime;
			// The clamp stops a frame in which the millisecond tick did not advance from dividing
			// by zero; such a frame counts as 1000 fps.
			this._accum += 1f / Mathf.Clamp(this._deltaTime, 0.001f, float.PositiveInfinity);
			this._frames += 1u;
			this._tempTime = Environment.TickCount;
			if (this._timeleft <= 0.0)
			{
				this._fps = (int)(this._accum / this._frames);
				this._timeleft = this._updateInterval;
				this._accum = 0.0;
				this._frames = 0u;
			}
		}
		catch (Exception ex)
		{
			this._accum = 0.0;
			this._frames = 0u;
			MonoBehaviour.print(ex.Message);
		}
	}

	protected void OnGUI()
	{
		if (GUI.Button(new Rect(10f, Screen.height - 40, 80f, 30f), "fps: " + this.fps))
		{
			Application.LoadLevel(Application.loadedLevel);
		}
	}
}
