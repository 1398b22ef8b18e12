/*
 * Owns a MovieClip and the GUI elements built on its children, and hands itself to GUIManager on
 * construction and on Dispose. Elements are created by reflection from a type and a clip, then
 * kept in _elements. Adding by path resolves a slash-separated chain of child names. If that clip
 * is not there yet, the request is queued, and each Update retries it until the clip appears. Then
 * the element is created and the callback runs. With isPages set, the frames of the clip serve as
 * pages.
 */
using System;
using System.Collections.Generic;
using pumpkin.display;
using pumpkin.swf;
using pumpkin.events;
using System.Xml.XPath;
using pumpkin.text;

public class ContainerGUI : ElementGUI
{ 
	
	//--DEFINE------------------------------------//
	//DEFINE 	: VARIABLE : STRUCT : START

	protected struct LateAddDetail
	{
		public string path;
		public Type type;
		public Action<ElementGUI> completeDelegate;
	}

	//DEFINE 	: VARIABLE : STRUCT : END

	// //DEFINE	: VARIABLE : SETTING : START
	public bool isPages = false;
	//DEFINE 	: VARIABLE : SETTING : END

	// //DEFINE 	: VARIABLE : PRIVATE/PROTECTED : START
	protected List<LateAddDetail> _listToAdd = new List<LateAddDetail>();
	// //DEFINE 	: VARIABLE : PRIVATE/PROTECTED : END

	//DEFINE	: VARIABLE  : START
	public bool isActive = true;

	//DEFINE 	: VARIABLE : END

	// //DEFINE	: VARIABLE : READONLY : START

	private List<ElementGUI> _elements = new List<ElementGUI>();
	// //DEFINE : VARIABLE : READONLY : END

	public ContainerGUI( MovieClip mc )
	{
		_mc = mc;
		GUIManager.Add(this);
	}

	public override void Dispose()
	{
		// _container is null here since the constructor used the parameterless base, so
		// base.Dispose only detaches mc from its parent before GUIManager.Remove.
		base.Dispose();
		GUIManager.Remove(this);
	}

	// //METHOD:PUBLIC : ADD/REMOVE : START
	
	public T Add<T>( MovieClip mc ) where T  : ElementGUI
	{
		return (T)CreateGUI(typeof( T ) , mc );
	}

	public void Add<T>( string path , Action<ElementGUI> completeDelegate ) where T : ElementGUI
	{
		// A null result means some segment of the path is not on the display list yet; the request
		// then waits in _listToAdd for Update.
		MovieClip mc= GET<MovieClip>(path);
		if(mc == null)
		{
			LateAddDetail lad = new LateAddDetail{ path = path , type = typeof( T ) , completeDelegate = completeDelegate };		
			_listToAdd.Add( lad );
		}
		else
		{
			ElementGUI element = CreateGUI(typeof( T ) , mc );
			if(completeDelegate != null)completeDelegate(element);
		}
	}

	public void Remove( ElementGUI gui )
	{
		RemoveElement(gui);
		// Dispose calls RemoveElement again through _container; that second List.Remove finds
		// nothing and returns false.
		gui.Dispose();
	}

	// //METHOD:PUBLIC : ADD/REMOVE : END

	// //METHOD:PUBLIC : CONTROLLERT LIST OF ELEMENTGUI ; 

	public ElementGUI CreateGUI( Type type ,  MovieClip mc )
	{
		// The type needs a public constructor taking (MovieClip, ContainerGUI); otherwise
		// Activator throws MissingMethodException.
		ElementGUI element = (ElementGUI)Activator.CreateInstance(type , mc ,this);
		_elements.Add(element);
		return element;
	}

	public void RemoveElement( ElementGUI gui )
	{
		_elements.Remove(gui);
	}

	public ElementGUI GetElement( string name )
	{
		return _elements.Find( x => x.name == name );
	}

	public ElementGUI[] GetElements()
	{
		return _elements.ToArray();
	}

	// //METHOD:PUBLIC : CONTROLLERT LIST OF ELEMENTGUI ; 

	public T GET<T>( string path ) where T : DisplayObject
	{
		// The cast throws if the object found is not a T; a null result casts to null.
		return (T)_GET(mc , path );	
	}

	public T GET<T>(DisplayObject dob , string path ) where T : DisplayObject
	{
		return (T)_GET(dob , path );	
	}

	private DisplayObject _GET( DisplayObject dob , string name )
	{	
		// For "panel/ok" the loop takes the child named "panel" of dob, then that child's child
		// "ok"; once a lookup returns null, the rest are skipped and null is returned.
		string[] names = name.Split("/".ToCharArray());
		DisplayObject displayObject = dob;
		for(int i= 0; i < names.Length ; i++)
		{
			if(displayObject != null)displayObject = displayObject.getChildByName(names[i]);
		}
		return displayObject;
	}

	public override void Update()
	{
		for( int i=0 ; i < _listToAdd.Count ; ++i )
		{
			MovieClip mc = GET<MovieClip>(_listToAdd[i].path);
			if( mc != null )
			{
				LateAddDetail detail = _listToAdd[i];
				// RemoveAt(i--) steps the index back so the item that shifts into slot i is
				// checked next.
				_listToAdd.RemoveAt( i-- );
				ElementGUI element = CreateGUI(detail.type , mc );
				if(detail.completeDelegate != null) detail.completeDelegate(element);
			}
		}
	}

	public int page
	{
		get
		{
			return isPages == true ? mc.currentFrame : 0;
		}
		set
		{
			if(isPages == true) mc.setFrame(value);
		}

	}

	public int pageTotal
	{
		get
		{
			return isPages == true ? mc.totalFrames : 0;
		}
	}

}
