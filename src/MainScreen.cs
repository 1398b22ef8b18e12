/*
 * Runs a calculator page: builds an expression screen, two keypad pages, a graph with its own
 * x-entry keypad, a history list (landscape only) and a help screen, each placed one screen width
 * apart and slid horizontally by touch swipes. Button ids from the mask tables are routed through
 * _ButtonClick, which edits the marked-up _rowString at the cursor _activeStringIndex, with a rule
 * function per id deciding which buttons are enabled. Evaluation goes to Calculator; graph x
 * values are sent to a ThreadCalc worker and its answers are collected each frame into per-layer
 * sorted lists and drawn. OnUpdate drives everything, and whenever the screen size changes or a
 * banner first appears, _ReInit snapshots the text and graph view, rebuilds all panels and
 * restores them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using pumpkin.display;
using pumpkin.events;

public class MainScreen : PageGUI
{
	private Vector2 size;

	/// <summary>
	/// History lines saved across a rebuild; set to null when the graphed expression changes so
	/// stale coordinates are not restored.
	/// </summary>
	private List<DSymbol[]> _tlinesHistory;

	/// <summary>
	/// Cap on _activeRowIndex in _AddText; lines beyond it are dropped from the top of the
	/// calculator screen.
	/// </summary>
	private readonly int _ROW_MAX = 3;

	/// <summary>
	/// Maximum length of _rowString; _IsNotMax gates every insertion and the enabled state of every
	/// rule-driven button.
	/// </summary>
	private readonly int _IN_ROW_MAX = 150;

	/// <summary>
	/// Movement since the tracked touch began: x is signed, y sums absolute deltas so vertical
	/// jitter accumulates and counts against treating the touch as a horizontal swipe.
	/// </summary>
	private Vector2 _touchDeltaXY;

	private readonly Vector2 _SPACE = new Vector2(5f, 4f);

	private readonly Vector2 _SPACE_BORDER = new Vector2(4f, 4f);

	private readonly Vector2 _SPACE_BORDER_SCREEN = new Vector2(10f, 10f);

	private readonly Vector2 _BUTTON_CELL = new Vector2(148f, 107f);

	/// <summary>
	/// Page indices run from -1 (graph) upward; _page_Max lowers the top from 2 to 1 in landscape.
	/// </summary>
	private readonly int _PAGE_MIN = -1;

	private readonly int _PAGE_MAX = 2;

	/// <summary>
	/// Finger id of the touch being watched for swipes, or -1 when none.
	/// </summary>
	private int _touchId = -1;

	/// <summary>
	/// Pixels of horizontal travel, dominating vertical travel, before a touch becomes a drag.
	/// </summary>
	private readonly float _REACT_SLIDE_X = 15f;

	/// <summary>
	/// On release, a swipe longer than this flips exactly one page; shorter ones snap back to the
	/// nearest page.
	/// </summary>
	private readonly float _REACT_CHANGE_SLIDE_X = 50f;

	/// <summary>
	/// Where _rootKeyboard.x is heading; page n sits at n * Screen.width.
	/// </summary>
	private float _targetX;

	private int _targetPage;

	private float _targetVelocityX;

	/// <summary>
	/// Page change requested by a button, applied at the start of the next OnUpdate; -100 means
	/// nothing is pending.
	/// </summary>
	private int _toPage = -100;

	/// <summary>
	/// Set on every frame spent away from the graph page so the first visible graph frame checks
	/// whether the expression changed.
	/// </summary>
	private bool _isGraphTargetPage;

	private bool _isPanelOpen;

	private readonly float _PANEL_Y_MIN = 106f;

	/// <summary>
	/// Keypad height is the GUI width divided by this (half of that in landscape, where two keypads
	/// share a row).
	/// </summary>
	private readonly float _PANEL_KEYBORD_FACTOR = 1.09f;

	/// <summary>
	/// Seconds button 10 must be held before _ResetAll_Event runs.
	/// </summary>
	private readonly float _TIME_TO_RESET = 0.7f;

	private float _targetY;

	private float _targetVelocityY;

	private bool _drag;

	/// <summary>
	/// Set to 2 while dragging and counted down by LateUpdate after release, so button events
	/// during a swipe and the two frames after it are ignored.
	/// </summary>
	private int _dragLateupdateN;

	/// <summary>
	/// True once a target page has been chosen explicitly, which stops _Undrag from re-snapping to
	/// the nearest page.
	/// </summary>
	private bool _dragPage;

	/// <summary>
	/// Top edge of the keypad area in GUI units, computed in _Init.
	/// </summary>
	private float _panelY;

	/// <summary>
	/// Every panel clip created by _Init, so _Clear can detach them before a rebuild.
	/// </summary>
	private List<MovieClip> _panels = new List<MovieClip>();

	private MovieClip _rootKeyboard;

	private MovieClip _rootScreen;

	private MovieClip _rootScreenHistory;

	private MovieClip _rootGraph;

	private MovieClip _rootKeyboard2;

	private MovieClip _rootHelp;

	private MathScreenGUI _screenCalcGui;

	private MathScreenGUI _screenHistory;

	private GraphGUI _screenGraphGui;

	private ScrollGUI _screenHelpGui;

	/// <summary>
	/// Grid level seen on the last _GraphCalc; when it changes the sampled x range restarts from
	/// zero.
	/// </summary>
	private float _screenGraphGui_ScaleGrid;

	private ButtonGUI _buttonIs;

	private ButtonGUI _buttonFractionCh;

	private ButtonGUI _buttonFractionCh2;

	private ButtonGUI _buttonFun;

	private LabelGUI _textLabel;

	/// <summary>
	/// Which of the four buttons sharing the "=" cell is shown (0 to 3); see the
	/// fractionButtonVisible setter.
	/// </summary>
	private int _fractionButtonVisible;

	/// <summary>
	/// _rowString as of the previous _Refresh; when both it and the current row are non-empty the
	/// screen is told to update immediately.
	/// </summary>
	private string _rowStringLastHack = string.Empty;

	/// <summary>
	/// Expression most recently evaluated; the graph uses it whenever the current row is empty.
	/// </summary>
	private string _rowStringLast = string.Empty;

	/// <summary>
	/// Expression being edited, stored with marker characters ('~' around names, '[', '|', ']' for
	/// fractions, braces for raised and root blocks, '#' as an empty-slot placeholder) that the
	/// edit helpers parse.
	/// </summary>
	private string _rowString = string.Empty;

	private HelpBoxGUI _helpBoxGUI;

	/// <summary>
	/// Number of fraction levels the cursor has entered; _ButtonDetect clamps it back to zero if it
	/// goes negative.
	/// </summary>
	private int _fractionDeep;

	/// <summary>
	/// True after buttons 37/38 moved the cursor past a '|' into the lower part of a fraction.
	/// </summary>
	private bool _isDownFraction;

	private bool _isRad = true;

	/// <summary>
	/// Calculator-screen line that holds the expression being edited.
	/// </summary>
	private int _activeRowIndex;

	/// <summary>
	/// Cursor position in _rowString; most checks read the character at index - 1 and only guard on
	/// the row being non-empty, so a non-empty row is expected to have the cursor at 1 or more.
	/// </summary>
	private int _activeStringIndex;

	/// <summary>
	/// Last answer from case 17; when the row is empty an operator button inserts it first so the
	/// calculation continues from it.
	/// </summary>
	private string _lastResult;

	/// <summary>
	/// Enable rule per button id; ids left null (10, 16, 17, 27, 28 and those above 36) are never
	/// dimmed by _RefreshButton.
	/// </summary>
	private Func<bool>[] _listButton = new Func<bool>[40];

	/// <summary>
	/// Keypad layout as rows by columns of button ids: -1 leaves a cell empty and -2 marks a cell
	/// whose position is merged with the next button, so that button straddles two cells (see
	/// _InitButton).
	/// </summary>
	protected int[,] maskButtonPage0 = new int[,]
	{
		{ 28, 24, -2, 14 },
		{ 25, 30, 11, 33 },
		{ 34, 36, 32, 31 },
		{
			15,
			20,
			19,
			23
		},
		{ 27, 35, -2, 16 }
	};

	/// <summary>
	/// Second portrait keypad page; cell 17 also places buttons 37, 38 and 39 on the same spot,
	/// only one of which is visible at a time.
	/// </summary>
	protected int[,] maskButtonPage1 = new int[,]
	{
		{ 10, 18, 29, 12 },
		{ 1, 2, 3, 22 },
		{ 4, 5, 6, 21 },
		{ 7, 8, 9, 26 },
		{
			-2,
			0,
			13,
			17
		}
	};

	/// <summary>
	/// Layout of the graph's x-entry keypad; its ids are handled by _ButtonClick_Panel2 instead of
	/// _ButtonClick.
	/// </summary>
	protected int[,] maskButtonPage2 = new int[,]
	{
		{ 43, 42, -1, -1 },
		{ 1, 2, 3, 44 },
		{ 4, 5, 6, 40 },
		{ 7, 8, 9, 41 },
		{
			-2,
			0,
			13,
			-1
		}
	};

	/// <summary>
	/// Background worker that evaluates the graphed expression at requested x values; started in
	/// OnStart and disposed in OnDestroy.
	/// </summary>
	private ThreadCalc _threadCalc;

	/// <summary>
	/// Leftmost and rightmost x already walked by _GraphCalc on the current grid level; 0 after any
	/// clear.
	/// </summary>
	private float _leftGraphX;

	private float _rigthGraphX;

	/// <summary>
	/// One sorted list per graph layer mapping x to its sample; created with seven entries in
	/// OnStart and indexed by the graph's nlayer and by the layer in each result.
	/// </summary>
	private List<SortedList<float, PointDetail>> _addPoints = new List<SortedList<float, PointDetail>>();

	/// <summary>
	/// Flipped every graph frame so refinement is attempted at most on every other frame.
	/// </summary>
	private bool _gapFrame;

	/// <summary>
	/// Forces _ReInit on the next OnUpdate even if the screen size is unchanged.
	/// </summary>
	private bool _isForceReInit;

	/// <summary>
	/// Registers for the banner event, pins the GUI scale to 1 (the banner sizes divide by it) and
	/// binds each button id to its enable rule; digits 0 to 9 share one rule.
	/// </summary>
	protected override void OnAwake()
	{
		base.OnAwake();
		Reference.mess.Listen(GUIEvent.ADS_SHOW_BANNER, _AdsShowBanner_Event);

		Reference.gui.scale = 1f;
		for (int i = 0; i < 10; i++)
		{
			this._listButton[i] = this._IsRule_Nums;
		}

		this._listButton[11] = this._IsRule_Cos;
		this._listButton[12] = this._IsRule_Div;
		this._listButton[13] = this._IsRule_Dot;
		this._listButton[14] = this._IsRule_Fract;
		this._listButton[15] = this._IsRule_E;
		this._listButton[18] = this._IsRule_OpenBkt;
		this._listButton[19] = this._IsRule_Ln;
		this._listButton[20] = this._IsRule_Log;
		this._listButton[21] = this._IsRule_Minus;
		this._listButton[22] = this._IsRule_Mul;
		this._listButton[23] = this._IsRule_Factorial;
		this._listButton[24] = this._IsRule_Procent;
		this._listButton[25] = this._IsRule_Pi;
		this._listButton[26] = this._IsRule_Plus;
		this._listButton[29] = this._IsRule_CloseBkt;
		this._listButton[30] = this._IsRule_Sin;
		this._listButton[31] = this._IsRule_Sqrt3;
		this._listButton[32] = this._IsRule_Sqrt;
		this._listButton[33] = this._IsRule_Tan;
		this._listButton[34] = this._IsRule_Pow2;
		this._listButton[35] = this._IsRule_X;
		this._listButton[36] = this._IsRule_Pow;
	}

	/// <summary>
	/// The page roots start empty; since size is still zero, the OnUpdate call at the end sees a
	/// size change and runs _ReInit, which builds every panel before the first frame.
	/// </summary>
	protected void OnStart()
	{
		this._threadCalc = new ThreadCalc();
		this._threadCalc.Start();

		Reference.gui.state = "MainScreen";
		this.SetPagePosition(new Vector2(0f, 0f));
		this.SetPageSnap(PageGUI.Side.NONE);
		this._rootKeyboard = this.CreateMC("Empty");
		this._rootScreen = this.CreateMC("Empty");
		this._rootScreenHistory = this.CreateMC("Empty");
		this._rootGraph = this.CreateMC("Empty");
		this._rootKeyboard2 = this.CreateMC("Empty");
		this._rootHelp = this.CreateMC("Empty");
		// Adds lists while the count is 0 through 6, leaving seven layers.
		while (6 >= this._addPoints.Count)
		{
			this._addPoints.Add(new SortedList<float, PointDetail>());
		}

		this.OnUpdate();
	}

	bool _isShowBanner;

	/// <summary>
	/// Only portrait reserves banner space above the calculator screen; landscape returns 0.
	/// </summary>
	protected float _bannerSizeMain {
		get {
			return Screen.width < Screen.height ? _bannerSizeHelp : 0f;
		}
	}

	protected float _bannerSizeHelp {
		get {
			// Banner height converted to GUI units; 0 until the first banner event arrives.
			return _isShowBanner ? AdsManager.BANNER_SIZE_HEIGHT / Reference.gui.scale : 0f;
		}
	}

	protected float _bannerSizeGraph {
		get {
			return _bannerSizeHelp;
		}
	}

	/// <summary>
	/// Only the first event triggers a rebuild, which lays the panels out again with the banner
	/// space reserved.
	/// </summary>
	void _AdsShowBanner_Event(MessageEvent e)
	{
		if (!_isShowBanner)
		{
			_isShowBanner = true;
			_isForceReInit = true;
		}
	}

	/// <summary>
	/// Unity calls LateUpdate after all Update work and input events of a frame, so the two-frame
	/// countdown starts only after the release frame.
	/// </summary>
	protected void LateUpdate()
	{
		if (this._drag)
		{
			this._dragLateupdateN = 2;
		}
		else if (this._dragLateupdateN > 0)
		{
			this._dragLateupdateN--;
		}
	}

	protected bool _dragLateupdate {
		get { return this._dragLateupdateN != 0; }
	}

	/// <summary>
	/// In landscape the banner is shown only on the graph page (-1) and help page (2) and hidden on
	/// the keypad page; in portrait it is always shown.
	/// </summary>
	void _BannerControl()
	{
		if (Screen.width > Screen.height)
		{
			if (targetPageVH == -1 || targetPageVH == 2)
				Reference.ads.ShowBanner();
			else
				Reference.ads.HideBanner();
		}
		else
			Reference.ads.ShowBanner();
	}

	/// <summary>
	/// Order matters: pending page requests and the Android back key set the target before any
	/// rebuild, the rebuild runs before layout movement, and GUI positions are synced after
	/// movement so they match this frame's root offsets.
	/// </summary>
	protected void OnUpdate()
	{
		_BannerControl();

		// The request is in portrait page numbering, so it goes through the targetPageVH setter,
		// which maps it for landscape.
		if (_toPage != -100)
		{
			targetPageVH = _toPage;
			_targetX = _targetPage * Screen.width;
			_toPage = -100;
			_dragPage = true;
		}

		// Back key: on the help page it first closes an open help box; otherwise pages above 0
		// step down, the graph page steps up to 0, and page 0 quits.
		if (Application.platform == RuntimePlatform.Android && Input.GetKeyDown(KeyCode.Escape))
		{
			if (targetPageVH > 0)
			{
				if (targetPageVH == 2)
				{
					if (_helpBoxGUI.isOpen)
						_helpBoxGUI.Close();
					else
						targetPageVH--;
				} else
					targetPageVH--;
			} else if (targetPageVH < 0)
				targetPageVH++;
			else
				Application.Quit();

			_targetX = _targetPage * Screen.width;
			_dragPage = true;
		}
	
		// size is stored only after _ReInit, so the rebuild can still compare the old dimensions
		// to detect a rotation.
		if (size.x != Screen.width || size.y != Screen.height || _isForceReInit)
		{
			_isForceReInit = false;
			this._ReInit();
			size = new Vector2(Screen.width, Screen.height);
		}

		if (this._drag)
		{
			this._Move();
		}
		else
		{
			this._Undrag();
		}

		// Every root except _rootKeyboard ends each _Move at the same offset, so _rootGraph's
		// position stands in for all of them; screens drawn in global coordinates get the negated
		// offset.
		this._screenCalcGui.posGl = new Vector2(-this._rootGraph.x, -this._rootGraph.y);
		this._screenGraphGui.pos = new Vector2(-this._rootGraph.x, -this._rootGraph.y);
		this._screenHelpGui.pos = new Vector2(-this._rootGraph.x, -this._rootGraph.y);
		if (_screenHistory != null)
		{
			this._screenHistory.posGl = new Vector2(-this._rootGraph.x, -this._rootGraph.y);
		}
		// Help content sits at -Screen.width, so it is visible only once the roots have moved
		// right by at least 4 pixels.
		this._screenHelpGui.visible = _rootGraph.x >= 4;

		// The graph (at +Screen.width) needs the roots moved left; the keypad is shown while its
		// root lies less than one screen width from 0, with 4 pixels of slack.
		bool isGraphVisible = this._rootGraph.x <= -4f;
		bool isKeyboardVisible = this._rootGraph.x > -Screen.width + 4 && this._rootGraph.x < Screen.width - 4;
		if (isGraphVisible != this._rootGraph.visible)
		{
			this._rootGraph.visible = isGraphVisible;
		}
		if (isKeyboardVisible != this._rootKeyboard.visible)
		{
			this._rootKeyboard.visible = isKeyboardVisible;
		}
		this._screenCalcGui.visible = this._rootKeyboard.visible;
		if (_screenHistory != null)
		{
			this._screenHistory.visible = this._rootGraph.visible;
		}

		// Runs once per return to the graph page, after it actually becomes visible.
		if (_isGraphTargetPage && this._rootGraph.visible)
		{
			this._isGraphTargetPage = false;
			this._GraphIfNeedClear();
		}

		// On the graph page new samples are requested and results drained every frame, while
		// refinement waits for a free worker and runs every other frame.
		if (targetPageVH == -1)
		{
			this._GraphCalc();
			this._gapFrame = !this._gapFrame;
			if (this._gapFrame && !this._threadCalc.IsTask())
				this._DetalizeGraph();
		}
		else
			this._isGraphTargetPage = true;

		_helpBoxGUI.targetPage = targetPageVH;
	}

	/// <summary>
	/// Sends the expression (current row, or the last evaluated one when the row is empty) and the
	/// angle mode to the worker only when either differs from what it already has; then all
	/// samples, history coordinates and the view are reset.
	/// </summary>
	protected void _GraphIfNeedClear()
	{
		string text = (!string.IsNullOrEmpty(this._rowString)) ? this._rowString : this._rowStringLast;
		Calculator.CalcOption opt = this._isRad ? Calculator.CalcOption.RAD : Calculator.CalcOption.DEG;
		if (this._threadCalc.calc != text || this._threadCalc.opt != opt)
		{
			this._threadCalc.opt = opt;
			this._threadCalc.calc = text;
			this._GraphClear();
			_tlinesHistory = null;
			if (_screenHistory != null)
				_screenHistory.RemoveTextLine();

			this._screenGraphGui.Center();
		}
	}

	/// <summary>
	/// Drops drawn points and every layer's samples and zeroes the walked x range so _GraphCalc
	/// starts again from x = 0.
	/// </summary>
	protected void _GraphClear()
	{
		this._screenGraphGui.ClearPoint();
		this._leftGraphX = 0f;
		this._rigthGraphX = 0f;
		for (int i = 0; i < this._addPoints.Count; i++)
		{
			this._addPoints[i].Clear();
		}
	}

	/// <summary>
	/// Requests y values at grid-aligned x across the visible width, walking right from
	/// _rigthGraphX and then left from _leftGraphX; at most 42 keys are visited per call across
	/// both walks, and keys already present are skipped, so wide views fill in over several frames.
	/// </summary>
	protected void _GraphCalc()
	{
		List<decimal> points = new List<decimal>();
		if (this._screenGraphGui.scaleGridLevel != this._screenGraphGui_ScaleGrid)
		{
			this._screenGraphGui_ScaleGrid = this._screenGraphGui.scaleGridLevel;
			this._leftGraphX = 0f;
			this._rigthGraphX = 0f;
		}

		// Sample spacing halves with each grid level: level 0 gives 2, level 2 gives 0.5 units.
		float step = 2f / Mathf.Pow(2f, this._screenGraphGui_ScaleGrid);
		Vector2 scroll = this._screenGraphGui.scroll;
		// scroll.x is a pixel offset and scale is pixels per unit, so left and right bound the
		// visible x range in graph units.
		float left = -scroll.x / this._screenGraphGui.scale;
		Rect rect = this._screenGraphGui.rect;
		float right = left + rect.width / this._screenGraphGui.scale;
		int count = 0;
		int countMax = 42;
		float toRight = this._rigthGraphX;
		while (toRight < right)
		{
			// Rounding up to a multiple of step makes the same x always produce the same float
			// key, so ContainsKey can detect repeats. Example: step 0.5, toRight 1.2 gives key
			// 1.5.
			float key = Mathf.Ceil(toRight / step) * step;
			// When the budget runs out the walked edge is saved so the next frame continues from
			// there; the count includes keys that already existed.
			if (++count > countMax)
			{
				if (key > this._rigthGraphX)
				{
					this._rigthGraphX = key;
				}
				break;
			}
			// A placeholder with y = +infinity marks x as requested but unanswered, and stops it
			// being requested again.
			if (!this._addPoints[this._screenGraphGui.nlayer].ContainsKey(key))
			{
				this._addPoints[this._screenGraphGui.nlayer].Add(key, new PointDetail
				{
					y = float.PositiveInfinity
				});
				points.Add((decimal)key);
			}
			toRight += step;
		}
		float toLeft = this._leftGraphX;
		while (toLeft > left)
		{
			float key = Mathf.Ceil(toLeft / step) * step;
			if (++count > countMax)
			{
				if (key < this._leftGraphX)
				{
					this._leftGraphX = key;
				}
				break;
			}
			if (!this._addPoints[this._screenGraphGui.nlayer].ContainsKey(key))
			{
				this._addPoints[this._screenGraphGui.nlayer].Add(key, new PointDetail
				{
					y = float.PositiveInfinity
				});
				points.Add((decimal)key);
			}
			toLeft -= step;
		}
		// Sends the new keys and also collects any finished results.
		this._AddPointAndGetResult(points, true, false);
	}

	/// <summary>
	/// Adds midpoints between neighbouring samples whose y values differ by more than 4 / 2^level
	/// units, but only where the segment touches the visible band, so steep parts on screen get
	/// denser sampling.
	/// </summary>
	private void _DetalizeGraph()
	{
		List<decimal> points = new List<decimal>();
		float detalize = 4f / Mathf.Pow(2f, this._screenGraphGui_ScaleGrid);
		SortedList<float, PointDetail> sortedList = this._addPoints[this._screenGraphGui.nlayer];
		IList<PointDetail> values = sortedList.Values;
		IList<float> keys = sortedList.Keys;
		float y = this._screenGraphGui.scroll.y;
		float scaleLocal = this._screenGraphGui.scale;
		float height = this._screenGraphGui.rect.height;
		for (int i = 0; i < sortedList.Count - 1; i++)
		{
			// Graph y grows upward while screen y grows downward, hence the negation before adding
			// the scroll offset.
			float y1 = -values[i].y * scaleLocal + y;
			float y2 = -values[i + 1].y * scaleLocal + y;
			bool y1AboveBottom = y1 < height;
			bool y2AboveBottom = y2 < height;
			bool y1BelowTop = y1 > 0f;
			bool y2BelowTop = y2 > 0f;
			// Refine when either end is inside the view, or when one end is above the top and the
			// other below the bottom, so the segment crosses the whole view.
			if (y1AboveBottom && y1BelowTop || y2AboveBottom && y2BelowTop || !y1AboveBottom && !y2BelowTop || !y2AboveBottom && !y1BelowTop)
			{
				PointDetail pointDetail = values[i];
				PointDetail pointDetail2 = values[i + 1];
				// Placeholders (isVisual still false) are skipped unless an error flag is set, so
				// pairs are refined only once both ends have answers.
				if (pointDetail.isVisual && pointDetail2.isVisual || pointDetail.isError || pointDetail2.isError)
				{
					if (Mathf.Abs(pointDetail.y - pointDetail2.y) > detalize)
					{
						// Midpoints are not recorded locally here; they enter _addPoints when
						// their result arrives, through the new-key branch of
						// _AddPointAndGetResult.
						decimal middle = (decimal)(keys[i] + keys[i + 1]) / 2m;
						points.Add(middle);
					}
				}
			}
		}
		this._AddPointAndGetResult(points, false, false);
	}

	/// <summary>
	/// Queues x values on the worker for the current layer and, if isResultCheck, drains all
	/// finished results: a known x (a _GraphCalc placeholder) is updated in place, an unknown x (a
	/// midpoint or a typed point) is inserted; each is passed to the graph for drawing. isBig marks
	/// points typed on the x keypad, which also centre the graph and append an "x; y" line to the
	/// history.
	/// </summary>
	private void _AddPointAndGetResult(List<decimal> nums, bool isResultCheck = true, bool isBig = false)
	{
		if (nums.Count > 0)
		{
			this._threadCalc.AddPoint(nums, this._screenGraphGui.nlayer, isBig);
		}
		if (isResultCheck && this._threadCalc.isResult())
		{
			ThreadCalc.ResDetail[] resultAndRemove = this._threadCalc.GetResultAndRemove();
			for (int i = 0; i < resultAndRemove.Length; i++)
			{
				// Matching relies on the worker returning exactly the float x that was requested
				// as a key.
				if (this._addPoints[resultAndRemove[i].layer].ContainsKey(resultAndRemove[i].pos.x))
				{
					PointDetail pointDetail = this._addPoints[resultAndRemove[i].layer][resultAndRemove[i].pos.x];
					pointDetail.y = resultAndRemove[i].pos.y;
					pointDetail.isVisual = true;
					this._screenGraphGui.AddPoint(resultAndRemove[i].pos, resultAndRemove[i].layer, resultAndRemove[i].isBig);
					if (resultAndRemove[i].isBig)
					{
						// A typed x whose y is NaN or infinite is listed as "-.--" and does not
						// recentre the graph.
						if (!float.IsNaN(resultAndRemove[i].pos.y) && !float.IsInfinity(resultAndRemove[i].pos.y))
						{
							this._screenGraphGui.CenterPoint();
							if (_screenHistory != null)
							{
								this._screenHistory.AddTextLine(resultAndRemove[i].pos.x.ToString("0.00") + "; " + resultAndRemove[i].pos.y.ToString("0.00"));
								// Keeps only the five newest history lines by dropping the oldest.
								if (this._screenHistory.TextLineCount() > 5)
									this._screenHistory.RemoveTextLine(0);
							}
						}
						else
							if (_screenHistory != null)
							{
								this._screenHistory.AddTextLine(resultAndRemove[i].pos.x.ToString("0.00") + "; " + "-.--");
								if (this._screenHistory.TextLineCount() > 5)
									this._screenHistory.RemoveTextLine(0);
							}

					}
				}
				else
				{
					PointDetail pointDetail = new PointDetail
					{
						y = resultAndRemove[i].pos.y,
						isVisual = true,
						isBig = resultAndRemove[i].isBig,
						isError = resultAndRemove[i].isError
					};
					this._addPoints[resultAndRemove[i].layer].Add(resultAndRemove[i].pos.x, pointDetail);
					this._screenGraphGui.AddPoint(resultAndRemove[i].pos, resultAndRemove[i].layer, resultAndRemove[i].isBig);
					if (resultAndRemove[i].isBig)
					{
						this._screenGraphGui.CenterPoint();
						if (_screenHistory != null)
						{
							this._screenHistory.AddTextLine(resultAndRemove[i].pos.x.ToString("0.00") + "; " + resultAndRemove[i].pos.y.ToString("0.00"));
							if (this._screenHistory.TextLineCount() > 5)
								this._screenHistory.RemoveTextLine(0);
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Tracks one finger at a time and never starts a swipe on the graph page; Unity touch y counts
	/// from the screen bottom, so the rect covers the bottom band up to Screen.height - _panelY.
	/// </summary>
	protected override MonoBehaviourInput.ReturnTouchState OnTouch_Began(Touch t)
	{
		if (this._touchId == -1 && targetPageVH != -1)
		{
			Rect positionInGlobal = new Rect(0f, 0f, Screen.width, Screen.height - this._panelY);
			if (positionInGlobal.Contains(t.position))
			{
				this._touchId = t.fingerId;
				this._touchDeltaXY = Vector2.zero;
				this._dragPage = false;
				return MonoBehaviourInput.ReturnTouchState.ADD_WATCH;
			}
		}
		return MonoBehaviourInput.ReturnTouchState.NOTHING;
	}
	/// <summary>
	/// The drag flag latches once horizontal travel exceeds _REACT_SLIDE_X and beats accumulated
	/// vertical travel; from then on every delta moves the page target.
	/// </summary>
	protected override MonoBehaviourInput.ReturnTouchState OnTouch_Exists(Touch t)
	{
		this._touchDeltaXY += new Vector2(t.deltaPosition.x, Mathf.Abs(t.deltaPosition.y));
		this._drag |= (Mathf.Abs(this._touchDeltaXY.x) > this._REACT_SLIDE_X && Mathf.Abs(this._touchDeltaXY.x) > Mathf.Abs(this._touchDeltaXY.y));
		if (this._drag)
		{
			this._targetX += t.deltaPosition.x;
		}
		return MonoBehaviourInput.ReturnTouchState.NOTHING;
	}
	/// <summary>
	/// _touchDeltaXY is left intact so the following _Undrag can judge the finished swipe.
	/// </summary>
	protected override void OnTouch_Finish(Touch t)
	{
		this._touchId = -1;
		this._drag = false;
		this._dragPage = false;
	}

	/// <summary>
	/// Eases the roots toward _targetX and _targetY. In portrait the calculator screen stays put
	/// while the keypad moves between pages 0 and 1, then follows once the keypad passes one screen
	/// width (keypad at 1.5 widths puts the screen at 0.5); in landscape every root moves together.
	/// </summary>
	protected void _Move(bool imm = false)
	{
		// While the help box is open on the help page, the live offset cannot exceed that page's
		// own offset (two widths in portrait, one in landscape).
		if (targetPageVH == 2)
			if (_helpBoxGUI.isOpen)
			{
				if (isVertical)
				{
					if (_targetX > Screen.width * 2)
						_targetX = Screen.width * 2;
				} else
				{
					if (_targetX > Screen.width)
						_targetX = Screen.width;
				}
			}

		if (imm)
			this._rootKeyboard.x = this._targetX;
		else
			this._rootKeyboard.x = Mathf.SmoothDamp(this._rootKeyboard.x, this._targetX, ref this._targetVelocityX, 0.05f);

		this._rootScreen.x = this._rootKeyboard.x;

		if (this._rootScreen.x > 0f)
			this._rootScreen.x = 0f;
		if (isVertical)
		{
			if (this._rootKeyboard.x > Screen.width)
				this._rootScreen.x = this._rootKeyboard.x - Screen.width;
		}
		else
		{
			this._rootScreen.x = this._rootKeyboard.x;
		}
		this._rootGraph.x = this._rootScreen.x;
		this._rootKeyboard2.x = this._rootScreen.x;
		this._rootHelp.x = this._rootScreen.x;
		this._rootScreenHistory.x = this._rootScreen.x;

		// The three vertically sliding roots ease toward _targetY through one shared velocity
		// variable.
		this._rootKeyboard2.y = Mathf.SmoothDamp(this._rootKeyboard2.y, this._targetY, ref this._targetVelocityY, 0.04f);
		this._rootGraph.y = Mathf.SmoothDamp(this._rootGraph.y, this._targetY, ref this._targetVelocityY, 0.04f);
		this._rootScreenHistory.y = Mathf.SmoothDamp(this._rootScreenHistory.y, this._targetY, ref this._targetVelocityY, 0.04f);
	}
	/// <summary>
	/// Called every frame without a drag: a swipe longer than _REACT_CHANGE_SLIDE_X moves one page
	/// in its direction, clamped to the page range, and clears the delta so it acts once; otherwise
	/// the offset snaps to the nearest page unless a page was chosen explicitly. Example: on page 0
	/// a release after +80 px goes to page 1.
	/// </summary>
	protected void _Undrag()
	{
		if (Mathf.Abs(this._touchDeltaXY.x) > this._REACT_CHANGE_SLIDE_X && Mathf.Abs(this._touchDeltaXY.x) > Mathf.Abs(this._touchDeltaXY.y))
		{
			this._targetPage = Mathf.Clamp(this._targetPage + Mathf.RoundToInt(Mathf.Sign(this._touchDeltaXY.x)), this._PAGE_MIN, _page_Max);
			this._targetX = this._targetPage * Screen.width;
			this._touchDeltaXY = Vector2.zero;
			_dragPage = true;
		}
		else if (!this._dragPage)
		{
			this._TargetXCalc();
		}
		this._Move();
	}

	/// <summary>
	/// Sets only _targetX, not _targetPage, to the page offset nearest the keypad root. Example:
	/// width 800, keypad at 500 gives 800 (distance 300 beats 500).
	/// </summary>
	protected void _TargetXCalc()
	{
		float minDistance = 1E+06f;
		for (int i = this._PAGE_MIN; i <= _page_Max; i++)
		{
			int pageX = i * Screen.width;
			float distance = Mathf.Abs(this._rootKeyboard.x - pageX);
			if (minDistance > distance)
			{
				minDistance = distance;
				this._targetX = pageX;
			}
		}
	}

	/// <summary>
	/// Saves the expression lines and scroll, the graph scroll, scale and typed point, and the
	/// history lines, rebuilds all panels, then restores them, so rotation or a banner keeps the
	/// user's state.
	/// </summary>
	protected void _ReInit()
	{
		List<DSymbol[]> lines = null;
		Vector2 calcScroll = Vector2.zero;
		Vector2? bigPoint = null;
		Vector2? graphScroll = null;
		float graphScale = 1f;

		if (this._screenGraphGui != null)
		{
			graphScroll = this._screenGraphGui.targetScroll;
			graphScale = this._screenGraphGui.scale;
			if (this._screenGraphGui.IsBigPoints())
			{
				bigPoint = this._screenGraphGui.GetBigPoints();
			}
		}
		if (this._screenCalcGui != null)
		{
			lines = this._screenCalcGui.GetTextLineAll();
			calcScroll = this._screenCalcGui.targetScroll;

		}
		if (_screenHistory != null)
			_tlinesHistory = _screenHistory.GetTextLineAll();

		int page = this._targetPage;
		this._Clear();
		this._Init();
		this._RefreshButton();
		this._Refresh();
		this._GraphClear();
		this.fractionButtonVisible = this._ButtonDetect();
		// size still holds the previous dimensions here; on a rotation the page index is shifted
		// because landscape has no separate second keypad page. Example: landscape help page 1
		// becomes portrait page 2, and back.
		if (this._targetPage > 0 && isVertical != size.y > size.x)
		{
			if (isVertical)
			{
				page++;
			}
			else
			{
				page--;
			}
		}
		this._targetPage = page;
		this._targetX = this._targetPage * Screen.width;
		// Closes the x-entry panel; this only resets _targetY if it was open.
		this._Panel(false);

		if (_screenCalcGui != null && lines != null)
		{
			_screenCalcGui.SetTextLineAll(lines);
			_screenCalcGui.targetScroll = calcScroll;
			_screenCalcGui.scroll = calcScroll;
			// The restored expression continues on the last line.
			this._activeRowIndex = this._screenCalcGui.TextLineCount() - 1;
		}

		if (_screenGraphGui != null)
		{
			if (bigPoint != null)
			{
				// The typed point is redrawn on layer 0 only; the refinement samples were cleared
				// by _GraphClear and are requested again.
				this._screenGraphGui.AddPoint(bigPoint.Value, 0, true);
			}
			if (graphScroll != null)
			{
				this._screenGraphGui.scale = graphScale;
				this._screenGraphGui.targetScroll = graphScroll.Value;
				this._screenGraphGui.scroll = graphScroll.Value;
			}
		}

		if (_screenHistory != null && _tlinesHistory != null)
			_screenHistory.SetTextLineAll(_tlinesHistory);
	}

	/// <summary>
	/// Disposes every GUI element and detaches all panel clips so _Init can create them anew.
	/// </summary>
	protected void _Clear()
	{
		foreach (ElementGUI element in this.root.GetElements())
		{
			element.Dispose();
		}
		using (List<MovieClip>.Enumerator enumerator = this._panels.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				MovieClip panel = enumerator.Current;
				if (panel.parent != null)
				{
					panel.parent.removeChild(panel);
				}
			}
		}
		this._panels.Clear();
	}

	/// <summary>
	/// Lays out all panels from the current GUI size. Portrait keypad height is width / 1.09,
	/// landscape half that, and _panelY is the remaining height, at least _PANEL_Y_MIN. Example:
	/// 640 by 1136 portrait gives 640 / 1.09 ≈ 587.2 and _panelY ≈ 548.8. Element references are
	/// then looked up by the names the _Init helpers assign.
	/// </summary>
	protected void _Init()
	{
		if (isVertical)
			this._panelY = Reference.gui.height - Reference.gui.width / _PANEL_KEYBORD_FACTOR;
		else
			this._panelY = Reference.gui.height - Reference.gui.width / _PANEL_KEYBORD_FACTOR / 2;

		if (this._panelY < _PANEL_Y_MIN)
			this._panelY = _PANEL_Y_MIN;

		// Calculator screen spans from under the banner to the keypad top, overlapping it by one
		// border.
		MovieClip movieClip = this._InitScreenBorder(new Rect(0f, _bannerSizeMain, Reference.gui.width, this._panelY + this._SPACE_BORDER.y - _bannerSizeMain));
		this._panels.Add(movieClip);
		this._rootScreen.addChild(movieClip);

		// Portrait puts the two keypads a screen apart (page 0 layout at -width) inside one root;
		// landscape puts them side by side in the two halves.
		if (isVertical)
		{
			movieClip = this._InitButtonBorder(new Rect(0f, this._panelY, Reference.gui.width, Reference.gui.height - this._panelY), this.maskButtonPage1, 0);
			this._panels.Add(movieClip);
			this._rootKeyboard.addChild(movieClip);

			movieClip = this._InitButtonBorder(new Rect(0f - Reference.gui.width, this._panelY, Reference.gui.width, Reference.gui.height - this._panelY), this.maskButtonPage0, 0);
			this._panels.Add(movieClip);
			this._rootKeyboard.addChild(movieClip);
		}
		else
		{
			movieClip = this._InitButtonBorder(new Rect(Reference.gui.width / 2f, this._panelY, Reference.gui.width / 2f, Reference.gui.height - this._panelY), this.maskButtonPage1, 0);
			this._panels.Add(movieClip);
			this._rootKeyboard.addChild(movieClip);

			movieClip = this._InitButtonBorder(new Rect(0f, this._panelY, Reference.gui.width / 2f, Reference.gui.height - this._panelY), this.maskButtonPage0, 0);
			this._panels.Add(movieClip);
			this._rootKeyboard.addChild(movieClip);
		}

		// Scale is taken from a full-width page 0 keypad in both orientations, and graphBottom
		// leaves one button row of that size under the graph.
		float buttonScale = this._GetButtonScale(new Rect(0f - Reference.gui.width, this._panelY, Reference.gui.width, Reference.gui.height - this._panelY), this.maskButtonPage0);
		float graphBottom = Reference.gui.height - (this._BUTTON_CELL.y + this._SPACE.y) * buttonScale;

		movieClip = this._InitGraphBorder(new Rect(Reference.gui.width, 0f + _bannerSizeGraph, Reference.gui.width, graphBottom - _bannerSizeGraph));
		this._panels.Add(movieClip);
		this._rootGraph.addChild(movieClip);
		if (isVertical)
		{

			// The graph keypad starts near the bottom of the screen so only its top row shows;
			// _Panel slides it up when x entry begins.
			movieClip = this._InitButtonBorder(new Rect(Reference.gui.width, graphBottom - _SPACE_BORDER.y, Reference.gui.width, Reference.gui.height - this._panelY), this.maskButtonPage2, 1);
			this._panels.Add(movieClip);
			this._rootKeyboard2.addChild(movieClip);
		} else
		{
			movieClip = this._InitButtonBorder(new Rect(Reference.gui.width, graphBottom - _SPACE_BORDER.y, Reference.gui.width / 2, Reference.gui.height - this._panelY + this._SPACE_BORDER.y), this.maskButtonPage2, 1);
			this._panels.Add(movieClip);
			this._rootKeyboard2.addChild(movieClip);
			// Landscape only: the history screen takes the right half beside the graph keypad, so
			// _screenHistory is null in portrait and every use of it checks for that.
			movieClip = this._InitScreenHistoryBorder(new Rect(Reference.gui.width * 1.5f, graphBottom - _SPACE_BORDER.y, Reference.gui.width / 2f, Reference.gui.height - this._panelY + this._SPACE_BORDER.y));
			this._panels.Add(movieClip);
			this._rootScreenHistory.addChild(movieClip);
		}

		movieClip = this._InitHelpBorder(new Rect(0f - Reference.gui.width, _bannerSizeHelp, Reference.gui.width, Reference.gui.height - _bannerSizeHelp));
		this._panels.Add(movieClip);
		this._rootHelp.addChild(movieClip);

		MovieClip boxClip = this.CreateMC("HelpScreen.swf", "Menu");
		MovieClip pagesClip = this.CreateMC("HelpScreen.swf", "Pages");
		pagesClip.name = "pages";
		boxClip.addChild(pagesClip);
		this._helpBoxGUI = this.Add<HelpBoxGUI>(boxClip);
		// Found by the name _InitHelpBorder assigned.
		_screenHelpGui = this.root.GetElement("ScreenHelp") as ScrollGUI;
		this._helpBoxGUI.SetParentGUIScroll(this._screenHelpGui);

		_screenHistory = this.root.GetElement("ScreenHistory") as MathScreenGUI;
		if (_screenHistory != null)
		{
			_screenHistory.colorPrime = new Color(0.15f, 0.15f, 0.15f);
			_screenHistory.colorSecond = new Color(0.15f, 0.15f, 0.15f, 0.7f);
			_screenHistory.space = new Vector2(3f, 3f);
			_screenHistory.spaceRow = 10f;
			_screenHistory.timeScroll = 0.06f;
			_screenHistory.pageName = "MainScreen";
			_screenHistory.scale = 0.6f;
			_screenHistory.isSnapUp = true;
			_screenHistory.visible = !isVertical;
		}

		this._screenCalcGui = (this.root.GetElement("ScreenCalc") as MathScreenGUI);
		this._screenCalcGui.colorPrime = new Color(0.15f, 0.15f, 0.15f);
		this._screenCalcGui.colorSecond = new Color(0.15f, 0.15f, 0.15f, 0.7f);
		this._screenCalcGui.space = new Vector2(3f, 3f);
		this._screenCalcGui.spaceRow = 10f;
		this._screenCalcGui.timeScroll = 0.06f;
		this._screenCalcGui.pageName = "MainScreen";
		this._screenCalcGui.scale = 0.6f;

		this._screenGraphGui = (this.root.GetElement("ScreenGraph") as GraphGUI);
		this._screenGraphGui.timeScroll = 0.06f;
		this._screenGraphGui.step = 10f;
		this._screenGraphGui.Center();
		this._screenGraphGui.scale = 50f;

		// These four share one keypad cell (17 followed by 37, 38, 39 in _InitButton); Button_42
		// is the x-entry label on the graph keypad.
		this._buttonIs = (this.root.GetElement("Button_17") as ButtonGUI);
		this._buttonFractionCh = (this.root.GetElement("Button_37") as ButtonGUI);
		this._buttonFractionCh2 = (this.root.GetElement("Button_38") as ButtonGUI);
		this._buttonFun = (this.root.GetElement("Button_39") as ButtonGUI);
		this._textLabel = (this.root.GetElement("Button_42") as LabelGUI);
		this._textLabel.text = string.Empty;

		// Assigned again now that the references exist, so the setter applies the visibility.
		this.fractionButtonVisible = 0;
	}

	/// <summary>
	/// Each panel helper insets the given rect by _SPACE_BORDER on every side and names its element
	/// for later lookup.
	/// </summary>
	protected MovieClip _InitGraphBorder(Rect rect)
	{
		GraphGUI graphGUI = this.Add<GraphGUI>(this.CreateMC("MainScreen.swf", "Screen_Graph"));
		graphGUI.scaleArrow = 0.15f;
		graphGUI.rect = new Rect(rect.x + this._SPACE_BORDER.x, rect.y + this._SPACE_BORDER.y, rect.width - this._SPACE_BORDER.x * 2f, rect.height - this._SPACE_BORDER.y * 2f);
		graphGUI.pageName = "MainScreen";
		graphGUI.name = "ScreenGraph";
		graphGUI.borderClip = new Vector2(2f, 2f);
		return graphGUI.mc;
	}

	protected MovieClip _InitHelpBorder(Rect rect)
	{
		ScrollGUI scrollGUI = this.Add<ScrollGUI>(this.CreateMC("MainScreen.swf", "Screen_Help"));
		scrollGUI.scaleArrow = 0.15f;
		scrollGUI.timeScroll = 0.06f;
		scrollGUI.rect = new Rect(rect.x + this._SPACE_BORDER.x, rect.y + this._SPACE_BORDER.y, rect.width - this._SPACE_BORDER.x * 2f, rect.height - this._SPACE_BORDER.y * 2f);
		scrollGUI.pageName = "MainScreen";
		scrollGUI.name = "ScreenHelp";
		scrollGUI.borderClip = new Vector2(5f, 5f);
		return scrollGUI.mc;
	}

	protected MovieClip _InitScreenBorder(Rect rect)
	{
		MathScreenGUI mathScreenGUI = this.Add<MathScreenGUI>(this.CreateMC("MainScreen.swf", "Screen_0"));
		mathScreenGUI.borderClip = new Vector2(5f, 5f);
		mathScreenGUI.borderText = this._SPACE_BORDER_SCREEN;
		mathScreenGUI.scaleArrow = 0.35f;
		mathScreenGUI.rect = new Rect(rect.x + this._SPACE_BORDER.x, rect.y + this._SPACE_BORDER.y, rect.width - this._SPACE_BORDER.x * 2f, rect.height - this._SPACE_BORDER.y * 2f);
		mathScreenGUI.name = "ScreenCalc";
		return mathScreenGUI.mc;
	}

	protected MovieClip _InitScreenHistoryBorder(Rect rect)
	{
		MathScreenGUI mathScreenGUI = this.Add<MathScreenGUI>(this.CreateMC("MainScreen.swf", "Screen_0"));
		mathScreenGUI.borderClip = new Vector2(5f, 5f);
		mathScreenGUI.borderText = this._SPACE_BORDER_SCREEN;
		mathScreenGUI.scaleArrow = 0.2f;
		mathScreenGUI.rect = new Rect(rect.x + this._SPACE_BORDER.x, rect.y + this._SPACE_BORDER.y, rect.width - this._SPACE_BORDER.x * 2f, rect.height - this._SPACE_BORDER.y * 2f);
		mathScreenGUI.name = "ScreenHistory";
		return mathScreenGUI.mc;
	}

	/// <summary>
	/// Largest scale at which all columns and rows fit, using one cell plus spacing per slot.
	/// Example: 640 by 587 with 4 by 5 cells gives min(160 / 153, 117.4 / 111) ≈ min(1.046, 1.058)
	/// = 1.046.
	/// </summary>
	protected float _GetButtonScale(Rect rect, int[,] mask)
	{
		float a = rect.width / mask.GetLength(1) / (this._BUTTON_CELL.x + this._SPACE.x);
		float b = rect.height / mask.GetLength(0) / (this._BUTTON_CELL.y + this._SPACE.y);
		return Mathf.Min(a, b);
	}

	/// <summary>
	/// After the border inset, the rect is moved in by half a scaled cell and shrunk by a scaled
	/// cell plus one spacing, so it spans button centres; _InitButton's step of (width + spacing) /
	/// (columns - 1) then puts the first and last columns at the edges.
	/// </summary>
	protected MovieClip _InitButtonBorder(Rect rect, int[,] mask, int panel)
	{
		rect.x += this._SPACE_BORDER.x;
		rect.y += this._SPACE_BORDER.y;
		rect.width -= this._SPACE_BORDER.x * 2f;
		rect.height -= this._SPACE_BORDER.y * 2f;
		float buttonScale = this._GetButtonScale(rect, mask);
		rect.x += this._BUTTON_CELL.x / 2f * buttonScale;
		rect.y += this._BUTTON_CELL.y / 2f * buttonScale;
		rect.width -= this._BUTTON_CELL.x * buttonScale + this._SPACE.x;
		rect.height -= this._BUTTON_CELL.y * buttonScale + this._SPACE.y;
		return this._InitButton(buttonScale, rect, mask, panel);
	}

	/// <summary>
	/// Places one button per mask cell at a grid position. A -2 cell stores its position, and the
	/// next button is centred between that and its own cell; for page 1's bottom row {-2, 0, 13,
	/// 17}, button 0 lands halfway between columns 0 and 1. Id 17 also places 37, 38 and 39 on its
	/// spot.
	/// </summary>
	protected MovieClip _InitButton(float scale, Rect rect, int[,] mask, int panel)
	{
		Vector2 savePoint = Vector2.zero;
		MovieClip movieClip = this.CreateMC("Empty");
		for (int i = 0; i < mask.GetLength(0); i++)
		{
			for (int j = 0; j < mask.GetLength(1); j++)
			{
				if (mask[i, j] != -1)
				{
					Vector2 pos = new Vector2(Mathf.Floor(rect.x + (rect.width + this._SPACE.x) / (mask.GetLength(1) - 1) * j), Mathf.Floor(rect.y + (rect.height + this._SPACE.y) / (mask.GetLength(0) - 1) * i));
					if (mask[i, j] != -2)
					{
						this.ConfigButton(movieClip, mask[i, j], scale, ref pos, ref savePoint, panel);
						if (mask[i, j] == 17)
						{
							this.ConfigButton(movieClip, 37, scale, ref pos, ref savePoint, panel);
							this.ConfigButton(movieClip, 38, scale, ref pos, ref savePoint, panel);
							this.ConfigButton(movieClip, 39, scale, ref pos, ref savePoint, panel);
						}
					}
					else
					{
						savePoint = pos;
					}
				}
			}
		}
		return movieClip;
	}

	/// <summary>
	/// Panel 0 buttons use the calculator handlers, others the graph-keypad handlers. A zero
	/// savePoint means none; after it is used, pos keeps the shifted x because it is passed by
	/// reference, so buttons added right after it share that spot.
	/// </summary>
	protected void ConfigButton(MovieClip root, int mask, float scale, ref Vector2 pos, ref Vector2 savePoint, int panel)
	{
		ElementGUI elementGUI = (panel == 0) ? this.AddButton(mask) : this.AddButton2(mask);
		root.addChild(elementGUI.mc);
		if (savePoint != Vector2.zero)
		{
			pos.x = Mathf.Lerp(savePoint.x, pos.x, 0.5f);
			savePoint = Vector2.zero;
		}
		elementGUI.mc.x = pos.x;
		elementGUI.mc.y = pos.y;
		elementGUI.mc.scaleX = scale;
		elementGUI.mc.scaleY = scale;
	}

	/// <summary>
	/// Clip and element are named "Button_" + id and userData holds the id, which is how the click
	/// handlers and _RefreshButton find the button again. Id 42 becomes a label and id 28 a
	/// two-state toggle starting from _isRad.
	/// </summary>
	protected ElementGUI AddButton(int type)
	{
		ElementGUI elementGUI;
		MovieClip movieClip = this.CreateMC("Button_" + type);
		if (type == 42)
		{
			elementGUI = this.Add<LabelGUI>(movieClip);
			(elementGUI as LabelGUI).click += this._Button_Click_LabelGUI_Event;
		}
		else if (type == 28)
		{
			elementGUI = this.Add<ButtonRagDegGUI>(movieClip);
			(elementGUI as ButtonRagDegGUI).state = this._isRad ? 0 : 1;
			(elementGUI as ButtonRagDegGUI).click += this._Button_Click_Rad_Deg_Event;
		}
		else
		{
			elementGUI = this.Add<ButtonGUI>(movieClip);
			(elementGUI as ButtonGUI).click += this._Button_Click_Event;
			(elementGUI as ButtonGUI).down += this._Button_Down_Event;
			(elementGUI as ButtonGUI).up += this._Button_Up_Event;
		}
		elementGUI.name = "Button_" + type;
		elementGUI.userData = type;
		return elementGUI;
	}

	/// <summary>
	/// Graph keypad buttons get only a click handler; these are shown on the graph page, where
	/// OnTouch_Began never starts a swipe.
	/// </summary>
	protected ElementGUI AddButton2(int type)
	{
		ElementGUI elementGUI;
		MovieClip movieClip = this.CreateMC("Button_" + type);
		if (type == 42)
		{
			elementGUI = this.Add<LabelGUI>(movieClip);
			(elementGUI as LabelGUI).click += this._Button_Click_LabelGUI_Event;
		}
		else
		{
			elementGUI = this.Add<ButtonGUI>(movieClip);
			(elementGUI as ButtonGUI).click += this._Button_Click_Event2;
		}
		elementGUI.name = "Button_" + type;
		elementGUI.userData = type;
		return elementGUI;
	}

	protected void _Button_Click_Event2(ButtonGUI b, MouseEvent e)
	{
		this._ButtonClick_Panel2((int)b.userData);
	}

	/// <summary>
	/// Clicks within the drag window are ignored so a swipe across the keys does not press them.
	/// </summary>
	protected void _Button_Click_LabelGUI_Event(LabelGUI b, MouseEvent e)
	{
		if (!this._dragLateupdate)
		{
			this._ButtonClick_Panel2((int)b.userData);
		}
	}

	protected void _Button_Click_Rad_Deg_Event(ButtonRagDegGUI b, MouseEvent e)
	{
		if (!this._dragLateupdate)
		{
			this._ButtonClick((int)b.userData);
		}
	}

	protected void _Button_Click_Event(ButtonGUI b, MouseEvent e)
	{
		if (!this._dragLateupdate)
		{
			this._ButtonClick((int)b.userData);
		}
	}

	protected void _Button_Down_Event(ButtonGUI b, MouseEvent e)
	{
		if (!this._dragLateupdate)
		{
			this._ButtonDown((int)b.userData);
		}
	}

	protected void _Button_Up_Event(ButtonGUI b, MouseEvent e)
	{
		if (!this._dragLateupdate)
		{
			this._ButtonUp((int)b.userData);
		}
	}

	/// <summary>
	/// Holding button 10 schedules a full reset after _TIME_TO_RESET; the normal click still
	/// deletes one character.
	/// </summary>
	protected void _ButtonDown(int id)
	{
		if (id != 10)
			return;

		this.LateCall(this._TIME_TO_RESET, this._ResetAll_Event);
	}

	/// <summary>
	/// Releasing button 10 early cancels the scheduled reset.
	/// </summary>
	protected void _ButtonUp(int id)
	{
		if (id != 10)
			return;

		this.BreakLateCall(this._ResetAll_Event);
	}

	/// <summary>
	/// Clears the answer and expression state and redraws the current line empty; earlier screen
	/// lines stay.
	/// </summary>
	protected void _ResetAll_Event()
	{
		if (!this._dragLateupdate)
		{
			this._lastResult = string.Empty;
			this._Clear_State();
			this._Refresh();
			this._RefreshButton();
		}
	}

	/// <summary>
	/// The unsubscribe is wrapped because the messaging object may already be torn down during
	/// shutdown.
	/// </summary>
	protected override void OnDestroy()
	{
		base.OnDestroy();

		this._threadCalc.Dispose();


		try {
			if (Reference.mess != null)
				Reference.mess.Remove(GUIEvent.ADS_SHOW_BANNER, _AdsShowBanner_Event);
		} catch(Exception) { }
	}

	/// <summary>
	/// Resets the expression, cursor and fraction state; _lastResult is kept, so an operator
	/// pressed next can reuse it.
	/// </summary>
	protected void _Clear_State()
	{
		this._rowString = string.Empty;
		this._rowStringLast = string.Empty;
		this._rowStringLastHack = string.Empty;
		this._activeStringIndex = 0;
		this.fractionButtonVisible = 0;
		this._fractionDeep = 0;
		this._isDownFraction = false;
	}

	/// <summary>
	/// Landscape has one page fewer because both keypads share a single page.
	/// </summary>
	public int _page_Max {
		get {
			if (isVertical)
				return _PAGE_MAX;
			return _PAGE_MAX - 1;
		}
	}

	/// <summary>
	/// Exposes pages in portrait numbering (-1 graph, 0 and 1 keypads, 2 help); in landscape the
	/// stored page 1 is reported as 2, and a requested 1 or 2 is stored as 0 or 1.
	/// </summary>
	public int targetPageVH {
		get {
			if (!isVertical && _targetPage > 0)
				return _targetPage + 1;
			return _targetPage;
		}
		set {
			if (!isVertical && value > 0)
				_targetPage = value - 1;
			else
				_targetPage = value;
		}
	}

	public bool isVertical {
		get {
			return Screen.height > Screen.width;
		}
	}

	/// <summary>
	/// Shows exactly one of the four buttons sharing the "=" cell; values outside 0 to 3 hide all
	/// of them, and nothing is shown until _Init has found the buttons.
	/// </summary>
	public int fractionButtonVisible
	{
		get
		{
			return this._fractionButtonVisible;
		}
		set
		{
			this._fractionButtonVisible = value;
			if (this._buttonIs == null || this._buttonFractionCh == null || this._buttonFractionCh2 == null)
				return;

			this._buttonIs.mc.visible = false;
			this._buttonFractionCh.mc.visible = false;
			this._buttonFractionCh2.mc.visible = false;
			this._buttonFun.mc.visible = false;
			switch (value)
			{
				case 0: this._buttonIs.mc.visible = true; break;
				case 1: this._buttonFractionCh.mc.visible = true; break;
				case 2: this._buttonFractionCh2.mc.visible = true; break;
				case 3: this._buttonFun.mc.visible = true; break;
			}
		}
	}

	/// <summary>
	/// Always writes to the last screen line; with isCur the "C" cursor marker is placed into the
	/// text.
	/// </summary>
	protected void _RefreshCurrentLine(bool isCur)
	{
		if (isCur)
		{
			this._screenCalcGui.SetTextLine(this._screenCalcGui.TextLineCount() - 1, this._InsertCursorInString(this._rowString));
		}
		else
		{
			this._screenCalcGui.SetTextLine(this._screenCalcGui.TextLineCount() - 1, this._rowString);
		}
	}

	/// <summary>
	/// Reads _rowString directly. If the character before the cursor is a '#' placeholder it is
	/// replaced by "C" rather than added to. Example: "[#|#]" with cursor 2 becomes "[C|#]".
	/// </summary>
	protected string _InsertCursorInString(string str)
	{
		if (this._rowString.Length > 0 && this._rowString[this._activeStringIndex - 1] == '#')
		{
			return this._rowString.Remove(this._activeStringIndex - 1, 1).Insert(this._activeStringIndex - 1, "C");
		}
		return this._rowString.Insert(this._activeStringIndex, "C");
	}

	protected void _Refresh()
	{
		if (this._activeRowIndex >= this._screenCalcGui.TextLineCount())
		{
			this._activeRowIndex = this._screenCalcGui.TextLineCount();
			this._screenCalcGui.AddTextLine(new DSymbol[0]);
		}
		if (!string.IsNullOrEmpty(this._rowStringLastHack) && !string.IsNullOrEmpty(this._rowString))
		{
			this._screenCalcGui.flagImm = true;
		}
		this._RefreshCurrentLine(true);
		this._rowStringLastHack = this._rowString;
		this._screenCalcGui.targetScroll += new Vector2(0f, -10000f);
		Vector2 textLineSize = this._screenCalcGui.GetTextLineSize(this._screenCalcGui.TextLineCount() - 1);
		float room = this._screenCalcGui.rect.width - textLineSize.x - this._screenCalcGui.borderText.x - this._screenCalcGui.borderClip.x;
		if (room < 0f)
		{
			this._screenCalcGui.targetScroll += new Vector2(room, 0f);
		}
		this._screenCalcGui.ClampScroll();
	}

	/// <summary>
	/// Adds the result line and moves the active row two ahead, past the result to a fresh line
	/// that _Refresh will create; above _ROW_MAX the top lines are removed. Example: active row 3
	/// becomes 5, two lines are dropped and it returns to 3.
	/// </summary>
	protected void _AddText(string str)
	{
		this._screenCalcGui.AddTextLine(str);
		this._activeRowIndex += 2;
		while (this._activeRowIndex > this._ROW_MAX)
		{
			this._activeRowIndex--;
			this._screenCalcGui.RemoveTextLine(0);
		}
	}

	/// <summary>
	/// Edits the x-entry label on the graph keypad, then plays the click sound.
	/// </summary>
	protected void _ButtonClick_Panel2(int id)
	{
		switch (id)
		{
		case 0:
		case 1:
		case 2:
		case 3:
		case 4:
		case 5:
		case 6:
		case 7:
		case 8:
		case 9:
			// At most five characters, or six when the first is a minus sign.
			if (this._textLabel.text.Length < 5 || (this._textLabel.text[0] == '-' && this._textLabel.text.Length < 6))
			{
				this._textLabel.text += id.ToString();
			}
			break;

		// Toggles a leading minus sign, or starts the entry with one.
		case 40:
			if (this._textLabel.text.Length > 0)
			{
				if (this._textLabel.text[0] == '-')
				{
					this._textLabel.text = this._textLabel.text.Remove(0, 1);
				}
				else
				{
					this._textLabel.text = "-" + this._textLabel.text;
				}
			}
			else
			{
				this._textLabel.text = "-";
			}
			break;

		// Parses with the invariant culture so '.' is always the decimal point; text that does not
		// parse (such as "-" alone) sends nothing. The result is not collected here but on a later
		// _GraphCalc drain.
		case 41:
			decimal x;
			if (decimal.TryParse(this._textLabel.text, NumberStyles.Number, CultureInfo.InvariantCulture, out x))
			{
				List<decimal> points = new List<decimal>();
				points.Add(x);
				this._AddPointAndGetResult(points, false, true);
			}
			this._Panel(false);
			break;

		// Tapping the label starts a fresh entry and slides the keypad up.
		case 42:
			this._textLabel.text = string.Empty;
			this._Panel(true);
			break;

		// Returns to page 0 and closes the entry panel.
		case 43:
			this._toPage = 0;
			this._Panel(false);
			this._textLabel.text = string.Empty;
			break;

		case 44:
			this._textLabel.text = string.Empty;
			break;
		// Adds a point only if there is none yet and fewer than four characters excluding the
		// sign; an empty entry gets "0.".
		case 13:
			if (this._textLabel.text.TrimStart('-').Length < 4 && this._textLabel.text.IndexOf(".") == -1)
			{
				if (this._textLabel.text.Length == 0)
				{
					this._textLabel.text += "0.";
				}
				else
				{
					this._textLabel.text += ".";
				}
			}
			break;
		}
		_ButtonForUserReact();
	}

	/// <summary>
	/// Slides the graph keypad up by maskButtonPage2.GetLength(1), its column count of 4, times one
	/// scaled row height; closing returns it to 0. The guard stops repeated opens from adding up.
	/// Example: scale 1.046 gives 111 * 1.046 * 4 ≈ 464 units.
	/// </summary>
	protected void _Panel(bool isOpen)
	{
		if (this._isPanelOpen != isOpen)
		{
			this._isPanelOpen = isOpen;
			if (this._isPanelOpen)
			{
				float buttonScale = this._GetButtonScale(new Rect(-Reference.gui.width, this._panelY, Reference.gui.width, Reference.gui.height - this._panelY), this.maskButtonPage0);
				float rowHeight = (this._BUTTON_CELL.y + this._SPACE.y) * buttonScale;
				this._targetY -= rowHeight * this.maskButtonPage2.GetLength(1);
			}
			else
			{
				this._targetY = 0f;
			}
		}
	}

	/// <summary>
	/// Each rule inspects the text just before the cursor through the _Check_ helpers. A digit may
	/// follow a digit only while the number run is under 20 characters; otherwise it may start
	/// after '(', a block end, an operator, a fraction slot, a name marker, 'U' or 'D', a dot, or
	/// on an empty row.
	/// </summary>
	private bool _IsRule_Nums()
	{
		return this._Check_IsEndNumber() && this._Check_IsMin20() || (this._Check_IsbktStart() || this._Check_IsEndBlock() || this._Check_IsEndMathS() || this._Check_IsStartCenterFraction() || this._Check_IsFun() || this._Check_IsEndUD() || this._Check_IsEmpty() || this._Check_IsDot());
	}

	/// <summary>
	/// A dot is allowed only when the current number has none and the position could start or
	/// continue a number.
	/// </summary>
	private bool _IsRule_Dot()
	{
		return this._Check_IsCanDot() && (this._Check_IsEndNumber() || this._Check_IsEndNumber() || this._Check_IsbktStart() || this._Check_IsEndBlock() || this._Check_IsEndMathS() || this._Check_IsStartCenterFraction() || this._Check_IsFun() || this._Check_IsEndUD() || this._Check_IsEmpty());
	}

	/// <summary>
	/// Binary operators and the postfix buttons below need a finished operand before the cursor:
	/// digit, ')', constant, fraction end, 'M', 'X', or an empty row with a reusable last answer.
	/// </summary>
	private bool _IsRule_Mul()
	{
		return this._IsCanAddRowLastResult() || this._Check_IsEndNumber() || this._Check_IsbktEnd() || this._Check_IsEndConst() || this._Check_IsEndFraction() || this._Check_IsEndM() || this._Check_IsX();
	}

	private bool _IsRule_Div()
	{
		return this._IsCanAddRowLastResult() || this._Check_IsEndNumber() || this._Check_IsbktEnd() || this._Check_IsEndConst() || this._Check_IsEndFraction() || this._Check_IsEndM() || this._Check_IsX();
	}

	private bool _IsRule_Plus()
	{
		// Plus may also follow '('.
		return this._IsCanAddRowLastResult() || this._Check_IsEndNumber() || this._Check_IsbktEnd() || this._Check_IsEndConst() || this._Check_IsEndFraction() || this._Check_IsEndM() || this._Check_IsX() || this._Check_IsbktStart();
	}

	private bool _IsRule_Minus()
	{
		// Minus may also start an operand: on an empty row, after a name marker, in a fraction
		// slot, after either bracket, or after an operator that does not itself follow '-'.
		// Example: "5-" allows "5--", after which a third minus is refused.
		return this._IsCanAddRowLastResult() || this._Check_IsEmpty() || this._Check_IsFun() || this._Check_IsStartCenterFraction() || this._Check_IsEndNumber() || this._Check_Isbkt() || this._Check_IsEndConst() || this._Check_IsEndFraction() || this._Check_IsEndM() || this._Check_IsEndMathSExceptDoubleMinus() || this._Check_IsX();
	}

	private bool _IsRule_Procent()
	{
		return this._IsCanAddRowLastResult() || this._Check_IsEndNumber() || this._Check_IsbktEnd() || this._Check_IsEndConst() || this._Check_IsEndFraction() || this._Check_IsEndM() || this._Check_IsX();
	}

	/// <summary>
	/// A fraction may start wherever an operand may start, and also after a digit or constant.
	/// </summary>
	private bool _IsRule_Fract()
	{
		return this._Check_IsEndNumber() || this._Check_IsbktStart() || this._Check_IsEndBlock() || this._Check_IsEndMathS() || this._Check_IsStartCenterFraction() || this._Check_IsFun() || this._Check_IsEndConst() || this._Check_IsEndUD() || this._Check_IsEmpty();
	}

	private bool _IsRule_OpenBkt()
	{
		return this._Check_IsStartCenterFraction() || this._Check_IsbktStart() || this._Check_IsEndBlock() || this._Check_IsFun() || this._Check_IsEndUD() || this._Check_IsEndMathS() || this._Check_IsEmpty();
	}

	/// <summary>
	/// ')' closes after anything that ends an operand.
	/// </summary>
	private bool _IsRule_CloseBkt()
	{
		return this._Check_IsbktEnd() || this._Check_IsEndBlock() || this._Check_IsEndNumber() || this._Check_IsEndConst() || this._Check_IsEndFraction() || this._Check_IsEndM() || this._Check_IsFun() || this._Check_IsX();
	}

	/// <summary>
	/// Function names, constants and X go wherever a new operand may start.
	/// </summary>
	private bool _IsRule_Sin()
	{
		return this._Check_IsEndMathS() || this._Check_IsbktStart() || this._Check_IsEndBlock() || this._Check_IsStartCenterFraction() || this._Check_IsFun() || this._Check_IsEndUD() || this._Check_IsEmpty();
	}

	private bool _IsRule_Cos()
	{
		return this._Check_IsEndMathS() || this._Check_IsbktStart() || this._Check_IsEndBlock() || this._Check_IsStartCenterFraction() || this._Check_IsFun() || this._Check_IsEndUD() || this._Check_IsEmpty();
	}

	private bool _IsRule_Tan()
	{
		return this._Check_IsEndMathS() || this._Check_IsbktStart() || this._Check_IsEndBlock() || this._Check_IsStartCenterFraction() || this._Check_IsFun() || this._Check_IsEndUD() || this._Check_IsEmpty();
	}

	private bool _IsRule_Ln()
	{
		return this._Check_IsEndMathS() || this._Check_IsbktStart() || this._Check_IsEndBlock() || this._Check_IsStartCenterFraction() || this._Check_IsFun() || this._Check_IsEndUD() || this._Check_IsEmpty();
	}

	private bool _IsRule_Log()
	{
		return this._Check_IsEndMathS() || this._Check_IsbktStart() || this._Check_IsEndBlock() || this._Check_IsStartCenterFraction() || this._Check_IsFun() || this._Check_IsEndUD() || this._Check_IsEmpty();
	}

	private bool _IsRule_Pi()
	{
		return this._Check_IsEndMathS() || this._Check_IsbktStart() || this._Check_IsEndBlock() || this._Check_IsStartCenterFraction() || this._Check_IsFun() || this._Check_IsEndUD() || this._Check_IsEmpty();
	}

	private bool _IsRule_E()
	{
		return this._Check_IsEndMathS() || this._Check_IsbktStart() || this._Check_IsEndBlock() || this._Check_IsStartCenterFraction() || this._Check_IsFun() || this._Check_IsEndUD() || this._Check_IsEmpty();
	}

	/// <summary>
	/// Powers attach to a finished operand or directly to a function name marker.
	/// </summary>
	private bool _IsRule_Pow()
	{
		return this._IsCanAddRowLastResult() || this._Check_IsEndNumber() || this._Check_IsFun() || this._Check_IsEndConst() || this._Check_IsX() || this._Check_IsbktEnd();
	}

	private bool _IsRule_Pow2()
	{
		return this._IsCanAddRowLastResult() || this._Check_IsEndNumber() || this._Check_IsFun() || this._Check_IsEndConst() || this._Check_IsX() || this._Check_IsbktEnd();
	}

	/// <summary>
	/// Root blocks follow the operand-start positions except 'U' and 'D'.
	/// </summary>
	private bool _IsRule_Sqrt()
	{
		return this._Check_IsEndMathS() || this._Check_IsbktStart() || this._Check_IsEndBlock() || this._Check_IsStartCenterFraction() || this._Check_IsFun() || this._Check_IsEmpty();
	}

	private bool _IsRule_Sqrt3()
	{
		return this._Check_IsEndMathS() || this._Check_IsbktStart() || this._Check_IsEndBlock() || this._Check_IsStartCenterFraction() || this._Check_IsFun() || this._Check_IsEmpty();
	}

	private bool _IsRule_Factorial()
	{
		return this._IsCanAddRowLastResult() || this._Check_IsEndNumber() || this._Check_IsbktEnd() || this._Check_IsEndConst() || this._Check_IsEndFraction() || this._Check_IsEndM() || this._Check_IsX();
	}

	private bool _IsRule_X()
	{
		return this._Check_IsEndMathS() || this._Check_IsbktStart() || this._Check_IsEndBlock() || this._Check_IsStartCenterFraction() || this._Check_IsFun() || this._Check_IsEndUD() || this._Check_IsEmpty();
	}

	private bool _IsNotMax()
	{
		return this._rowString.Length < this._IN_ROW_MAX;
	}

	/// <summary>
	/// Dispatches a calculator button id. The row is snapshotted first so the screen and button
	/// states are refreshed only when the text changed; afterwards the shared "=" cell is updated
	/// and the click sound played.
	/// </summary>
	protected void _ButtonClick(int id)
	{
		string rowString = this._rowString;
		switch (id)
		{
		case 0:
		case 1:
		case 2:
		case 3:
		case 4:
		case 5:
		case 6:
		case 7:
		case 8:
		case 9:
			if (this._IsRule_Nums() && this._IsNotMax())
			{
				// _Insert fills a '#' placeholder before the cursor instead of adding beside it.
				this._Insert(id.ToString());
			}
			break;

		case 10:
			this._Remove();
			break;

		case 11:
			if (this._IsRule_Cos() && this._IsNotMax())
			{
				// Before a function name, adds '(' if the cursor directly follows another function
				// or root block, so the new one becomes its argument.
				this._IfNeedIsertbkt();
				this._Insert("~1cos~(");
			}
			break;

		case 12:
			// With an empty row the previous answer is inserted first, so the operator then passes
			// its rule on that answer.
			this._IfNeedAddRowLastResult();
			if (this._IsRule_Div() && this._IsNotMax())
			{
				this._Insert(":");
			}
			break;

		case 13:
			if (this._Check_IsCanDot() && this._IsNotMax())
			{
				// After a digit only '.' is added; elsewhere "0." starts the number.
				if (this._Check_IsEndNumber())
				{
					this._Insert(".");
				}
				else if (this._Check_IsEndNumber() || this._Check_IsbktStart() || this._Check_IsEndBlock() || this._Check_IsEndMathS() || this._Check_IsStartCenterFraction() || this._Check_IsFun() || this._Check_IsEndUD() || this._Check_IsEmpty())
				{
					this._Insert("0.");
				}
			}
			break;

		case 14:
			if (this._IsRule_Fract() && this._IsNotMax())
			{
				// Example: "" becomes "[#|#]" with the cursor moved back from 5 to 2, just after
				// the first '#' slot.
				this._Insert("[#|#]");
				this._activeStringIndex -= 3;
				this._fractionDeep++;
			}
			break;

		case 15:
			if (this._IsRule_E() && this._IsNotMax())
			{
				this._Insert("~1e ~");
			}
			break;

		// Page requests return early: only _toPage is set, and OnUpdate applies it.
		case 16:
			this._toPage = -1;
			_ButtonForUserReact();
			return;

		case 17:
			if (!string.IsNullOrEmpty(this._rowString))
			{
				string[] results = null;
				try
				{
					// An expression containing X is not evaluated; "Y(X)" is stored as the answer,
					// which _IsCanAddRowLastResult refuses to reuse, and the row becomes the graph
					// expression.
					if (Calculator.FindX(this._rowString))
					{
						results = new string[] { "Y(X)" };
					}
					else
					{
						results = Calculator.Do(this._rowString, this._isRad ? Calculator.CalcOption.RAD : Calculator.CalcOption.DEG, 0m);
					}
				}
				catch (Exception ex)
				{
					// Any exception ends this input: _SendError prints an error line and clears
					// the state, and results stays null so nothing else runs.
					this._SendError(ex);
				}
				if (results != null)
				{
					string line = string.Empty;
					for (int i = 0; i < results.Length; i++)
					{
						// Each result is prefixed with "=": results ["a", "b"] give "=a=b", and
						// the last one becomes _lastResult.
						line = line + "=" + results[i];
					}
					this._lastResult = results[results.Length - 1];
					// The finished line is redrawn without the cursor marker before the result
					// line is added.
					this._RefreshCurrentLine(false);
					string rowStringLast = this._rowString;
					this._AddText(line);
					this._Clear_State();
					// Kept after the clear so the graph can plot the expression just evaluated.
					this._rowStringLast = rowStringLast;
				}
			}
			break;

		case 18:
			if (this._IsRule_OpenBkt() && this._IsNotMax())
			{
				this._Insert("(");
			}
			break;

		case 19:
			if (this._IsRule_Ln() && this._IsNotMax())
			{
				this._IfNeedIsertbkt();
				this._Insert("~1ln~(");
			}
			break;

		case 20:
			if (this._IsRule_Log() && this._IsNotMax())
			{
				this._Insert("~1log~{DE}(");
				// Moves the cursor back three places, between the 'D' and 'E' inside the braces.
				this._activeStringIndex -= 3;
			}
			break;

		case 21:
			this._IfNeedAddRowLastResult();
			if (this._IsRule_Minus() && this._IsNotMax())
			{
				this._Insert("-");
			}
			break;

		case 22:
			this._IfNeedAddRowLastResult();
			if (this._IsRule_Mul() && this._IsNotMax())
			{
				this._Insert("*");
			}
			break;

		case 23:
			this._IfNeedAddRowLastResult();
			if (this._IsRule_Factorial() && this._IsNotMax())
			{
				this._Insert("~0!~M");
			}
			break;

		case 24:
			this._IfNeedAddRowLastResult();
			if (this._IsRule_Procent() && this._IsNotMax())
			{
				this._Insert("%");
			}
			break;

		case 25:
			if (this._IsRule_Pi() && this._IsNotMax())
			{
				this._Insert("~1pi~");
			}
			break;

		case 26:
			this._IfNeedAddRowLastResult();
			if (this._IsRule_Plus() && this._IsNotMax())
			{
				this._Insert("+");
			}
			break;

		case 27:
			this._toPage = 2;
			_ButtonForUserReact();
			return;

		case 28:
			this._isRad = !this._isRad;
			break;

		case 29:
			if (this._IsRule_CloseBkt() && this._IsNotMax())
			{
				this._Insert(")");
			}
			break;

		case 30:
			if (this._IsRule_Sin() && this._IsNotMax())
			{
				this._IfNeedIsertbkt();
				this._Insert("~1sin~(");
			}
			break;

		case 31:
			if (this._IsRule_Sqrt3() && this._IsNotMax())
			{
				this._IfNeedIsertbkt();
				this._Insert("{{U3E}&}");
			}
			break;

		case 32:
			if (this._IsRule_Sqrt() && this._IsNotMax())
			{
				this._IfNeedIsertbkt();
				this._Insert("{&}");
			}
			break;

		case 33:
			if (this._IsRule_Tan() && this._IsNotMax())
			{
				this._IfNeedIsertbkt();
				this._Insert("~1tan~(");
			}
			break;

		case 34:
			this._IfNeedAddRowLastResult();
			if (this._IsRule_Pow2() && this._IsNotMax())
			{
				// Directly after a function name marker the block is inserted without the trailing
				// 'M'.
				if (this._Check_IsFun())
				{
					this._Insert("{U2E}");
				}
				else
				{
					this._Insert("{U2E}M");
				}
			}
			break;

		case 35:
			if (this._IsRule_X() && this._IsNotMax())
			{
				this._Insert("X");
			}
			break;

		case 36:
			this._IfNeedAddRowLastResult();
			if (this._IsRule_Pow() && this._IsNotMax())
			{
				if (this._Check_IsFun())
				{
					this._Insert("{UE}");
					// Both forms leave the cursor between the 'U' and the 'E'.
					this._activeStringIndex -= 2;
				}
				else
				{
					this._Insert("{UE}M");
					this._activeStringIndex -= 3;
				}
			}
			break;

		// Leaves the current fraction slot: if a '|' lies ahead at this nesting level the cursor
		// jumps past it and its placeholder; otherwise it leaves the whole fraction. Example:
		// "[5|#]" with cursor 2 moves to 4, after '#'; "[5|7]" with cursor 4 then moves to 5,
		// after ']'.
		case 37:
		case 38:
			if (this._IfCanExit())
			{
				int pos;
				if (this._SelectBlockTo2(this._rowString, this._activeStringIndex, out pos))
				{
					this._activeStringIndex = pos;
					this._isDownFraction = true;
				}
				else
				{
					int start;
					int end;
					this._SelectBlock(this._rowString, this._activeStringIndex, out start, out end);
					this._activeStringIndex = end + 1;
					this._fractionDeep--;
				}
				this._RefreshCurrentLine(true);
				this._RefreshButton();
			}
			break;

		// Steps out of a raised or root block by two characters, also skipping a following 'M' and
		// '('. Example: "2{U3E}M" with cursor 4 moves to 6, then past 'M' to 7.
		case 39:
			if (this._activeStringIndex - 1 < this._rowString.Length && this._IfCanExit())
			{
				this._activeStringIndex += 2;
				if (this._activeStringIndex < this._rowString.Length && this._rowString[this._activeStringIndex] == 'M')
				{
					this._activeStringIndex++;
				}
				if (this._activeStringIndex < this._rowString.Length && this._rowString[this._activeStringIndex] == '(')
				{
					this._activeStringIndex++;
				}
				this._RefreshCurrentLine(true);
				this._RefreshButton();
			}
			break;
		}
		if (this._rowString != rowString)
		{
			this._Refresh();
			this._RefreshButton();
		}
		this.fractionButtonVisible = this._ButtonDetect();

		_ButtonForUserReact();
	}

	public static void _ButtonForUserReact()
	{
		Reference.sound.Play(Reference.app.soundButton, AudioOption.SFX | AudioOption.ONLY_ONE);
	}

	/// <summary>
	/// Enables and dims every button that has a rule; elements that are not ButtonGUI are skipped,
	/// and everything is disabled once the row reaches its length limit.
	/// </summary>
	protected void _RefreshButton()
	{
		for (int i = 0; i < this._listButton.Length; i++)
		{
			if (this._listButton[i] != null)
			{
				ButtonGUI buttonGUI = this.root.GetElement("Button_" + i) as ButtonGUI;
				if (buttonGUI != null)
				{
					bool isActive = this._IsNotMax() && this._listButton[i]();
					buttonGUI.active = isActive;
					buttonGUI.mc.alpha = ((!isActive) ? 0.5f : 1f);
				}
			}
		}
	}

	/// <summary>
	/// Exception types are compared exactly, so subclasses get the generic error clip. The error is
	/// embedded as a line, a fresh empty line follows, and the answer and state are cleared.
	/// </summary>
	protected void _SendError(Exception e)
	{
		this._RefreshCurrentLine(false);
		Type type = e.GetType();
		if (type == typeof(DivideByZeroException))
		{
			this._screenCalcGui.AddTextLineEmded(this._CreateError("Error_DivByZero"));
		}
		else if (type == typeof(System.OverflowException))
		{
			this._screenCalcGui.AddTextLineEmded(this._CreateError("Error_Over"));
		}
		else if (type == typeof(BktException))
		{
			this._screenCalcGui.AddTextLineEmded(this._CreateError("Error_Bkt"));
		}
		else
		{
			this._screenCalcGui.AddTextLineEmded(this._CreateError("Error_Some"));
		}
		this._AddText(string.Empty);
		this._lastResult = string.Empty;
		this._Clear_State();
	}

	protected MovieClip _CreateError(string name)
	{
		MovieClip movieClip = this.CreateMC("MainScreen.swf", name);
		movieClip.scaleX = 1f;
		movieClip.scaleY = 1f;
		return movieClip;
	}

	/// <summary>
	/// Needs the cursor at position 2 or later. If the first check inserts '(', the character
	/// before the cursor becomes '(', so the second cannot insert again.
	/// </summary>
	protected void _IfNeedIsertbkt()
	{
		if (this._activeStringIndex - 1 > 0)
		{
			if (this._IsBefoFun(this._rowString, this._activeStringIndex - 1))
			{
				this._Insert("(");
			}
			if (this._rowString[this._activeStringIndex - 1] == '}')
			{
				int start;
				this._SelectBlockSC(this._rowString, this._activeStringIndex - 1, out start);
				if (this._IsBefoFun(this._rowString, start - 1))
				{
					this._Insert("(");
				}
			}
		}
	}

	/// <summary>
	/// True when the character at end is '~' or '}' and the characters before it spell sin, cos,
	/// log, "1ln" (the two-letter name plus its leading digit), "E}&amp;", or "{&amp;" right before
	/// it; these match the closing marks of function names and of the blocks inserted by buttons 31
	/// and 32. Example: "~1sin~" with end 5 checks "sin" at 2 to 4.
	/// </summary>
	protected bool _IsBefoFun(string str, int end)
	{
		if (str.Length > 0 && end >= 0)
		{
			if (str[end] == '~' || str[end] == '}')
			{
				if (end - 3 >= 0)
				{
					if (str[end - 3] == 's' && str[end - 2] == 'i' && str[end - 1] == 'n')
					{
						return true;
					}
					if (str[end - 3] == 'c' && str[end - 2] == 'o' && str[end - 1] == 's')
					{
						return true;
					}
					if (str[end - 3] == 'l' && str[end - 2] == 'o' && str[end - 1] == 'g')
					{
						return true;
					}
					if (str[end - 3] == '1' && str[end - 2] == 'l' && str[end - 1] == 'n')
					{
						return true;
					}
					if (str[end - 3] == 'E' && str[end - 2] == '}' && str[end - 1] == '&')
					{
						return true;
					}
				}
				if (end - 2 >= 0 && str[end - 2] == '{' && str[end - 1] == '&')
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// The last answer is reused only on an empty row and never when it is the "Y(X)" marker.
	/// </summary>
	protected bool _IsCanAddRowLastResult()
	{
		return !string.IsNullOrEmpty(this._lastResult) && this._rowString.Length == 0 && this._lastResult != "Y(X)";
	}

	protected void _IfNeedAddRowLastResult()
	{
		if (this._IsCanAddRowLastResult())
		{
			this._Insert(this._lastResult);
		}
	}

	/// <summary>
	/// Backspace that deletes whole tokens. Placeholder and marker characters are removed and the
	/// call repeats to delete the real character before them; a fraction character removes the
	/// entire fraction; '~' removes back to the previous '~' (a whole name); a '}' or '{' removes
	/// its whole brace block, along with a log marker right before it. Afterwards an emptied
	/// fraction slot regains its '#', and an 'M' right after the cursor is dropped. Example:
	/// "[5|#]" with cursor 2 becomes "[#|#]" with cursor 2.
	/// </summary>
	protected void _Remove()
	{
		if (this._rowString.Length > 0)
		{
			char c = this._rowString[this._activeStringIndex - 1];
			if (c == '#' || c == 'D' || c == 'U' || c == 'E' || c == 'M')
			{
				this._Remove(this._activeStringIndex - 1);
				this._Remove();
				return;
			}
			if (c == ']' || c == '[' || c == '|')
			{
				int start;
				int end;
				this._SelectBlock(this._rowString, this._activeStringIndex - 1, out start, out end);
				this._activeStringIndex = start;
				this._rowString = this._rowString.Remove(start, end - start + 1);
				this._fractionDeep--;
			}
			else if (c == '~')
			{
				for (int i = this._activeStringIndex - 2; i >= 0; i--)
				{
					if (this._rowString[i] == '~')
					{
						this._rowString = this._rowString.Remove(i, this._activeStringIndex - i);
						this._activeStringIndex = i;
						break;
					}
				}
			}
			else if (c == '}')
			{
				// Starting at -1 and scanning left, depth reaches 0 at the matching '{'. Example:
				// "{&}" with cursor 3 removes all three characters.
				int depth = -1;
				for (int j = this._activeStringIndex - 2; j >= 0; j--)
				{
					if (this._rowString[j] == '{')
					{
						depth++;
					}
					if (this._rowString[j] == '}')
					{
						depth--;
					}
					if (depth == 0)
					{
						this._rowString = this._rowString.Remove(j, this._activeStringIndex - j);
						this._activeStringIndex = j;
						if (this._IsLog(this._activeStringIndex - 1))
						{
							this._Remove();
						}
						break;
					}
				}
			}
			else if (c == '{')
			{
				// The cursor sits just after an opening brace; the scan finds its matching '}'
				// ahead and removes a span ending there. Example: "{&}" with cursor 1 removes all
				// three characters.
				int depth = 1;
				for (int k = this._activeStringIndex; k < this._rowString.Length; k++)
				{
					if (this._rowString[k] == '{')
					{
						depth++;
					}
					if (this._rowString[k] == '}')
					{
						depth--;
					}
					if (depth == 0)
					{
						this._rowString = this._rowString.Remove(k - 2, k - this._activeStringIndex + 2);
						this._activeStringIndex = k - 2;
						if (this._IsLog(this._activeStringIndex - 1))
						{
							this._Remove();
							if (this._activeStringIndex < this._rowString.Length && this._rowString[this._activeStringIndex] == '(')
							{
								this._activeStringIndex++;
								this._Remove();
							}
						}
						break;
					}
				}
			}
			else
			{
				this._Remove(this._activeStringIndex - 1);
			}
			if (this._activeStringIndex > 0)
			{
				c = this._rowString[this._activeStringIndex - 1];
				if (c == '[' || c == '|')
				{
					this._Insert("#");
				}
			}
			if (this._activeStringIndex < this._rowString.Length && this._rowString[this._activeStringIndex] == 'M')
			{
				// _Remove(int) moves the cursor left, so it is moved back since the 'M' was after
				// it.
				this._Remove(this._activeStringIndex);
				this._activeStringIndex++;
			}
		}
	}

	/// <summary>
	/// Assumes pos is before the cursor, since the cursor is always moved left.
	/// </summary>
	protected void _Remove(int pos)
	{
		this._rowString = this._rowString.Remove(pos, 1);
		this._activeStringIndex--;
	}

	/// <summary>
	/// Inserts at the cursor and moves it past the text; a '#' placeholder just before the cursor
	/// is consumed first. Example: "[#|#]" with cursor 2 plus "7" gives "[7|#]" with cursor 2.
	/// </summary>
	protected void _Insert(string s)
	{
		if (this._activeStringIndex > 0 && this._rowString.Length > 1 && this._rowString[this._activeStringIndex - 1] == '#')
		{
			this._rowString = this._rowString.Remove(this._activeStringIndex - 1, 1);
			this._activeStringIndex--;
		}
		this._rowString = this._rowString.Insert(this._activeStringIndex, s);
		this._activeStringIndex += s.Length;
	}

	/// <summary>
	/// True when index is the '~' that closes "log".
	/// </summary>
	protected bool _IsLog(int index)
	{
		return index - 3 >= 0 && index - 3 < this._rowString.Length && (this._rowString[index] == '~' && this._rowString[index - 1] == 'g' && this._rowString[index - 2] == 'o') && this._rowString[index - 3] == 'l';
	}

	/// <summary>
	/// Decides whether the cursor may leave its current slot: starting at the character under the
	/// cursor and stepping left over 'E', '#', '|' and ']', it refuses when that character is an
	/// operator, '(' or '[', the end of a root block, the end of a function name, a brace opening,
	/// or a block that follows log. A cursor at the end of the row never exits.
	/// </summary>
	protected bool _IfCanExit()
	{
		if (this._activeStringIndex < this._rowString.Length)
		{
			int index = this._activeStringIndex;
			while (index > 0 && (this._rowString[index] == 'E' || (this._rowString[index] == '#' || this._rowString[index] == '|' || this._rowString[index] == ']')))
			{
				index--;
			}
			bool isRoot = index > 0 && this._rowString[index] == '}' && this._rowString[index - 1] == '&';
			bool isFunction = index > 0 && this._rowString[index] == '~' && (this._rowString[index - 1] == 'n' || this._rowString[index - 1] == 's');
			bool isBlockStart = this._rowString[index] == '{' || (index > 0 && this._rowString[index - 1] == '{');
			bool isLog = false;
			if (this._rowString[index] == '}')
			{
				int start = 0;
				if (this._SelectBlockSC(this._rowString, index, out start))
				{
					isLog = this._IsLog(start - 1);
				}
			}
			return !this._Check_IsEndMathS(this._rowString[index]) && this._rowString[index] != '(' && this._rowString[index] != '[' && !isRoot && !isFunction && !isBlockStart && !isLog;
		}
		return false;
	}

	/// <summary>
	/// Picks the button for the shared "=" cell: 3 when a '}' is two characters ahead (as right
	/// after a power insert, with the cursor before 'E'), 2 or 1 inside a fraction depending on
	/// whether the lower part was entered, otherwise 0, which also clears the lower-part flag.
	/// </summary>
	protected int _ButtonDetect()
	{
		if (this._fractionDeep < 0)
		{
			this._fractionDeep = 0;
		}
		if (this._activeStringIndex + 1 < this._rowString.Length && this._rowString[this._activeStringIndex + 1] == '}')
		{
			return 3;
		}
		if (this._fractionDeep > 0)
		{
			if (this._isDownFraction)
			{
				return 2;
			}
			return 1;
		}
		else
		{
			this._isDownFraction = false;
		}
		return 0;
	}

	/// <summary>
	/// Scans left from end to the '{' that balances the '}' there. Example: "{{U3E}&amp;}" with end
	/// 7 gives start 0. If str[end] is not a brace, depth is already 0 at the first step and start
	/// equals end; false only when no balance is reached.
	/// </summary>
	protected bool _SelectBlockSC(string str, int end, out int start)
	{
		int depth = 0;
		for (int i = end; i >= 0; i--)
		{
			if (str[i] == '}')
			{
				depth++;
			}
			if (str[i] == '{')
			{
				depth--;
			}
			if (depth == 0)
			{
				start = i;
				return true;
			}
		}
		start = end;
		return false;
	}

	/// <summary>
	/// Scans _rowString rightward from st for a '|' at the starting nesting level; a complete
	/// nested fraction passes '[' then ']' and returns depth to 0, so its own '|' is skipped.
	/// Returns the index two past the '|', past its slot's first character.
	/// </summary>
	protected bool _SelectBlockTo2(string str, int st, out int ret)
	{
		int depth = 0;
		for (int i = st; i < this._rowString.Length; i++)
		{
			if (this._rowString[i] == ']')
			{
				depth++;
			}
			if (this._rowString[i] == '[')
			{
				depth--;
			}
			if (depth == 0 && this._rowString[i] == '|')
			{
				ret = i + 2;
				return true;
			}
		}
		ret = st;
		return false;
	}

	/// <summary>
	/// Returns the span of the fraction that contains the fraction character at st: from ']' it
	/// scans left, from '[' right, and from '|' both ways. Example: "[5|7]" with st 2 gives start 0
	/// and end 4. A character that is not a fraction mark returns st for both.
	/// </summary>
	protected void _SelectBlock(string str, int st, out int start, out int end)
	{
		char c = this._rowString[st];
		start = st;
		end = st;
		if (c == ']')
		{
			end = st;
			int depth = 0;
			for (int i = st; i >= 0; i--)
			{
				if (this._rowString[i] == ']')
				{
					depth++;
				}
				if (this._rowString[i] == '[')
				{
					depth--;
				}
				if (depth == 0)
				{
					start = i;
					return;
				}
			}
			return;
		}
		if (c == '[')
		{
			start = st;
			int depth = 0;
			for (int j = st; j < this._rowString.Length; j++)
			{
				if (this._rowString[j] == ']')
				{
					depth++;
				}
				if (this._rowString[j] == '[')
				{
					depth--;
				}
				if (depth == 0)
				{
					end = j;
					return;
				}
			}
			return;
		}
		if (c == '|')
		{
			int depth = -1;
			for (int k = st; k < this._rowString.Length; k++)
			{
				if (this._rowString[k] == ']')
				{
					depth++;
				}
				if (this._rowString[k] == '[')
				{
					depth--;
				}
				if (depth == 0)
				{
					end = k;
					break;
				}
			}
			depth = 1;
			for (int l = st; l >= 0; l--)
			{
				if (this._rowString[l] == ']')
				{
					depth++;
				}
				if (this._rowString[l] == '[')
				{
					depth--;
				}
				if (depth == 0)
				{
					start = l;
					return;
				}
			}
		}
	}

	/// <summary>
	/// Scans left over digits and fraction characters; the first other character decides, and a dot
	/// forbids another. Example: "3.14" refuses, "3+14" allows.
	/// </summary>
	protected bool _Check_IsCanDot()
	{
		for (int i = this._activeStringIndex - 1; i >= 0; i--)
		{
			if (!this._Check_IsNumber(this._rowString[i]) && !this._Check_IsFractionSymFraction(this._rowString[i]))
			{
				return !this._Check_IsDot(this._rowString[i]);
			}
		}
		return true;
	}

	protected bool _Check_IsDot(char ch)
	{
		return ch == '.';
	}

	/// <summary>
	/// These predicates read the character before the cursor and guard only on the row being empty.
	/// </summary>
	protected bool _Check_IsDot()
	{
		return this._rowString.Length > 0 && this._rowString[this._activeStringIndex - 1] == '.';
	}

	protected bool _Check_IsEndBlock()
	{
		return this._rowString.Length >= 1 && this._rowString[this._activeStringIndex - 1] == '}';
	}

	/// <summary>
	/// Matches the constant markers inserted by buttons 25 and 15, which end in "pi~" and "e ~".
	/// </summary>
	protected bool _Check_IsEndConst()
	{
		return this._rowString.Length >= 3 && (this._rowString[this._activeStringIndex - 1] == '~' && ((this._rowString[this._activeStringIndex - 2] == 'i' && this._rowString[this._activeStringIndex - 3] == 'p') || (this._rowString[this._activeStringIndex - 2] == ' ' && this._rowString[this._activeStringIndex - 3] == 'e')));
	}

	protected bool _Check_IsEndFraction()
	{
		return this._rowString.Length != 0 && this._rowString[this._activeStringIndex - 1] == ']';
	}

	/// <summary>
	/// True at the start of a fraction's upper or lower part, with or without the '#' placeholder.
	/// </summary>
	protected bool _Check_IsStartCenterFraction()
	{
		return this._rowString.Length != 0 && ((this._rowString[this._activeStringIndex - 1] == '#') ? (this._activeStringIndex - 2 >= 0 && (this._rowString[this._activeStringIndex - 2] == '[' || this._rowString[this._activeStringIndex - 2] == '|')) : (this._rowString[this._activeStringIndex - 1] == '[' || this._rowString[this._activeStringIndex - 1] == '|'));
	}

	protected bool _Check_IsCenterFraction()
	{
		return this._rowString.Length != 0 && (this._rowString[this._activeStringIndex - 1] == '#' ? (this._activeStringIndex - 2 >= 0 && this._rowString[this._activeStringIndex - 2] == '|') : (this._rowString[this._activeStringIndex - 1] == '|'));
	}

	protected bool _Check_Isbkt()
	{
		return this._rowString.Length != 0 && (this._rowString[this._activeStringIndex - 1] == ')' || this._rowString[this._activeStringIndex - 1] == '(');
	}

	protected bool _Check_IsX()
	{
		return this._rowString.Length != 0 && this._rowString[this._activeStringIndex - 1] == 'X';
	}

	protected bool _Check_IsbktEnd()
	{
		return this._rowString.Length != 0 && this._rowString[this._activeStringIndex - 1] == ')';
	}

	protected bool _Check_IsbktStart()
	{
		return this._rowString.Length != 0 && this._rowString[this._activeStringIndex - 1] == '(';
	}

	protected bool _Check_IsEndM()
	{
		return this._rowString.Length != 0 && this._rowString[this._activeStringIndex - 1] == 'M';
	}

	/// <summary>
	/// True inside a raised block right after its 'U' or 'D', where the power and log buttons leave
	/// the cursor.
	/// </summary>
	protected bool _Check_IsEndUD()
	{
		return this._rowString.Length != 0 && (this._rowString[this._activeStringIndex - 1] == 'U' || this._rowString[this._activeStringIndex - 1] == 'D');
	}

	protected bool _Check_IsFractionSymFraction(char ch)
	{
		return ch == '[' | ch == '|' | ch == ']';
	}

	/// <summary>
	/// A '~' that does not end a constant ends a function name.
	/// </summary>
	protected bool _Check_IsFun()
	{
		return this._rowString.Length != 0 && (this._rowString[this._activeStringIndex - 1] == '~' && !this._Check_IsEndConst());
	}

	/// <summary>
	/// Counts digits and dots back from the cursor and returns false once 20 are found, so numbers
	/// stop at 20 characters; a non-digit or the row start earlier returns true.
	/// </summary>
	protected bool _Check_IsMin20()
	{
		int digits = 0;
		for (int i = this._activeStringIndex - 1; i >= 0; i--)
		{
			if (this._Check_IsNumber(this._rowString[i]) || this._Check_IsDot(this._rowString[i]))
			{
				digits++;
			}
			else
			{
				return true;
			}
			if (digits >= 20)
			{
				return false;
			}
		}
		return true;
	}

	protected bool _Check_IsEndNumber()
	{
		if (this._rowString.Length == 0)
		{
			return false;
		}
		char ch = this._rowString[this._activeStringIndex - 1];
		return this._Check_IsNumber(ch);
	}

	/// <summary>
	/// An operator may be followed by '-' unless it is itself preceded by '-', and never when the
	/// operator is the first character.
	/// </summary>
	protected bool _Check_IsEndMathSExceptDoubleMinus()
	{
		return !(this._rowString.Length == 0) && (this._Check_IsEndMathS(this._rowString[this._activeStringIndex - 1]) && (this._activeStringIndex > 1 && this._rowString[this._activeStringIndex - 2] != '-'));
	}

	protected bool _Check_IsEndMathS()
	{
		return !(this._rowString.Length == 0) && this._Check_IsEndMathS(this._rowString[this._activeStringIndex - 1]);
	}

	protected bool _Check_IsEndMathS(char ch)
	{
		return ch == '*' || ch == ':' || ch == '+' || ch == '-' || ch == '%';
	}

	protected bool _Check_IsEmpty()
	{
		return this._rowString.Length == 0;
	}

	protected bool _Check_IsNumber(char ch)
	{
		return ch == '0' || ch == '1' || ch == '2' || ch == '3' || ch == '4' || ch == '5' || ch == '6' || ch == '7' || ch == '8' || ch == '9';
	}

	/// <summary>
	/// One sampled x on one layer: y is +infinity while only requested, and isVisual turns true
	/// once the worker's answer has been stored. isBig and isError are copied only when a result
	/// arrives for an x that was not yet present.
	/// </summary>
	private class PointDetail
	{
		public float y;
		public bool isBig;
		public bool isVisual;
		public bool isError;
	}
}
