/*
 * Drives a help screen inside a ScrollGUI. It shows a list of collapsible header lines, each
 * revealing sub-items, and a pages clip that slides in when a sub-item is tapped. Click handlers
 * only change state (LineDetail flags, _isAnim, _nState); Update, while the container is active,
 * animates arrows, fades sub-items, restacks lines and slides the root clip. SetParentGUIScroll
 * must supply the ScrollGUI before Update runs, since layout reads its rect. Accumulated touch
 * drift lets clicks ignore drags, and a rightward swipe closes an open page.
 */
using UnityEngine;
using System.Collections.Generic;

using pumpkin.display;
using pumpkin.events;
using pumpkin.text;

public class HelpBoxGUI : ElementGUI {
	/// <summary>
	/// When false, the constructor hides the last child of lineContainer and stops there, so that
	/// child never enters _lines.
	/// </summary>
	readonly bool IS_BUY_MODE = false;

	ScrollGUI _scrollGUI;
	
	bool _isReact;
	Rect _rect;

	/// <summary>
	/// Update treats frame 1 as the list view; other frames are picked by label when a sub-item is
	/// clicked.
	/// </summary>
	MovieClip _pages;
	MovieClip _lineContainer;

	/// <summary>
	/// Slide progress from 0 to 1, shared by both slide directions.
	/// </summary>
	float _t;
	/// <summary>
	/// 1 while sliding to the pages, -1 while sliding back, 0 when idle.
	/// </summary>
	int _isAnim;
	/// <summary>
	/// 1 while a page is shown and 0 after Close; isOpen reads it.
	/// </summary>
	int _nState;
	/// <summary>
	/// Tracked touch id, or -1 when none; _touchDelta accumulates that touch's movement so clicks
	/// can reject drags.
	/// </summary>
	int _fingerId;
	Vector2 _touchDelta;

	/// <summary>
	/// Minimum rightward drift for a swipe to close a page.
	/// </summary>
	readonly float _REACT_SLIDE_X = 15;
	/// <summary>
	/// Design width of the pages clip; _ResizePages scales the clip so this width fills the scroll
	/// rect.
	/// </summary>
	readonly float _PAGES_WIDTH = 886;

	List<MovieClip> _lines = new List<MovieClip>();

	/// <summary>
	/// Per-line open state kept in each line clip's userData: t runs from 0 to 1 over a toggle, and
	/// isAnim stays true until t reaches 1.
	/// </summary>
	class LineDetail {
		public bool isOpen;
		public bool isAnim;
		public float t;
		public LineDetail(bool isOpen, float t, bool isAnim) {
			this.isOpen = isOpen;
			this.t = t;
			this.isAnim = isAnim;
		}
	}

	public HelpBoxGUI(MovieClip mc, ContainerGUI container) : base(mc, container) {
		mc.stopAll();
		
		_lineContainer = mc.getChildByName<MovieClip>("lineContainer");
		for(int a = 0; a < _lineContainer.numChildren; a++) {
			var mc1 = _lineContainer.getChildByName<MovieClip>("line" + a);
			if (!IS_BUY_MODE && a == _lineContainer.numChildren - 1) {
				mc1.visible = false;
				break;
			}

			if (mc1 != null) {
				var mc0 = mc1.getChildByName<MovieClip>("line");
				
				mc0.buttonMode = true;
				
				mc0.getChildByName<TextField>("label").alpha = 0.7f;
				var label = mc0.getChildByName<TextField>("label");
				// Header 2 gets a smaller font size than the others.
				if (a == 2) {
					FontManager.Set(label, "head" + a, 30);
				} else {
					FontManager.Set(label, "head" + a, 40);
				}
				
				_lines.Add(mc1);
			}
		}

		for(int a = 0; a < _lines.Count; a++) {
			var mc0 = _lines[a].getChildByName<MovieClip>("line");
			// The header's userData is its index in _lines, read back by _Click_Event.
			mc0.userData = a;

			// Starts closed; t is set to 1 below, so Update sees a finished collapse and gives the
			// line a height of 109.
			_lines[a].userData = new LineDetail(false, 0, false);
			for (int b = 0; b < _lines[a].numChildren; b++) {
				var mc3 = _lines[a].getChildByName<MovieClip>("sub" + b);
				if (mc3 != null) {
					mc3.buttonMode = true;
					mc3.userData = a * 10 + b;
					mc3.alpha = 0;
					mc3.visible = false;
					var label = mc3.getChildByName<TextField>("label");
					// The original label y is kept so _Resize can recentre from it without adding
					// offsets on each pass.
					label.userData = label.y;
					label.alpha = 0.7f;
					FontManager.Set(label, string.Format("head_{0}_line_{1}", a, b), 30);
				}
			}
			
			(_lines[a].userData as LineDetail).t = 1;
		}

		// Attaches the mouse listeners through _React.
		active = true;

		_pages = mc.getChildByName<MovieClip>("pages");
		_pages.gotoAndStop(1);
		GUIManager.Add(this);
	}

