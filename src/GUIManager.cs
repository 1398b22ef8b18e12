/*
 * Drives a UniSWF stage. It builds a root MovieClip that holds every registered page and scrolls
 * that root toward the current page's position each frame. It also watches MovieClips played over
 * a frame range until they reach their end frame. OnAwake stores the static instance, scales the
 * stage to the screen and adds each component named in pages. AddPage and the other static methods
 * go through _inst, so they need OnAwake to have run first. Changing state activates the new page
 * and deactivates the old one, and the new page gets focus once the scroll arrives.
 */
using UnityEngine;
using System.Collections.Generic;
using pumpkin.swf;
using pumpkin.display;
using pumpkin.events;
using pumpkin.text;
using pumpkin.utils;

public class GUIManager : MonoBehaviourExtension
{
	/// <summary>
	/// Layout resolution. The scale maps its width to the screen width; for example, a
	/// 1024-pixel-wide screen gives a scale of 0.5.
	/// </summary>
	public static readonly Vector2 TARGET_RESOLUTION_SWF = new Vector2(2048, 1536);
	public static readonly string PATH_FLASH = "Flash/";
	
	/// <summary>
	/// Smoothing time passed to SmoothDamp when scrolling between pages.
	/// </summary>
	public float           timeScrollPage;
	/// <summary>
	/// Component type names added to this GameObject in OnAwake.
	/// </summary>
	public string[]        pages;

	protected static GUIManager _inst;
	protected Stage            _stage;
	protected MovieClip        _root;
	protected float            _scale;
	protected Vector2          _velocity;
	protected Vector2          _position;

	/// <summary>
	/// Pages keyed by name, filled by AddPage and emptied by RemovePage.
	/// </summary>
	protected Dictionary<string,PageGUI> _pages = new Dictionary<string, PageGUI>();
	protected List<ElementGUI> _updateElement = new List<ElementGUI>();

	/// <summary>
	/// _state names the selected page. _stateTemp names the page that last got focus, and it
	/// differs from _state while the scroll is still moving.
	/// </summary>
	protected string           _state = string.Empty;
	protected string           _stateTemp = string.Empty;
	/// <summary>
	/// Clips playing a frame range, keyed by clip, so a clip has at most one range running at a
	/// time.
	/// </summary>
	protected Dictionary<MovieClip, ListPlayDetail>
		_listPlay = new Dictionary<MovieClip, ListPlayDetail>();

	protected void OnAwake()
	{
		_inst = this;
		
		MovieClipOverlayCameraBehaviour.overlayCameraName = "___Sys/CameraUniSWF";
		MovieClipOverlayCameraBehaviour.instance.stageScale = new Vector2(scale, scale);
		// The scale setter also pushes the value to the overlay camera's stageScale.
		scale = Screen.width / TARGET_RESOLUTION_SWF.x;
		_stage = MovieClipOverlayCameraBehaviour.instance.stage;
		
		_root = new MovieClip();
		_root.setFrame(1);
		_stage.addChild(_root);
		
		for(int i=0; i<pages.Length; i++)
			_ActivatePage(pages[i]);
	}

	protected void OnUpdate()
	{
		for(int i=0; i<_updateElement.Count; i++)
			_updateElement[i].Update();

		_SetPositionCamera(timeScrollPage);
		_UpdateUniSwf();
	}

	protected void _UpdateUniSwf()
	{
		// - Update StopPlay
		
		List<ListPlayDetail> removes = new List<ListPlayDetail>();

		// Removals are collected first because _EndAnim changes _listPlay, and a Dictionary can't
		// be modified while it is being enumerated.
		foreach(var lpo in _listPlay)
		{
			MovieClip mc = lpo.Value.mc;
			switch(lpo.Value.type)
			{
				// - Stop play
				case 0:
				{
					int endFrame = (int)lpo.Value.endFrame;
					// Ends a range once the clip reaches endFrame or has been taken off the stage
					// or out of its parent.
					if(mc.currentFrame >= endFrame
						|| mc.stage == null || mc.parent == null)
					{
						removes.Add(lpo.Value);
					}
					break;		
				}
			}
		}
		
		if(removes.Count > 0)
			for(int r=0; r<removes.Count; r++)
				_EndAnim(removes[r]);
	}

	void _EndAnim(ListPlayDetail lpo)
	{
		// BreakPlay runs before the delegate, so the callback can start a new PlayFromTo on the
		// same clip.
		BreakPlay(lpo.mc);
		if(lpo.completeDelegate != null)
			lpo.completeDelegate(lpo.mc);
	}

	/** Play the animation clip between the specified frames.
	 * @param mc
	 * @param from start function is _START/_CURRENT/Label/Frame
	 * @param to end function is _END,_CURRENT/Label/Frame
	 * @param include Include the end frame
	 * @catch ArgumentException from or to has wrong arguments.
	 */	
	public void PlayFromTo(MovieClip mc, object from, object to, bool include=false)
	{
		PlayFromTo(mc, from, to, null, include);
	}

