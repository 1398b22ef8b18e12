/*
 * Gives static access to single scene objects. Each is looked up with FindObjectOfType on first
 * use and cached in a field of the one Reference instance, which is itself found the same way. A
 * cached object that has since been destroyed is looked up again.
 */
using UnityEngine;

using System;
using System.Xml.Serialization;

public class Reference : MonoBehaviour
{
	static Reference	_inst;
	MessageManager		_mess;
	AudioManager		_sound;
	GUIManager			_gui;
	SharedManager		_shared;
	Camera				_camera;
	App					_app;
	AdsManager			_ads;

	
	public static AdsManager ads
	{
		get { return _TryReturn(ref inst._ads); }
	}
	public static GUIManager gui
	{
		get { return _TryReturn(ref inst._gui); }
	}
	public static MessageManager mess
	{
		get { return _TryReturn(ref inst._mess); }
	}
	public static AudioManager sound
	{
		get { return _TryReturn(ref inst._sound); }
	}
	public static SharedManager shared
	{
		get { return _TryReturn(ref inst._shared); }
	}
	public static Camera camera
	{
		get { return _TryReturn(ref inst._camera); }
	}
	public static App app
	{
		get { return _TryReturn(ref inst._app); }
	}

	protected static Reference inst
	{
		get { return (_inst==null) ? _TryReturn(ref _inst) : _inst; }
	}

	static T _Get<T>()
	{
		return (T)((object)FindObjectOfType(typeof(T)));
	}

	static T _TryReturn<T>(ref T val)
	{
		// The val.Equals(null) check catches destroyed Unity objects, whose reference is still
		// non-null.
		if(val == null || val.Equals(null))
			val = _Get<T>();
		return val;
	}

}