	/// <summary>
	/// Pressed highlight: the scale3 overlay shows at half alpha until release or leave.
	/// </summary>
	void _DownSub_Event(CEvent e) {
		(e.currentTarget as MovieClip).getChildByName<MovieClip>("scale3").alpha = 0.5f;
	}

	void _UpSub_Event(CEvent e) {
		(e.currentTarget as MovieClip).getChildByName<MovieClip>("scale3").alpha = 0;
	}

	void _LeaveSub_Event(CEvent e) {
		(e.currentTarget as MovieClip).getChildByName<MovieClip>("scale3").alpha = 0;
	}

	void _ClickSub_Event(CEvent e) {
		// Ignored while the container is inactive or when the touch drifted a squared length of 50
		// or more, so drags through the list are not taken as taps.
		if (_container.isActive && _touchDelta.sqrMagnitude < 50) {
			var mc0 = e.currentTarget as MovieClip;
			// Only items faded in past half respond, so taps on a collapsed or mostly faded item
			// do nothing.
			if (mc0.alpha > 0.5f) {
				_ClearAnim();
				
				// Starts the slide toward the pages; _nState 1 lets a later swipe call Close.
				_isAnim = 1;
				_nState = 1;

				// Codes with no case keep the current pages frame but still slide.
				switch((int)mc0.userData) {
					case 0:	_pages.gotoAndStop("geometria_0"); break;
					case 1: _pages.gotoAndStop("geometria_1"); break;
					case 2: _pages.gotoAndStop("geometria_2"); break;

					case 10: _pages.gotoAndStop("alg"); break;
					case 11: _pages.gotoAndStop("pro"); break;
					case 12: _pages.gotoAndStop("log"); break;
					case 13: _pages.gotoAndStop("tri"); break;
					case 14: _pages.gotoAndStop("tab1"); break;
					case 15: _pages.gotoAndStop("tab2"); break;
					case 16: _pages.gotoAndStop("prog"); break;
				}
			}

			// Refits the pages, since their width depends on the frame shown.
			_ResizePages();

			MainScreen._ButtonForUserReact();
		}
	}

	void _Up_Event(CEvent e) {
		(e.currentTarget as MovieClip).getChildByName<MovieClip>("scale3").alpha = 0;
	}

	void _Down_Event(CEvent e) {
		(e.currentTarget as MovieClip).getChildByName<MovieClip>("scale3").alpha = 0.5f;
	}

	void _Leave_Event(CEvent e) {
		(e.currentTarget as MovieClip).getChildByName<MovieClip>("scale3").alpha = 0;
	}

	void _Click_Event(CEvent e) {
		if (_container.isActive && _touchDelta.sqrMagnitude < 50) {
			var a = (int)(e.currentTarget as MovieClip).userData;
			var mc0 = _lines[a].getChildByName<MovieClip>("line");
			var mc1 = mc0.getChildByName<MovieClip>("arrow");

			// Update sets the arrow frames directly, so the clip's own playback stops looping.
			mc1.looping = false;

			var detail = _lines[a].userData as LineDetail;
			// Restarts the toggle from t = 0 in the new direction; Update advances it.
			detail.t = 0;
			detail.isOpen = !detail.isOpen;
			detail.isAnim = true;

			MainScreen._ButtonForUserReact();

			// Header 2 also opens the URL held in App.MARKET_ANDROID.
			if (a == 2) {
				Application.OpenURL(App.MARKET_ANDROID);
			}
		}
	}