	/** Play the animation clip between the specified frames.
	 * @param mc
	 * @param from start function is _START/_CURRENT/Label/Frame
	 * @param to end function is _END,_CURRENT/Label/Frame
	 * @param completeDelegate After completing delegate 
	 * @param include Include the end frame
	 * @catch ArgumentException from or to has wrong arguments.
	 */	
	public void PlayFromTo(MovieClip mc, object from, object to, System.Action<MovieClip> completeDelegate, bool include=false)
	{
		// A clip that already has a running range is ignored, and the new delegate never runs.
		if(!_listPlay.ContainsKey(mc))
		{
			int start = 0;
			int end = 0;

			if(from is string)
			{
				string fuc = from as string;
				switch(fuc)
				{
					// _START is frame 1; any other string except _CURRENT is treated as a frame
					// label.
					case "_START":
						start = 1;
						break;
					case "_CURRENT":
						start = mc.currentFrame;
						break;
					default:
						start = mc.getFrameLabel(fuc);
						break;
				}
			}
			else if(from is int)
			{
				start = (int)from;
			}
			else
			{
				throw new System.ArgumentException();
			}

			if(to is string)
			{
				string fuc = to as string;
				switch(fuc)
				{
					case "_END":
						end = mc.getTotalFrames();
						break;
					case "_CURRENT":
						end = mc.currentFrame;
						break;
					default:
						end = mc.getFrameLabel(fuc);
						break;
				}
			}
			else if(to is int)
			{
				end = (int)to;
			}
			else
			{
				throw new System.ArgumentException();
			}

			// Without include, the range stops one frame early; for example, from 1 to 10 plays up
			// to frame 9.
			if(!include) end--;

			// An empty or reversed range jumps to start and completes at once.
			if(start >= end)
			{
				mc.gotoAndStop(start);
				if(completeDelegate != null)
					completeDelegate(mc);
				return;
			}

			// A clip off the stage jumps to the end frame but stays registered. The next
			// _UpdateUniSwf sees its null stage, ends the range and calls the delegate.
			if(mc.stage == null)
			{
				mc.gotoAndStop(end);
				_listPlay.Add(mc, new ListPlayDetail(mc, start, end, completeDelegate));
				return;
			}
			
			if(start < end)
			{
				_listPlay.Add(mc, new ListPlayDetail(mc, start, end, completeDelegate));
				mc.gotoAndPlay(start);
			}
			else
			{
				mc.gotoAndStop(start);
				if(completeDelegate != null)
					completeDelegate(mc);
			}
		}
	}

	/** Break playing swf animation
	 * @param mc
	 */	
	public void BreakPlay(MovieClip mc)
	{
		// Stops the clip only if a range is running; the completion delegate is not called.
		if(_listPlay.ContainsKey(mc))
		{
			_listPlay.Remove(mc);
			mc.stop();
		}
	}
	
	/** is play movieclip
	 * @param mc Refernece movieclip
	 * @return Return is play value.
	 */	
	public bool IsPlay(MovieClip mc)
	{
		return _listPlay.ContainsKey(mc);
	}

	void _SetPositionCamera(float factor)
	{
		PageGUI page;
		if(_pages.TryGetValue(_state, out page))
		{
			Vector2 tos = position;
			// SmoothDamp keeps each axis's velocity in _velocity between frames.
			tos.x = Mathf.SmoothDamp(tos.x, page.position.x, ref _velocity.x,  factor);
			tos.y = Mathf.SmoothDamp(tos.y, page.position.y, ref _velocity.y,  factor);
			
			// Snaps to the target within 2 units so that position can equal it exactly and focus
			// can fire.
			if(Mathf.Abs(tos.x - page.position.x) <= 2) tos.x = page.position.x;
			if(Mathf.Abs(tos.y - page.position.y) <= 2) tos.y = page.position.y;
			
			position = tos;
			
			// Focus is given once per state change, after the scroll arrives.
			if(_stateTemp != _state && position == page.position)
			{
				_InFocusPage();
				_stateTemp = _state;
			}
		}
	}

	void _InFocusPage()
	{
		if(!string.IsNullOrEmpty(_state))
			_pages[_state].OnFocus();
	}

	void _ChangePage(string last)
	{
		// The new page is activated before the old one is deactivated.
		if(!string.IsNullOrEmpty(_state))
			_pages[_state].OnActivePage();
		
		if(!string.IsNullOrEmpty(last))
			_pages[last].OnDectivePage();
	}

	public static void AddPage(PageGUI gui)
	{
		_inst._root.addChild(gui.root.mc);
		_inst._pages.Add(gui.name, gui);
	}

	public static void RemovePage(PageGUI gui)
	{
		_inst._root.removeChild(gui.root.mc);
		_inst._pages.Remove(gui.name);
	}

	PageGUI _ActivatePage(string name)
	{
		return (PageGUI)gameObject.AddComponent(name);
	}

	public static void Add(ElementGUI gui)
	{
		_inst._updateElement.Add(gui);
	}
	
	public static void Remove(ElementGUI gui)
	{
		_inst._updateElement.Remove(gui);
	}

	public float scale {
		get { return _scale; }
		set { 
			_scale = value;
			MovieClipOverlayCameraBehaviour.instance.stageScale = new Vector2(_scale, _scale);
		}
	}
	
	/** Get ScreenWidth per _scale.
	 */
	public float width {
		// Screen size in stage units; for example, a 1024-wide screen at scale 0.5 gives 2048.
		get { return Screen.width / _scale; }
	}

	/** Get ScreenHeight per _scale.
	 */
	public float height {
		get { return Screen.height / _scale; }
	}

	public string state {
		get { return _state; }
		set 
		{
			// Setting the current name again does nothing.
			if(_state != value)
			{
				string last = _state;
				_state = value;
				_ChangePage(last);
			}
		}
	}
	
	public Stage stage {
		get { return _stage; }
	}
	
	/** Set/Get position
	 */
	public Vector2 position {
		// Position is the root offset negated, so moving the view right shifts the root left.
		get { return new Vector2(-_root.x, -_root.y); }
		set {
			_root.x = -value.x;
			_root.y = -value.y;
		}
	}
	
	public static GUIManager inst {
		get { return _inst; }
	}
}
