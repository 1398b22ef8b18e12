/*
 * Base for GUI wrappers around a MovieClip and an optional owning container. It handles position
 * in parent-local coordinates, converts that position to and from world space, and looks up
 * children by path.
 */
using System;
using UnityEngine;
using pumpkin.display;

public class ElementGUI : IDisposable
{
	public string name;
	public object userData = null;

	protected MovieClip _mc;
	protected ContainerGUI _container;

	public ElementGUI()
	{
		
	} 

	public ElementGUI( MovieClip mc )  : this( mc , null  )
	{
	}

	public ElementGUI( MovieClip mc , ContainerGUI container )
	{
		_mc = mc;
		_container = container;
	}

	public T FIND<T>( string path ) where T : DisplayObject
	{
		return _container.GET<T>(mc , path );		
	}

	public Vector2 position
	{
		get
		{
			return new Vector2( _mc.x , _mc.y );
		}
		set
		{
			mc.x = value.x;
			mc.y = value.y;
		}
	}

	public Vector2 positionWorld
	{
		get
		{
			Vector2 pos = LocalToGlobal(mc);
			// Scales by Reference.gui.scale and flips y against Screen.height, since y grows
			// downward in the display tree and upward in Unity screen space.
			Vector3 vec = Reference.camera.ScreenToWorldPoint(new Vector2( pos.x * Reference.gui.scale , Screen.height - pos.y * Reference.gui.scale ));
			return vec;
		}
		set
		{
			Vector2 diff = LocalToGlobal(mc) - position;
			Vector3 vec = Reference.camera.WorldToScreenPoint(value);
			// Subtracting diff, the summed offset of the parents, turns the screen point back into
			// a position local to the parent.
			position = new Vector2(vec.x  , Screen.height - vec.y)/Reference.gui.scale - diff;
			
		}
	}

	public Vector2 LocalToGlobal( DisplayObject dobj )
	{
		Vector2 val = Vector2.zero;
		DisplayObject	obj = dobj;
		while( obj != null )
		{
			// Only x and y offsets are summed, so parent scale and rotation are ignored; a clip at
			// (10,5) inside one at (100,50) with no further parents gives (110,55).
			val.x += obj.x;
			val.y += obj.y;
			obj = obj.parent;
		}

		return val;
	}

	public MovieClip mc
	{
		get
		{
			return _mc;
		}
	}
			

	public virtual void Dispose()
	{
		if( _container != null ) _container.RemoveElement(this);
		 if( mc.parent != null ) mc.parent.removeChild(mc);
	}

	public virtual void Update()
	{

	}
}