	/// <summary>
	/// Fits every line to the scroll rect width: stretches the backgrounds, pins arrows to the
	/// right edge and shrinks sub-item labels that would not fit.
	/// </summary>
	void _Resize() {
		// max is the available width at which sub labels reach full scale; unlisted languages use
		// 10, which keeps scale at 1 for any width over 10.
		float max = 10;
		if (Localization.IsActiveLanguage("Korean")) {
			max = 300;
		} else if (Localization.IsActiveLanguage("Japanese")) {
			max = 300;
		} else if (Localization.IsActiveLanguage("Chinese")) {
			max = 300;
		} else if (Localization.IsActiveLanguage("Russian")) {
			max = 600;
		} else if (Localization.IsActiveLanguage("English")) {
			max = 550;
		} else if(Localization.IsActiveLanguage("French")) {
			max = 550;
		} else if(Localization.IsActiveLanguage("German")) {
			max = 570;
		} else if(Localization.IsActiveLanguage("Italian")) {
			max = 520;
		}

		for(int a = 0; a < _lines.Count; a++) {
			var mc0 = _lines[a].getChildByName<MovieClip>("line");
			var mc1 = mc0.getChildByName<MovieClip>("scale3");
			
			_Resize(mc0.getChildByName<MovieClip>("scale0"), _scrollGUI.rect.width);
			_Resize(mc0.getChildByName<MovieClip>("scale1"), _scrollGUI.rect.width);
			_Resize(mc1, _scrollGUI.rect.width);

			// scale3 is the press highlight, so it is hidden after stretching.
			mc1.alpha = 0;
			
			var mcA = mc0.getChildByName<MovieClip>("arrow");
			mcA.x = _scrollGUI.rect.width - mcA.width - 10;

			mc0.getChildByName<TextField>("label").width = _scrollGUI.rect.width;
			for (int b = 0; b < _lines[a].numChildren; b++) {
				var mc3 = _lines[a].getChildByName<MovieClip>("sub" + b);
				if (mc3 != null) {
					var mc4 = mc3.getChildByName<MovieClip>("scale3");
					_Resize(mc3.getChildByName<MovieClip>("scale0"), _scrollGUI.rect.width);
					_Resize(mc3.getChildByName<MovieClip>("scale1"), _scrollGUI.rect.width);
					_Resize(mc4, _scrollGUI.rect.width);

					mc4.alpha = 0;

					var arrow = mc3.getChildByName<MovieClip>("arrow");
					arrow.x = _scrollGUI.rect.width - arrow.width - 15;

					var label = mc3.getChildByName<TextField>("label");
					
					// Example: English max 550, rect width 500 and arrow width 31 give width 400
					// and scale 400/550 ≈ 0.73; a 700 rect gives 600, which clamps to 1.
					var width = _scrollGUI.rect.width - arrow.width - 69;
					var scale = Mathf.Clamp01(width / max);
					
					// Moves the label down by half the height lost to scaling, plus 2, from the
					// stored y; height/scaleY is the unscaled height.
					label.y = (float)label.userData + label.height / label.scaleY * (1 - scale) / 2 + 2;
					label.scaleX = scale;
					label.scaleY = label.scaleX;
					
					// Dividing by scale keeps the scaled field as wide as the rect.
					label.width = _scrollGUI.rect.width / scale;
				}
			}
		}

		_ResizePages();
	}

	/// <summary>
	/// Places the pages one rect width to the right of the list, so sliding the root clip left by
	/// that width reveals them.
	/// </summary>
	void _ResizePages() {
		_pages.x = _scrollGUI.rect.width;

		// A zero width means the current frame has no content, so scaling is skipped.
		if (_pages.width != 0) {
			// For example, a 443-wide rect gives scale 0.5; the next line then centres the clip in
			// its rect-wide slot.
			_pages.scaleX = _scrollGUI.rect.width / _PAGES_WIDTH;
			_pages.scaleY = _pages.scaleX;
			
			_pages.x = _scrollGUI.rect.width + (_scrollGUI.rect.width - _pages.width) / 2;			
		}
	}

	/// <summary>
	/// Multiplies the current scale so the displayed width becomes width; for example, 200 wide at
	/// scaleX 1 with a target of 500 gives scaleX 2.5. Null is skipped.
	/// </summary>
	void _Resize(DisplayObject mc, float width) {
		if (mc != null) {
			mc.scaleX *= width / mc.width;
		}
	}
	
