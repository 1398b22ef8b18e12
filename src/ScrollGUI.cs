/*
 * Drives a touch-dragged scrolling area: a nine-slice frame from the "back" child, with content
 * placed in a fresh clip under its "front" child, whose clip rect follows the frame rect inset by
 * borderClip. It is registered with GUIManager, which calls Update; a finger that goes down inside
 * the rect is captured, its drags move a target offset, and the content eases toward that target
 * each frame. Dispose unregisters it.
 */
using pumpkin.display;
using UnityEngine;

public class ScrollGUI : ElementGUI {
    public string pageName;
    public float timeScroll, step;
    public Vector2 pos;
    public bool isManualScrollSize;
    public Vector2 scrollSize;

    private Scale9GUI _scale9GUI;
    private Vector2 _borderClip;
    private Vector2 _targetScroll;
    private Vector2 _targetScrollVelocity;
    private MovieClip _root;
    private MovieClip _rootChild;
    private float _scale = 1f;
    /// <summary>
    /// Finger being tracked, -1 when none; only one finger scrolls at a time.
    /// </summary>
    private int _fingerId = -1;

    public ScrollGUI(MovieClip mc, ContainerGUI container) : base(mc, container) {
        _scale9GUI = new Scale9GUI(mc.getChildByName<MovieClip>("back"), container);
        _scale9GUI.scaleArrow = scaleArrow;
        _root = mc.getChildByName<MovieClip>("back").getChildByName<MovieClip>("front");
        _rootChild = NewMovieClip();
        _root.addChild(_rootChild);

        for(int i = 0; i < 4; ++i)
            _scale9GUI.SetArrow(i, true);
        GUIManager.Add(this);
    }

    private void _Scale(float s) {}

    private MovieClip NewMovieClip() {
        MovieClip result = new MovieClip();
        result.setFrame(1);
        return result;
    }

    private MovieClip NewMovieClip(string name) {
        return new MovieClip(GUIManager.PATH_FLASH + pageName + ".swf", name);
    }

    public void SetArrow(int index, bool val) {
        _scale9GUI.SetArrow(index, val);
    }

    public float scale
    {
        get { return _scale; }
        set {
            value = Mathf.Clamp(value, 0.5f, 2);
            if(_scale != value) {
                _scale = value;
                _Scale(_scale);
            }
        }
    }

    public float scaleArrow
    {
        get { return _scale9GUI.scaleArrow; }
        set { _scale9GUI.scaleArrow = value; }
    }

    public override void Dispose() {
        base.Dispose();
        GUIManager.Remove(this);
    }

    public override void Update() {
        // Nothing moves while timeScroll is zero or the owning container is inactive.
        if(timeScroll > 0f && _container.isActive) {
            Touch[] touches = GUIManager.inst.touches;
            foreach(Touch touch in touches) {
                switch(touch.phase) {
                case TouchPhase.Began:
                    if(_fingerId == -1) {
                        Rect thisRect = rect;
                        // Touch y counts from the screen bottom, so it is flipped, then offset by
                        // pos into the rect's space: on a 768 high screen a touch at y 700 with
                        // pos zero tests y 68.
                        if(thisRect.Contains(new Vector2(touch.position.x + pos.x, Screen.height - touch.position.y + pos.y)))
                            _fingerId = touch.fingerId;
                    }
                    break;
                case TouchPhase.Canceled:
                case TouchPhase.Ended:
                    if(_fingerId == touch.fingerId) _fingerId = -1;
                    break;
                case TouchPhase.Moved:
                    if(_fingerId == touch.fingerId) {
                        // The y delta is negated for the same flip.
                        _targetScroll += new Vector2(touch.deltaPosition.x, -touch.deltaPosition.y);
                        _targetScroll = _ClampTargetScroll(_targetScroll);
                    }
                    break;
                }
            }
            _Update();
        }
    }

    /// <summary>
    /// The horizontal offset is always set to minus the rect width. Vertically, content taller than
    /// the rect is clamped between its bottom showing and its top: rect y 0, height 200, border 10
    /// and content height 500 give a range of -310 to 10; shorter content stays at the top.
    /// </summary>
    public Vector2 _ClampTargetScroll(Vector2 pos) {
        pos.x = -rect.width;
        if(!isManualScrollSize)
            scrollSize = new Vector2(_rootChild.width, _rootChild.height);
        if(scrollSize.y > rect.height)
            pos.y = Mathf.Clamp(pos.y, rect.y - _borderClip.y + (rect.height - scrollSize.y), rect.y + _borderClip.y);
        else
            pos.y = rect.y + _borderClip.y;

        return pos;
    }

    private void _Update() {
        // SmoothDamp keeps its velocity in _targetScrollVelocity between frames, with timeScroll
        // as the smoothing time; the eased result is clamped again.
        scroll = _ClampTargetScroll(new Vector2(Mathf.SmoothDamp(scroll.x, _targetScroll.x, ref _targetScrollVelocity.x, timeScroll), Mathf.SmoothDamp(scroll.y, _targetScroll.y, ref _targetScrollVelocity.y, timeScroll)));
    }

    protected void _Resize(Rect rect) {
        _root.hasClipRect = true;
        // Inset on every side: rect 0, 0, 300, 200 with border 10, 5 gives 10, 5, 280, 190.
        _root.clipRect = new Rect(rect.x + borderClip.x, rect.y + borderClip.y, rect.width - borderClip.x * 2, rect.height - borderClip.y * 2);
    }

    public Vector2 borderClip
    {
        get { return _borderClip; }
        set {
            if(_borderClip != value) {
                _borderClip = value;
                _Resize(rect);
            }
        }
    }

    public Vector2 scroll
    {
        get { return new Vector2(_rootChild.x, _rootChild.y); }
        set {
            _rootChild.x = value.x;
            _rootChild.y = value.y;
        }
    }

    public MovieClip rootChild
    {
        get { return _rootChild; }
    }

    public Vector2 targetScroll
    {
        get { return _targetScroll; }
        set { _targetScroll = value; }
    }

    public Rect rect
    {
        get { return _scale9GUI.rect; }
        set {
            if(_scale9GUI.rect != value) {
                _scale9GUI.rect = value;
                _Resize(value);
            }
        }
    }

    public bool visible
    {
        get { return _root.visible; }
        set {
            if(_root.visible != value) {
                _root.visible = value;
            }
        }
    }
}
