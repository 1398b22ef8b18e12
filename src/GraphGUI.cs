/*
 * Draws a pannable, zoomable graph inside a nine-slice background: grid lines with numeric axis
 * labels, plus marker clips for points stored in one layer per grid level. Each Update reads
 * touches: one finger drags, and two fingers pan and pinch-zoom around their midpoint. Drags move
 * targetScroll, which SmoothDamp eases into scroll while timeScroll is positive. The scroll offset
 * is held as the shared position of three child clips under the "front" clip, holding the grid
 * lines, the labels and the points. Changing scale repositions every point and picks a grid level,
 * which also selects the visible point layer; it then flags the grid pools to be resized on the
 * next _Update.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using pumpkin.swf;
using pumpkin.display;
using pumpkin.events;
using pumpkin.text;
using UnityEngine;

public class GraphGUI : ElementGUI
{
	/// <summary>
	/// A point in graph units and its marker clip; pos is kept so the clip can be placed again
	/// whenever scale changes.
	/// </summary>
	public struct PointDetail
	{
		public Vector2 pos;
		public MovieClip mc;
	}
	
	public string pageName;

	public float timeScroll;
	public float step;
	/// <summary>
	/// Scroll limit in graph units on each side of the centred position; ScrollClamp multiplies it
	/// by scale.
	/// </summary>
	public float SCROLL_MAX = 90;
	
	public Vector2 pos;

	private Scale9GUI _scale9GUI;

	private Vector2 _borderClip;

	private Vector2 _targetScroll;
	/// <summary>
	/// SmoothDamp velocity state, kept between frames so the easing toward _targetScroll stays
	/// continuous.
	/// </summary>
	private Vector2 _targetScrollVelocity;

	private MovieClip _root;
	private MovieClip _rootChild;
	private MovieClip _rootChildCenter;
	private MovieClip _rootChildFront;

	private float _scale = 1.0f;

	/// <summary>
	/// -1 means no finger is assigned; the first finger alone drags, and a second one switches to
	/// pinch-zoom.
	/// </summary>
	private int _fingerId = -1;
	private int _fingerId2 = -1;
	private float _touchScale;
	private float _touchMagnitudeStart = -1.0f;

	private Vector2 _touchStartScroll;
	private Vector2 _touchScaleCenterBase;
	private Vector2 _touchScaleScrollDetla2;

	private Vector2 _touchPos1Last;
	public Vector2 _touchPos1;
	public Vector2 _touchPos2;
	private Vector2 _touchPosCenter;

	/// <summary>
	/// Grid level 0..6 chosen from scale; the same number is used as the index of the visible point
	/// layer.
	/// </summary>
	private int _scaleGridLevel;
	private float _scaleGrid = 1.0f;
	private List<MovieClip> _gridCol = new List<MovieClip>();
	private List<MovieClip> _gridRow = new List<MovieClip>();
	private MovieClip _gridBaseCol;
	private MovieClip _gridBaseRow;
	private List<TextField> _gridTextRow = new List<TextField>();
	private List<TextField> _gridTextCol = new List<TextField>();

	
	/// <summary>
	/// Minor grid lines, spaced by the next level's divisor and drawn at half alpha without labels.
	/// </summary>
	private List<MovieClip> _gridColL = new List<MovieClip>();
	private List<MovieClip> _gridRowL = new List<MovieClip>();
	
	/// <summary>
	/// Set when scale or rect changes so both grid passes resize their pools; _Update clears it
	/// after both have run.
	/// </summary>
	private bool _isNeedBackCreate = true;
	private TextField _text;
	
	private List<MovieClip> _layerMc = new List<MovieClip>();
	/// <summary>
	/// One list per layer, keyed by x, so a layer holds at most one point for any x value.
	/// </summary>
	private List<SortedList<float, PointDetail>> _layerPoints = new List<SortedList<float, PointDetail>>();
	/// <summary>
	/// Big (orange) point per layer; sized one longer than the layer count.
	/// </summary>
	private PointDetail[] _layerBigPoints;

	private int _layer = -1;

	public GraphGUI(MovieClip mc, ContainerGUI container)
		: base(mc, container)
	{
		// _root and its three children must exist before ClearPoint, which adds the layer clips to
		// _rootChildFront and calls SetLayer.
		_scale9GUI = new Scale9GUI(mc.getChildByName<MovieClip>("back"), container);
		_scale9GUI.scaleArrow = scaleArrow;
		
		_root = mc.getChildByName<MovieClip>("back").getChildByName<MovieClip>("front");
		_rootChild = NewMovieClip();
		_rootChildCenter = NewMovieClip();
		_rootChildFront = NewMovieClip();
		
		_root.addChild(_rootChild);
		_root.addChild(_rootChildCenter);
		_root.addChild(_rootChildFront);
		
		// Template field; it is taken off the display and only clones made by GetText are shown.
		_text = mc.getChildByName<TextField>("font");
		mc.removeChild(_text);

		for (int i = 0; i < 4; i++)
		{
			_scale9GUI.SetArrow(i, true);
		}

		ClearPoint();
		
		GUIManager.Add(this);
	}
	
	public bool IsBigPoints()
	{
		// Only slot 0 is checked; the big branch of AddPoint fills every layer's slot with the
		// same position.
		return _layerBigPoints != null && _layerBigPoints.Length > 0 && _layerBigPoints[0].mc != null;
	}
	
	public Vector2 GetBigPoints()
	{
		return _layerBigPoints[0].pos;
	}

	private TextField GetText(string text)
	{
		TextField t = _text.clone();
		t.text = text;
		return t;
	}
	
	/// <summary>
	/// Moves every point clip in all layers to its position at scale s; y is negated because
	/// display y grows downward, so pos (2,3) at s=10 with rect at the origin lands at (20,-30).
	/// </summary>
	private void _Scale(float s)
	{
		for (int i = 0; i < _layerPoints.Count; i++)
		{
			for (int j = 0; j < _layerPoints[i].Count; j++)
			{
				PointDetail pd = _layerPoints[i].Values[j];
				
				pd.mc.x = rect.x + pd.pos.x * s;
				pd.mc.y = rect.y - pd.pos.y * s;
			}
		}
	}
	
	/// <summary>
	/// Hides every layer clip and shows only the chosen one; layerImm forces this even when the
	/// layer is unchanged, and layer must be a valid index 0..6.
	/// </summary>
	public void SetLayer(int layer, bool layerImm)
	{
		if (_layer != layer || layerImm)
		{
			for (int i = 0; i < _layerMc.Count; i++)
			{
				_layerMc[i].visible = false;
			}
			_layerMc[layer].visible = true;
			_layer = layer;
		}
	}
	
	private MovieClip NewMovieClip()
	{
		MovieClip ret = new MovieClip();
		ret.setFrame(1);
		return ret;
	}
	
	private MovieClip NewMovieClip(string name)
	{
		return new MovieClip(GUIManager.PATH_FLASH + pageName + ".swf", name);
	}
	
	/// <summary>
	/// Maps a Unity screen position (y up) back to graph units by removing the scroll offset and
	/// the rect placement, then dividing by scale.
	/// </summary>
	public Vector2 ScreenToPoint(Vector2 pos)
	{
		return new Vector2((-scroll.x + pos.x - 5) / scale, (scroll.y - rect.height + pos.y - (Screen.height - rect.height - 6)) / scale);
	}
	
	/// <summary>
	/// Clamps the resulting scale to [2,300] first, so deltaScale becomes the change that will
	/// really apply. Scroll is then shifted so the given graph point keeps its screen position. At
	/// scale 10, point (1,1) and delta +10, pdelta is (-10,-10), so scroll moves by (-10,+10). The
	/// scroll is applied at once, with no easing.
	/// </summary>
	public void SetScalePoint(float deltaScale, Vector2 point)
	{
		deltaScale = Mathf.Clamp(scale + deltaScale, 2.0f, 300.0f) - scale;
		
		Vector2 p0 = point * scale;
		Vector2 p1 = point * (scale + deltaScale);
		Vector2 pdelta = p0 - p1;
		
		targetScroll += new Vector2(pdelta.x, -pdelta.y);
		scroll = targetScroll;
		
		scale += deltaScale;
	}
	
	/// <summary>
	/// Out-of-range values are clamped to [2,300]; a real change repositions points, re-picks the
	/// grid level and layer, re-culls visibility and flags the grid for a rebuild.
	/// </summary>
	public float scale
	{
		get { return _scale; }
		set
		{
			value = Mathf.Clamp(value, 2.0f, 300.0f);
			if (_scale != value)
			{
				_scale = value;
				_isNeedBackCreate = true;
				_Scale(_scale);
				_SetScaleGridLevel();
				_OptVisible();
			}
		}
	}
	
	public float scaleArrow
	{
		get { return _scale9GUI.scaleArrow; }
		set { _scale9GUI.scaleArrow = value; }
	}
	
	public override void Dispose()
	{
		base.Dispose();
		
		GUIManager.Remove(this);
	}
	
	/// <summary>
	/// Removes all point clips and rebuilds seven layers; the loop runs while the count is at most
	/// 6, so indexes 0..6 match the grid levels. SetLayer is then forced so the new layer clips get
	/// their visibility set.
	/// </summary>
	public void ClearPoint()
	{
		_rootChildFront.removeAllChildren();
		_layerPoints.Clear();
		_layerMc.Clear();
		while (6 >= _layerPoints.Count)
		{
			_layerPoints.Add(new SortedList<float, PointDetail>());
			MovieClip mc = NewMovieClip();
			_layerMc.Add(mc);
			
			_rootChildFront.addChild(mc);
		}
		_layerBigPoints = new PointDetail[_layerPoints.Count + 1];

		_SetScaleGridLevel(true);
	}
	
	public bool IsPoint(float point)
	{
		return IsPoint(point, _layer);
	}
	
	public bool IsPoint(float point, int layer)
	{
		return _layerPoints[layer].ContainsKey(point);
	}

	private float optStep = 100;
	
	/// <summary>
	/// For a big point, any existing big points are first turned back into normal points. Then, on
	/// every layer, any point at the same x is replaced by an orange marker labelled with its
	/// coordinates. The layer argument is not used on this path.
	/// </summary>
	public void AddPoint(Vector2 point, int layer, bool isBig)
	{
		if (isBig)
		{
			for (int i = 0; i < _layerPoints.Count; i++)
			{
				if (_layerBigPoints[i].mc != null)
				{
					RemovePoint(_layerBigPoints[i].pos, i);
					AddPoint(_layerBigPoints[i].pos, i, false);
				}
			}
			
			for (int layerIndex = 0; layerIndex < _layerPoints.Count; layerIndex++)
			{
				PointDetail pd = new PointDetail {
					mc = NewMovieClip("PointOrange"),
					pos = point
				};
				
				RemovePoint(point, layerIndex);
				_layerPoints[layerIndex].Add(point.x, pd);

				pd.mc.x = rect.x + point.x * scale;
				pd.mc.y = rect.y - point.y * scale;
				TextField text = pd.mc.getChildByName<TextField>("label");
				text.text = string.Format("({0}, {1})", point.x.ToString("0.00"), point.y.ToString("0.00"));
				MovieClip line = pd.mc.getChildByName<MovieClip>("line");
				// Stretches the underline to the label width plus 5 pixels.
				line.scaleX = (text.width + 5) / line.width;
				
				_layerMc[layerIndex].addChild(pd.mc);
				// Index 0 puts the big marker behind the layer's other points.
				_layerMc[layerIndex].setChildIndex(pd.mc, 0);

				_layerBigPoints[layerIndex] = pd;
			}
		}
		else if (!IsPoint(point.x, layer))
		{
			// Normal points are skipped if their x is already present; blue marks negative y, red
			// zero or positive.
			MovieClip mc = NewMovieClip(point.y < 0.0f ? "PointBlue" : "PointRed");
			_layerPoints[layer].Add(point.x, new PointDetail {
				mc = mc,
				pos = point
			});

			mc.x = rect.x + point.x * scale;
			mc.y = rect.y - point.y * scale;
			_layerMc[layer].addChild(mc);
		}
	}
	
	/// <summary>
	/// The match is by x only; the y of the argument is ignored.
	/// </summary>
	public void RemovePoint(Vector2 point, int layer)
	{
		if (IsPoint(point.x, layer))
		{
			MovieClip mc = _layerPoints[layer][point.x].mc;
			mc.parent.removeChild(mc);
			_layerPoints[layer].Remove(point.x);
		}
	}
	
	public IList<PointDetail> GetPoint(int layer)
	{
		return _layerPoints[layer].Values;
	}
	
	/// <summary>
	/// Returns the number of layers (seven after ClearPoint), not the number of points.
	/// </summary>
	public int CountPoint()
	{
		return _layerPoints.Count;
	}
	
	public override void Update()
	{
		if (_container.isActive)
		{
			Touch[] touches = GUIManager.inst.touches;
			Vector2 deltaPosition = Vector2.zero;
			Vector2 deltaPosition2 = Vector2.zero;
			foreach (Touch touch in touches)
			{
				switch (touch.phase)
				{
				case TouchPhase.Began:
					Rect r = rect;
					// Touch y is flipped to top-down display coordinates and offset by pos before
					// the hit test against rect.
					if (r.Contains(new Vector2(touch.position.x + pos.x, Screen.height - touch.position.y + pos.y)))
					{
						// The first touch inside claims _fingerId and the second _fingerId2;
						// further touches get no slot.
						if (_fingerId == -1)
						{
							_fingerId = touch.fingerId;
						}
						else if (_fingerId2 == -1)
						{
							_fingerId2 = touch.fingerId;
						}
						
						if (_fingerId == touch.fingerId)
						{
							_touchPos1 = touch.position;
						}
						if (_fingerId2 == touch.fingerId)
						{
							_touchPos2 = touch.position;
						}
					}
					break;
				case TouchPhase.Ended:
				case TouchPhase.Canceled:
					if (_fingerId == touch.fingerId)
					{
						_fingerId = -1;
						_touchMagnitudeStart = -1;
					}
					if (_fingerId2 == touch.fingerId)
					{
						_fingerId2 = -1;
						_touchMagnitudeStart = -1;
					}
					break;
				case TouchPhase.Moved:
					if (_fingerId2 == -1 &&
					    _fingerId == touch.fingerId)
					{
						// Single-finger drag; y is negated because touch y grows upward while
						// display y grows downward.
						targetScroll += new Vector2(touch.deltaPosition.x, -touch.deltaPosition.y);
					}
					
					if (_fingerId == touch.fingerId)
					{
						_touchPos1 = touch.position;
						deltaPosition = touch.deltaPosition;
					}
					if (_fingerId2 == touch.fingerId)
					{
						_touchPos2 = touch.position;
						deltaPosition2 = touch.deltaPosition;
					}
					break;
				}
			}
			if (_fingerId != -1 &&
			    _fingerId2 != -1)
			{
				// Pans by the average of both finger deltas. The zoom ratio is the current finger
				// distance over last frame's distance, rebuilt by subtracting the deltas. A
				// distance going from 100 to 110 gives 1.1, so at scale 20 the scale grows by 2
				// around the midpoint.
				targetScroll += new Vector2(deltaPosition.x + deltaPosition2.x, -(deltaPosition.y + deltaPosition2.y)) / 2.0f;

				Vector2 pos = (_touchPos1 + _touchPos2) / 2.0f;
				float magnitudeNew = (_touchPos1 - _touchPos2).magnitude;
				float magnitudeOld = (_touchPos1 - deltaPosition - (_touchPos2 - deltaPosition2)).magnitude;
				float deltaScale = magnitudeNew / magnitudeOld;
				SetScalePoint(scale * deltaScale - scale, ScreenToPoint(pos));
			}
			
			if (touches.Length > 0)
			{
				Vector2 p = ScreenToPoint(touches[0].position);
				// Q and W zoom by 32 per second around the first touch, and only while a touch is
				// present.
				if (Input.GetKey(KeyCode.Q))
				{
					SetScalePoint(32.0f * Time.deltaTime, p);
				}
				if (Input.GetKey(KeyCode.W))
				{
					SetScalePoint(-32.0f * Time.deltaTime, p);
				}
			}
			
			// Re-culls point visibility only after scroll has drifted more than optStep pixels
			// from where the last cull ran.
			Vector2 test = new Vector2(Mathf.Abs(_optBorder.x - scroll.x), Mathf.Abs(_optBorder.y - scroll.y));
			if (test.x > optStep || test.y > optStep)
			{
				_optBorder = scroll;
				_OptVisible();
			}
			
			_Update();
		}
	}
	
	private bool _isVisible(Vector2 pos)
	{
		// A point counts as visible when its scrolled screen offset lies within rect, padded by
		// optStep on every side.
		Vector2 newPos = new Vector2(pos.x * scale, -pos.y * scale) + scroll;
		return	   newPos.x > (-optStep)
				&& newPos.x < (rect.width + optStep)
				&& newPos.y > (-optStep)
				&& newPos.y < (rect.height + optStep);
	}

	private Vector2 _optBorder = new Vector2();
	private void _OptVisible()
	{
		// Only the current layer is culled; the other layers are hidden through their layer clips.
		foreach (KeyValuePair<float, PointDetail> kv in _layerPoints[nlayer])
		{
			kv.Value.mc.visible = _isVisible(kv.Value.pos);
		}
	}
		
	private void _Update()
	{
		if (timeScroll > 0.0f)
		{
			scroll = new Vector2(Mathf.SmoothDamp(scroll.x, _targetScroll.x, ref _targetScrollVelocity.x, timeScroll), 
			                     Mathf.SmoothDamp(scroll.y, _targetScroll.y, ref _targetScrollVelocity.y, timeScroll));
		}
		
		// Both grid passes read _isNeedBackCreate, so the flag may only be cleared after them.
		_BackUpdate();
		_BackUpdateL();
		
		if (_isNeedBackCreate)
		{
			_isNeedBackCreate = false;
		}
	}
	
	/// <summary>
	/// Divisor for each grid level. Any other index returns 0.0001; level 6 plus one hits this
	/// case, and the huge spacing leaves the minor grid with only its 3 spare lines per axis.
	/// </summary>
	private float _GetScaleGridLevel(int sgl)
	{
		switch (sgl)
		{
		case 0:
			return 0.25f;
		case 1:
			return 1.0f;
		case 2:
			return 2.0f;
		case 3:
			return 4.0f;
		case 4:
			return 10.0f;
		case 5:
			return 20.0f;
		case 6:
			return 100.0f;
		}
		return 0.0001f;
	}
	
	/// <summary>
	/// Thresholds turn scale into a grid divisor; scale 25 gives level 3 with divisor 5. Values
	/// from 5 to 11 keep the default level 1 and divisor 1.
	/// </summary>
	private void _SetScaleGridLevel(bool layerImm = false)
	{
		_scaleGrid = 1.0f;
		_scaleGridLevel = 1;
		if (scale > 210.0f)
		{
			_scaleGrid = 100.0f;
			_scaleGridLevel = 6;
		}
		else if (scale > 130.0f)
		{
			_scaleGrid = 20.0f;
			_scaleGridLevel = 5;
		}
		else if (scale > 39.0f)
		{
			_scaleGrid = 10.0f;
			_scaleGridLevel = 4;
		}
		else if (scale > 19.0f)
		{
			_scaleGrid = 5.0f;
			_scaleGridLevel = 3;
		}
		else if (scale > 11.0f)
		{
			_scaleGrid = 2.0f;
			_scaleGridLevel = 2;
		}
		else if (scale < 5.0f)
		{
			_scaleGrid = 0.25f;
			_scaleGridLevel = 0;
		}

		SetLayer(_scaleGridLevel, layerImm);
	}
	
	private void _BackUpdate()
	{
		if (scale <= 0.0f)
		{
			return;
		}
		
		{
		_SetScaleGridLevel();
		// Pixel spacing between major lines: with step 10, scale 20 and divisor 5 it is 40.
		float stepScale = step * scale / _scaleGrid;
		
		if (_isNeedBackCreate)
		{
			// Enough lines to cover the rect plus 3 spare, so tiling with the scroll remainder
			// leaves no gap; a width of 400 at 40 pixels needs 13 columns.
			Vector2 row = new Vector2(Mathf.Ceil(rect.width / stepScale) + 3, Mathf.Ceil(rect.height / stepScale) + 3);
			
			// 回收格子
			for (int i = _gridCol.Count; i < row.x; i++)
			{
				MovieClip mc = NewMovieClip("LineCol");
				
				_gridCol.Add(mc);
				mc.scaleY = rect.height / mc.height;
				_rootChild.addChild(mc);
			}
			for (int i = _gridRow.Count; i < row.y; i++)
			{
				MovieClip mc = NewMovieClip("LineRow");
				
				_gridRow.Add(mc);
				mc.scaleX = rect.width / mc.width;
				_rootChild.addChild(mc);
			}
			while (_gridRow.Count > 0 &&
			       _gridRow.Count > row.y)
			{
				_gridRow[_gridRow.Count - 1].parent.removeChild(_gridRow[_gridRow.Count - 1]);
				_gridRow.RemoveAt(_gridRow.Count - 1);
			}
			while (_gridCol.Count > 0 &&
			       _gridCol.Count > row.x)
			{
				_gridCol[_gridCol.Count - 1].parent.removeChild(_gridCol[_gridCol.Count - 1]);
				_gridCol.RemoveAt(_gridCol.Count - 1);
			}
			
			// The axis lines are created once and afterwards only follow the scroll.
			if (_gridBaseCol == null)
			{
				_gridBaseCol = NewMovieClip("LineColB");
				_gridBaseCol.scaleY = rect.height / _gridBaseCol.height;
				_gridBaseCol.x = rect.x;
				_rootChild.addChild(_gridBaseCol);
			}
			if (_gridBaseRow == null)
			{
				_gridBaseRow = NewMovieClip("LineRowB");
				_gridBaseRow.scaleX = rect.width / _gridBaseRow.width;
				_gridBaseRow.y = rect.y;
				_rootChild.addChild(_gridBaseRow);
			}
		}
		
		float realStep = step / _scaleGrid;
		for (int i = 0; i < _gridCol.Count; i++)
		{
			// The parent clip already moves by scroll; subtracting scroll and adding its remainder
			// modulo stepScale keeps the pooled lines tiling across the visible area.
			_gridCol[i].x = rect.x + (i - 1) * stepScale - scroll.x + (scroll.x % stepScale) - stepScale;
			_gridCol[i].y = rect.y - scroll.y;
			
			if (i >= _gridTextCol.Count)
			{
				TextField text = GetText("");
				text.colorTransform = Color.gray;
				text.y = rect.y;
				
				_gridTextCol.Add(text);
				_rootChildCenter.addChild(_gridTextCol[i]);
			}
			// The label value is the line's grid index times the graph-unit step.
			float val = Mathf.Round((_gridCol[i].x - rect.x) / stepScale) * realStep;
			// Whole values show without decimals and others with one.
			_gridTextCol[i].text = val % 1.0f == 0 ? val.ToString() : val.ToString("0.0");
			// Labels shrink at divisor 100.
			if (_scaleGrid >= 100)
			{
				_gridTextCol[i].scaleX = 0.65f;
				_gridTextCol[i].scaleY = 0.65f;
			}
			else
			{
				_gridTextCol[i].scaleX = 1f;
				_gridTextCol[i].scaleY = 1f;
			}
			
			_gridTextCol[i].x = _gridCol[i].x + 3;
		}
		while (_gridTextCol.Count > _gridCol.Count)
		{
			_rootChildCenter.removeChild(_gridTextCol[_gridTextCol.Count - 1]);
			_gridTextCol.RemoveAt(_gridTextCol.Count - 1);
		}
		
		for (int i = 0; i < _gridRow.Count; i++)
		{
			_gridRow[i].x = rect.x - scroll.x;
			_gridRow[i].y = rect.y + (i - 1) * stepScale - scroll.y + (scroll.y % stepScale);
			
			if (i >= _gridTextRow.Count)
			{
				TextField text = GetText("");
				text.colorTransform = Color.gray;
				text.x = rect.x + 3;
				
				_gridTextRow.Add(text);
				_rootChildCenter.addChild(_gridTextRow[i]);
			}
			float val = -Mathf.Round((_gridRow[i].y - rect.y) / stepScale) * realStep;
			_gridTextRow[i].text = val % 1.0f == 0 ? val.ToString() : val.ToString("0.0");
			// The row label for value 0 is left empty.
			if (val == 0)
			{
				_gridTextRow[i].text = string.Empty;
			}
			if (_scaleGrid >= 100)
			{
				_gridTextRow[i].scaleX = 0.65f;
				_gridTextRow[i].scaleY = 0.65f;
			}
			else
			{
				_gridTextRow[i].scaleX = 1f;
				_gridTextRow[i].scaleY = 1f;
			}

			_gridTextRow[i].y = _gridRow[i].y;
		}
		while (_gridTextRow.Count > _gridRow.Count)
		{
			_rootChildCenter.removeChild(_gridTextRow[_gridTextRow.Count - 1]);
			_gridTextRow.RemoveAt(_gridTextRow.Count - 1);
		}

		_gridBaseRow.x = rect.x - scroll.x;
		_gridBaseCol.y = rect.y - scroll.y;
		}
	}
	
	/// <summary>
	/// Same tiling as _BackUpdate, but spaced by the next grid level's divisor, drawn at half
	/// alpha, and without labels.
	/// </summary>
	private void _BackUpdateL()
	{
		if (scale <= 0.0f)
		{
			return;
		}
		
		_SetScaleGridLevel();
		float stepScale = step * scale / _GetScaleGridLevel(_scaleGridLevel + 1);
		
		if (_isNeedBackCreate)
		{
			Vector2 row = new Vector2(Mathf.Ceil(rect.width / stepScale) + 3, Mathf.Ceil(rect.height / stepScale) + 3);
			
			// 回收格子
			for (int i = _gridColL.Count; i < row.x; i++)
			{
				MovieClip mc = NewMovieClip("LineCol");
				mc.alpha = 0.5f;
				
				_gridColL.Add(mc);
				mc.scaleY = rect.height / mc.height;
				_rootChild.addChild(mc);
			}
			for (int i = _gridRowL.Count; i < row.y; i++)
			{
				MovieClip mc = NewMovieClip("LineRow");
				mc.alpha = 0.5f;
				
				_gridRowL.Add(mc);
				mc.scaleX = rect.width / mc.width;
				_rootChild.addChild(mc);
			}
			while (_gridRowL.Count > 0 &&
			       _gridRowL.Count > row.y)
			{
				_gridRowL[_gridRowL.Count - 1].parent.removeChild(_gridRowL[_gridRowL.Count - 1]);
				_gridRowL.RemoveAt(_gridRowL.Count - 1);
			}
			while (_gridColL.Count > 0 &&
			       _gridColL.Count > row.x)
			{
				_gridColL[_gridColL.Count - 1].parent.removeChild(_gridColL[_gridColL.Count - 1]);
				_gridColL.RemoveAt(_gridColL.Count - 1);
			}
		}

		for (int i = 0; i < _gridRowL.Count; i++)
		{
			_gridRowL[i].x = rect.x - scroll.x;
			_gridRowL[i].y = rect.y + (i - 1) * stepScale - scroll.y + (scroll.y % stepScale);
		}
		for (int i = 0; i < _gridColL.Count; i++)
		{
			_gridColL[i].x = rect.x + (i - 1) * stepScale - scroll.x + (scroll.x % stepScale) - stepScale;
			_gridColL[i].y = rect.y - scroll.y;
		}
	}
	
	protected void _Resize(Rect rect)
	{
		_root.hasClipRect = true;
		// The clip rect is the rect inset by borderClip on each side.
		_root.clipRect = new Rect(rect.x + borderClip.x, rect.y + borderClip.y, rect.width - borderClip.x * 2, rect.height - borderClip.y * 2);
	}
	
	public void Center()
	{
		// Scrolls by half the rect, which puts graph point (0,0) at the centre of the view.
		scroll = new Vector2(rect.width, rect.height) / 2.0f;
		targetScroll = scroll;
	}
	
	/// <summary>
	/// Scrolls so the current layer's big point sits at the rect's centre. It is skipped when a
	/// coordinate's magnitude reaches 1e7 or the target would be clamped. Any exception from the
	/// lookup falls back to Center.
	/// </summary>
	public void CenterPoint()
	{
		try
		{
			PointDetail pd = _layerBigPoints[nlayer];
			if (Mathf.Abs(pd.pos.x) < 10000000 &&
			   Mathf.Abs(pd.pos.y) < 10000000)
			{
				Vector2 test = new Vector2(pd.pos.x * scale, -pd.pos.y * scale);
				Vector2 clamp = new Vector2(rect.width, rect.height) / 2.0f - test;
				if (!IsScrollClamp(clamp))
				{
					scroll = clamp;
					targetScroll = clamp;
				}
			}
		}
		catch (Exception)
		{
			Center();
		}
	}

	public int nlayer
	{
		get { return _layer; }
	}

	public Vector2 borderClip
	{
		get { return _borderClip; }
		set
		{
			if (_borderClip != value)
			{
				_borderClip = value;
				_Resize(rect);
			}
		}
	}

	/// <summary>
	/// Scroll is the position shared by the three child clips; setting it clamps first, and reading
	/// it returns _rootChild's position.
	/// </summary>
	public Vector2 scroll
	{
		get
		{
			return new Vector2(_rootChild.x, _rootChild.y);
		}
		set
		{
			value = ScrollClamp(value);
			_rootChild.x = value.x;
			_rootChild.y = value.y;

			_rootChildFront.x = value.x;
			_rootChildFront.y = value.y;
			_rootChildCenter.x = value.x;
			_rootChildCenter.y = value.y;
		}
	}

	public Vector2 targetScroll
	{
		get
		{
			return _targetScroll;
		}
		set
		{
			_targetScroll = ScrollClamp(value);
		}
	}

	public bool IsScrollClamp(Vector2 scr)
	{
		return scr != ScrollClamp(scr);
	}

	/// <summary>
	/// Each axis stays within SCROLL_MAX*scale of half the rect; with SCROLL_MAX 90, scale 2 and
	/// width 400, x is kept in [220, 580].
	/// </summary>
	public Vector2 ScrollClamp(Vector2 scr)
	{
		return new Vector2(
			Mathf.Clamp(scr.x, -SCROLL_MAX * scale + rect.width / 2.0f, SCROLL_MAX * scale + rect.width / 2.0f),
			Mathf.Clamp(scr.y, -SCROLL_MAX * scale + rect.height / 2.0f, SCROLL_MAX * scale + rect.height / 2.0f));
	}

	public float scaleGrid
	{
		get { return _scaleGrid; }
	}
	
	public int scaleGridLevel
	{
		get { return _scaleGridLevel; }
	}

	/// <summary>
	/// Delegates to the nine-slice background; a change flags a grid rebuild and reapplies the clip
	/// rect.
	/// </summary>
	public Rect rect
	{
		get
		{
			return _scale9GUI.rect;
		}
		set
		{
			if (_scale9GUI.rect != value)
			{
				_scale9GUI.rect = value;
				_isNeedBackCreate = true;
				_Resize(value);
			}
		}
	}
	
	public bool visible
	{
		get { return _root.visible; }
		set { _root.visible = value; }
	}
}