	public override void Update() {
		if (_container.isActive) {
			// Layout is redone only when the scroll rect changes; _rect caches the last rect.
			if (_rect != _scrollGUI.rect) {
				_rect = _scrollGUI.rect;
				
				_Resize();
			}

			// The scroll size follows whichever view is shown, because SetParentGUIScroll turned
			// on manual sizing.
			if (_pages.currentFrame == 1) {
				_scrollGUI.scrollSize = new Vector2(_lineContainer.width, _lineContainer.height);
			} else {
				_scrollGUI.scrollSize = new Vector2(_pages.width, _pages.height);
			}

			var a1 = 0f;
			for(int a = 0; a < _lines.Count; a++) {
				var detail = _lines[a].userData as LineDetail;
				if (detail.isAnim) {
					// At a rate of 8 per second, a toggle takes about 0.125 s.
					detail.t = Mathf.Clamp01(detail.t + Time.deltaTime * 8);

					var mc0 = _lines[a].getChildByName<MovieClip>("line");
					var mc1 = mc0.getChildByName<MovieClip>("arrow");

					int frame;
					if (detail.isOpen) {
						// Opening plays the arrow forward and closing plays it backward; for
						// example, 9 frames at t 0.5 gives frame 5.
						frame = (int)((mc1.totalFrames - 1) * detail.t) + 1;
					} else {
						frame = (int)((mc1.totalFrames - 1) * (1 - detail.t)) + 1;
					}

					mc1.setFrame(frame);
					
					detail.isAnim = detail.t < 1;

					for(int b = 0; b < _lines[a].numChildren; b++) {
						var mc3 = _lines[a].getChildByName<MovieClip>("sub" + b);
						if (mc3 != null) {
							if (detail.isOpen) {
								mc3.alpha = detail.t;
								
								// Sub-items are shown when opening starts and hidden only once
								// closing ends, so they can fade in both directions.
								if (!mc3.visible) {
									mc3.visible = true;
								}
							} else {
								mc3.alpha = 1 - detail.t;
								
								if (!detail.isAnim) {
									mc3.visible = false;
								}
							}
						}
					}
				}
				
				// Lines are restacked every frame; a1 is the running top of the next line.
				_lines[a].y = a1;
				
				var detail1 = _lines[a].userData as LineDetail;
				if (detail1.isOpen) {
					// A line takes 109 plus a share of its extra height: t while opening, 1 - t
					// while closing. A settled closed line (t = 1) therefore takes 109.
					a1 += 109 + (_lines[a].height - 109) * detail1.t;
				} else {
					a1 += 109 + (_lines[a].height - 109) * (1 - detail1.t);
				}
			}

			// Slide to the pages: the root moves from 0 to minus one rect width, and the list is
			// hidden once the slide finishes.
			if (_isAnim == 1) {
				_t = Mathf.Clamp01(_t + Time.deltaTime * 8);

				mc.x = -_scrollGUI.rect.width * _t;

				if (!(_t < 1)) {
					_isAnim = 0;

					_SetLineActive(false);
				}
			} else if (_isAnim == -1) {
				_t = Mathf.Clamp01(_t + Time.deltaTime * 8);

				mc.x = -_scrollGUI.rect.width * (1 - _t);

				_SetLineActive(true);

				if (!(_t < 1)) {
					_isAnim = 0;
					
					_pages.setFrame(0);
				}
			}

			_Update();
		}
	}

	/// <summary>
	/// Visibility is written only when it changes.
	/// </summary>
	void _SetLineActive(bool isActive) {
		if (isActive != _lineContainer.visible) {
			_lineContainer.visible = isActive;
		}
	}

	/// <summary>
	/// Resets touch tracking and slide progress before a new slide starts.
	/// </summary>
	void _ClearAnim() {
		_fingerId = -1;
		_touchDelta = Vector2.zero;
		
		_isAnim = 0;
		_t = 0;
	}

	public void _Update() {
		// Touches are tracked only while targetPage is 2.
		if (targetPage == 2) {
			var touches = GUIManager.inst.touches;
			foreach(var touch in touches) {
				switch(touch.phase) {
					case TouchPhase.Began: {
						// Only the first finger down is followed until it lifts.
						if (_fingerId == -1) {
							_fingerId = touch.fingerId;
							_touchDelta = Vector2.zero;
						}
					}
					break;
					
					case TouchPhase.Ended:
					case TouchPhase.Canceled: {
						if (_fingerId == touch.fingerId) {
							if (_nState == 1) {
								// Closes only when a page is open and the drift is mainly
								// horizontal and rightward beyond 15; for example, (20, 5) closes,
								// while (20, 30) and (-40, 0) do not.
								if (Mathf.Abs(_touchDelta.x) > Mathf.Abs(_touchDelta.y) && _touchDelta.x > _REACT_SLIDE_X) {
									Close();
								}
							}
							
							_fingerId = -1;
						}
					}
					break;
					
					case TouchPhase.Moved: {
						if (_fingerId == touch.fingerId) {
							_touchDelta.x = _touchDelta.x + touch.deltaPosition.x;
							// Vertical movement adds its absolute value, so up-and-down jitter
							// still counts against a horizontal swipe.
							_touchDelta.y = _touchDelta.y + Mathf.Abs(touch.deltaPosition.y);
						}
					}
					break;
				}
			}
		}
	}

