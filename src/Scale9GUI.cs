/*
 * Lays out a nine-slice panel: nine child clips are gathered into a grid, and every change of rect
 * re-lays them so the four corners keep their size, the edges stretch along one axis and the
 * centre along both. Four optional arrow clips are placed at the midpoints of the edges and scaled
 * with the smaller side of the rect; they start hidden and are shown through SetArrow.
 */
using System.Collections.Generic;
using pumpkin.display;
using UnityEngine;

public class Scale9GUI : ElementGUI {
    protected Rect _rect;
    /// <summary>
    /// Filled at index first number times three plus second number, so Part_0_0 to Part_0_2 land at
    /// 0 to 2; _Resize treats 0-2 as the top row, 3-5 the middle and 6-8 the bottom, and needs all
    /// nine.
    /// </summary>
    protected List<PartDetail> _parts = new List<PartDetail>();
    /// <summary>
    /// Up, down, left, right, in that order, matching the index SetArrow takes.
    /// </summary>
    protected PartDetail[] _arrows = new PartDetail[4];

    public Rect rect
    {
        get { return _rect; }
        set {
            // Only a changed rect triggers a layout, and the stored value is the one _Resize
            // returns, which isMinLimit may have enlarged.
            if(_rect != value) {
                _rect = _Resize(value);
            }
        }
    }
    
    public float scaleArrow = 1f;

    public bool isMinLimit;

    public Scale9GUI(MovieClip mc, ContainerGUI container) : base(mc, container) {
        for(int indexX = 0; indexX < 3; ++indexX) {
            for(int indexY = 0; indexY < 3; ++indexY) {
                MovieClip part = mc.getChildByName<MovieClip>("Part_" + indexX + "_" + indexY);
                if(part != null) {
                    MovieClip mc2 = part.getChildAt<MovieClip>(0);
                    mc2.scaleX = 0.5f;
                    mc2.scaleY = 0.5f;
                    _parts.Add(new PartDetail(part, new Vector2(part.width, part.height)));
                }
            }
        }
        _arrows[0] = _GetArrow("UpArrow");
        _arrows[1] = _GetArrow("DownArrow");
        _arrows[2] = _GetArrow("LeftArrow");
        _arrows[3] = _GetArrow("RightArrow");
        foreach(PartDetail part in _arrows) {
            if(part != null)
                part.mc.visible = false;
        }
    }

    public void SetArrow(int index, bool val) {
        if(_arrows[index] != null)
            _arrows[index].mc.visible = val;
    }

    protected PartDetail _GetArrow(string name) {
        MovieClip mc = this.mc.getChildByName<MovieClip>(name);
        if(mc != null)
            return new PartDetail(mc, new Vector2(mc.width, mc.height));
        return null;
    }

    protected Rect _Resize(Rect rect) {
        // Keeps the rect at least as large as the corners: with 20 by 20 corners it never shrinks
        // below 40 by 40.
        if(isMinLimit) {
            Vector2 min = new Vector2(_parts[0].size.x + _parts[2].size.x, _parts[0].size.y + _parts[6].size.y);
            if(rect.width < min.x) rect.width = min.x;
            if(rect.height < min.y) rect.height = min.y;
        }

        Vector2 posScaleMidle = new Vector2(rect.width - _parts[0].size.x - _parts[2].size.x, rect.height - _parts[0].size.y - _parts[6].size.y);
        // Stretch factor for edges and centre: the space left between the corners divided by the
        // centre clip's own size; clamping at zero stops a negative scale when the rect is
        // smaller than the corners.
        Vector2 scaleMidle = new Vector2(Mathf.Clamp(posScaleMidle.x / _parts[4].size.x, 0, Mathf.Infinity), Mathf.Clamp(posScaleMidle.y / _parts[4].size.y, 0, Mathf.Infinity));

        _parts[0].mc.x = rect.x;
        _parts[0].mc.y = rect.y;
        _parts[1].mc.x = rect.x + _parts[0].mc.width;
        _parts[1].mc.y = rect.y;
        _parts[1].mc.scaleX = scaleMidle.x;
        _parts[1].mc.scaleY = 1;
        _parts[2].mc.x = rect.x + rect.width - _parts[2].mc.width;
        _parts[2].mc.y = rect.y;
        _parts[3].mc.x = rect.x;
        _parts[3].mc.y = rect.y + _parts[0].size.y;
        _parts[3].mc.scaleY = scaleMidle.y;
        _parts[3].mc.scaleX = 1;
        _parts[4].mc.x = rect.x + _parts[0].size.x;
        _parts[4].mc.y = rect.y + _parts[0].size.y;
        _parts[4].mc.scaleX = scaleMidle.x;
        _parts[4].mc.scaleY = scaleMidle.y;
        _parts[5].mc.x = rect.x + rect.width - _parts[5].size.x;
        _parts[5].mc.y = rect.y + _parts[0].size.y;
        _parts[5].mc.scaleY = scaleMidle.y;
        _parts[5].mc.scaleX = 1;
        _parts[6].mc.x = rect.x;
        _parts[6].mc.y = rect.y + rect.height - _parts[6].size.y;
        _parts[7].mc.x = rect.x + _parts[6].size.x;
        _parts[7].mc.y = rect.y + rect.height - _parts[7].size.y;
        _parts[7].mc.scaleX = scaleMidle.x;
        _parts[7].mc.scaleY = 1;
        _parts[8].mc.x = rect.x + rect.width - _parts[8].size.x;
        _parts[8].mc.y = rect.y + rect.height - _parts[8].size.y;

        // Arrow scale follows the smaller side: a 200 by 300 rect with scaleArrow 1 gives 2, and
        // the arrows' insets from the edges grow by the same factor.
        float scale = Mathf.Min(rect.width, rect.height) / 100 * scaleArrow;
        if(_arrows[0] != null) {
            _arrows[0].mc.x = rect.x + rect.width / 2;
            _arrows[0].mc.y = rect.y + (_arrows[0].size.y / 2 + 4) * scale;
        }
        if(_arrows[1] != null) {
            _arrows[1].mc.x = rect.x + rect.width / 2;
            _arrows[1].mc.y = rect.y + rect.height - (_arrows[1].size.y / 2 + 6) * scale;
        }
        if(_arrows[2] != null) {
            _arrows[2].mc.x = rect.x + (_arrows[2].size.x / 2 + 4) * scale;
            _arrows[2].mc.y = rect.y + rect.height / 2;
        }
        if(_arrows[3] != null) {
            _arrows[3].mc.x = rect.x + rect.width - (_arrows[3].size.x / 2 + 4) * scale;
            _arrows[3].mc.y = rect.y + rect.height / 2;
        }
        for(int i = 0; i < _arrows.Length; ++i) {
            if(_arrows[i] == null) continue;
            _arrows[i].mc.scaleX = scale;
            _arrows[i].mc.scaleY = scale;
        }
        return rect;
    }

    protected class PartDetail {
        public MovieClip mc;
        public Vector2 size;

        public PartDetail(MovieClip mc, Vector2 size) {
            this.mc = mc;
            this.size = size;
        }
    }
}
