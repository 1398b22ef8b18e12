/*
 * Runs one screen page built from a Flash movie clip: on awake it loads the clip whose symbol and
 * file are named after the runtime class, wraps it in a container and registers the page with
 * GUIManager; on destroy it unregisters and disposes it. Between those, callers place the page,
 * snap it or its clips to screen edges measured as screen size divided by the GUI scale, and
 * create and add child clips. OnAwake must run first, since the clip helpers rely on _name and
 * _root.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using pumpkin.display;
using pumpkin.swf;

public class PageGUI : MonoBehaviourExtension {
    /// <summary>
    /// Manual position plus the snap offset; the root clip itself only ever receives _position.
    /// </summary>
    public Vector2 position
    {
        get { return (_position + _positionSnap); }
    }
    
    public string name
    {
        get { return _name; }
    }

    public ContainerGUI root
    {
        get { return _root; }
    }

    /// <summary>
    /// Combinable flags; when several on one axis are set, LEFT beats RIGHT beats
    /// CENTER_HORIZONTAL, and UP beats DOWN beats CENTER_VERTICAL.
    /// </summary>
    public enum Side
    {
        NONE            = 0,
        LEFT            = 1,
        RIGHT           = 2,
        UP              = 4,
        DOWN            = 8,
        CENTER_HORIZONTAL     = 16,
        CENTER_VERTICAL    = 32,
    }

    private Vector2 _position;
    private Vector2 _positionSnap;
    private string _name;
    private ContainerGUI _root;

    protected virtual void OnAwake() {
        _name = this.GetType().Name;
        _root = new ContainerGUI(new MovieClip(GUIManager.PATH_FLASH + _name + ".swf", _name));
        _root.mc.name = _name;
        GUIManager.AddPage(this);
    }

    protected virtual void OnDestroy() {
        GUIManager.RemovePage(this);
        _root.Dispose();
    }

    public virtual void OnFocus() {}
    public virtual void OnActivePage() {}
    public virtual void OnDectivePage() {}

    /// <summary>
    /// With 512 units of width, RIGHT, parent offset 100, bounds right 20 and indentation 10, x
    /// becomes -100 + 512 - 20 - 10 = 382, so the right edge sits 10 units inside the screen.
    /// Centering places the origin, not the bounds, at the middle.
    /// </summary>
    public void SetSnap(MovieClip mc, Side side, float indentation) {
        Vector2 pos = LocalToGlobal(mc);
        if((side & Side.LEFT) != 0)
            mc.x = -pos.x - mc.getBounds(mc).left + indentation;
        else if((side & Side.RIGHT) != 0)
            mc.x = -pos.x + ((float)Screen.width / Reference.gui.scale) - mc.getBounds(mc).right - indentation;
        else if((side & Side.CENTER_HORIZONTAL) != 0)
            mc.x = -pos.x + ((float)Screen.width / Reference.gui.scale / 2) + indentation;

        if((side & Side.UP) != 0)
            mc.y = -pos.y - mc.getBounds(mc).top + indentation;
        else if((side & Side.DOWN) != 0)
            mc.y = -pos.y + ((float)Screen.height / Reference.gui.scale) - mc.getBounds(mc).bottom - indentation;
        else if((side & Side.CENTER_VERTICAL) != 0)
            mc.y = -pos.y + ((float)Screen.height / Reference.gui.scale / 2) + indentation;
    }

    public Vector2 LocalToGlobal(DisplayObject dobj) {
        Vector2 result = Vector2.zero;
        // Sums ancestor offsets from the parent upward, skipping dobj itself and the topmost clip,
        // the one with no parent.
        for(DisplayObject current = dobj.parent; current != null && current.parent != null; current = current.parent) {
            result += new Vector2(current.x, current.y);
        }
        return result;
    }

    public void SetPagePosition(Vector2 pos) {
        _position = pos;
        _root.mc.x = _position.x;
        _root.mc.y = _position.y;
    }

    public MovieClip GET(string path) {
        return _root.GET<MovieClip>(path);
    }

    /// <summary>
    /// Shifts a layout made for TARGET_RESOLUTION_SWF so it lines up with the chosen edge; an axis
    /// with no flag keeps its old offset.
    /// </summary>
    public void SetPageSnap(Side side) {
        if((side & Side.LEFT) != 0)
            _positionSnap.x = 0f;
        else if((side & Side.RIGHT) != 0)
            _positionSnap.x = ((float)Screen.width / Reference.gui.scale) - GUIManager.TARGET_RESOLUTION_SWF.x;
        else if((side & Side.CENTER_HORIZONTAL) != 0)
            _positionSnap.x = (((float)Screen.width / Reference.gui.scale) - GUIManager.TARGET_RESOLUTION_SWF.x) / 2;

        if((side & Side.UP) != 0)
            _positionSnap.y = 0f;
        else if((side & Side.DOWN) != 0)
            _positionSnap.y = ((float)Screen.height / Reference.gui.scale) - GUIManager.TARGET_RESOLUTION_SWF.y;
        else if((side & Side.CENTER_VERTICAL) != 0)
            _positionSnap.y = (((float)Screen.height / Reference.gui.scale) - GUIManager.TARGET_RESOLUTION_SWF.y) / 2;
    }

    public void PlayFromTo(MovieClip mc, System.Object from, System.Object to, Action<MovieClip> completeDelegate) {
        Reference.gui.PlayFromTo(mc, from, to, completeDelegate, false);
    }

    public void BreakPlay(MovieClip mc) {
        Reference.gui.BreakPlay(mc);
    }

    public bool IsPlay(MovieClip mc) {
        return Reference.gui.IsPlay(mc);
    }

    public MovieClip CreateMC(string path, string name) {
        return new MovieClip(GUIManager.PATH_FLASH + path, name);
    }

    public MovieClip CreateMC(string name) {
        return this.CreateMC(name, 0);
    }

    /// <summary>
    /// On a paged root, adds the clip to the requested page, then restores the previous page.
    /// </summary>
    public MovieClip CreateMC(string name, int page) {
        // Loads the symbol from this page's own SWF.
        MovieClip mc = new MovieClip(GUIManager.PATH_FLASH + _name + ".swf", name);
        if(_root.isPages) {
            int lastPage = _root.page;
            _root.page = page;
            _root.mc.addChild(mc);
            _root.page = lastPage;
        }
        else _root.mc.addChild(mc);
        return mc;
    }

    public T Add<T>(MovieClip mc) where T : ElementGUI {
        return _root.Add<T>(mc);
    }

    public void Add<T>(string path, Action<ElementGUI> completeDelegate = null) where T : ElementGUI {
        _root.Add<T>(path, completeDelegate);
    }

    public void Remove(ElementGUI gui) {
        _root.Remove(gui);
    }
}