	/// <summary>
	/// True from a sub-item click until Close.
	/// </summary>
	public bool isOpen {
		get {
			return _nState != 0;
		}
	}

	/// <summary>
	/// Set by the caller; only the value 2 enables swipe tracking in _Update.
	/// </summary>
	public int targetPage;

	/// <summary>
	/// Starts the reverse slide and moves the vertical scroll back to the top; targetScroll gets
	/// the same value so both agree.
	/// </summary>
	public void Close() {
		_isAnim = -1;

		_t = 0;

		_nState = 0;

		_scrollGUI.scroll = new Vector2(_scrollGUI.scroll.x, _scrollGUI.rect.y + _scrollGUI.borderClip.y);
		_scrollGUI.targetScroll = _scrollGUI.scroll;
	}

	/// <summary>
	/// Acts only when the state flips. Turning on adds header and sub-item listeners, each checked
	/// first so none is added twice; turning off removes the click listeners.
	/// </summary>
	protected void _React(bool val) {
		if (_isReact != val) {
			_isReact = val;

			if (val) {
				foreach (MovieClip mc0 in _lines) {
					var mc1 = mc0.getChildByName<MovieClip>("line");
					if (!mc1.hasEventListener(MouseEvent.CLICK)) {
						mc1.addEventListener(MouseEvent.CLICK, _Click_Event);
					}
					
					if (!mc1.hasEventListener(MouseEvent.MOUSE_DOWN)) {
						mc1.addEventListener(MouseEvent.MOUSE_DOWN, _Down_Event);
					}
					
					if (!mc1.hasEventListener(MouseEvent.MOUSE_UP)) {
						mc1.addEventListener(MouseEvent.MOUSE_UP, _Up_Event);
					}
					
					if (!mc1.hasEventListener(MouseEvent.MOUSE_LEAVE)) {
						mc1.addEventListener(MouseEvent.MOUSE_LEAVE, _Leave_Event);
					}

					for (int a = 0; a < mc0.numChildren; a++) {
						var mc3 = mc0.getChildByName<MovieClip>("sub" + a);
						if (mc3 != null) {
							if (!mc3.hasEventListener(MouseEvent.CLICK)) {
								mc3.addEventListener(MouseEvent.CLICK, _ClickSub_Event);
							}
							
							if (!mc3.hasEventListener(MouseEvent.MOUSE_DOWN)) {
								mc3.addEventListener(MouseEvent.MOUSE_DOWN, _DownSub_Event);
							}
							
							if (!mc3.hasEventListener(MouseEvent.MOUSE_UP)) {
								mc3.addEventListener(MouseEvent.MOUSE_UP, _UpSub_Event);
							}
							
							if (!mc3.hasEventListener(MouseEvent.MOUSE_LEAVE)) {
								mc3.addEventListener(MouseEvent.MOUSE_LEAVE, _LeaveSub_Event);
							}
						}
					}					
				}
			} else {
				foreach (MovieClip mc in _lines) {
					var mc0 = mc.getChildByName<MovieClip>("line");
					if (mc0.hasEventListener(MouseEvent.CLICK)) {
						mc0.removeEventListener(MouseEvent.CLICK, _Click_Event);
					}

					for (int a = 0; a < mc.numChildren; a++) {
						var mc3 = mc.getChildByName<MovieClip>("sub" + a);
						if (mc3 != null && mc3.hasEventListener(MouseEvent.CLICK)) {
							mc3.removeEventListener(MouseEvent.CLICK, _ClickSub_Event);
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Detaches the click listeners and undoes the constructor's GUIManager.Add.
	/// </summary>
	public override void Dispose() {
		base.Dispose();

		_React(false);
		
		GUIManager.Remove(this);
	}

	/// <summary>
	/// Adds the root clip to the scroller, lets Update set the scroll size and hides arrows 0 to 3;
	/// Update and _Resize read _scrollGUI.
	/// </summary>
	public void SetParentGUIScroll(ScrollGUI scrollGUI) {
		_scrollGUI = scrollGUI;
		_scrollGUI.rootChild.addChild(mc);
		
		_scrollGUI.isManualScrollSize = true;
		for(int a = 0; a < 4; a++) {
			_scrollGUI.SetArrow(a, false);
		}
	}

	/// <summary>
	/// Reports whether listeners are attached; setting it goes through _React.
	/// </summary>
	public bool active {
		get {
			return _isReact;
		}
		set {
			_React(value);
		}
	}
}
