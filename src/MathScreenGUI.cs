/*
 * Shows rows of math expressions inside a scrollable, clipped panel and lets a finger drag them.
 * Strings go through Convert into DSymbol arrays. SetTextLine clones those and has _CreateIn lay
 * them out, with powers, subscripts, fractions and line wrapping, into one MovieClip per row under
 * _rootChild. _PostWork then stacks and colors the rows. Scrolling moves _rootChild itself:
 * touches in Update move _targetScroll, and _Update eases the real position toward it and keeps it
 * inside limits set by rect, borderClip and borderText.
 */
using System.Collections.Generic;
using System.Reflection;
using pumpkin.display;
using pumpkin.text;
using UnityEngine;

/// <summary>
/// 数式画面のGUI
/// </summary>
public class MathScreenGUI : ElementGUI {
	/// <summary>
	/// Tint that _PostWork gives the newest row; colorSecond goes to the other rows.
	/// </summary>
	public Color colorPrime = Color.black;
	public Color colorSecond = Color.gray;
	/// <summary>
	/// x is the gap after each symbol, scaled by the depth font factor; y is the gap between
	/// wrapped sub-rows of one expression.
	/// </summary>
	public Vector2 space;
	public float spaceRow;
	/// <summary>
	/// Smoothing time for Mathf.SmoothDamp; at zero or below, _Update does not move scroll toward
	/// _targetScroll.
	/// </summary>
	public float timeScroll;
	public string pageName;
	public float scale;
	/// <summary>
	/// Offset added to the converted touch position before it is tested against rect.
	/// </summary>
	public Vector2 posGl;
	/// <summary>
	/// 新しいテキストを下から上に積み上げるか
	/// </summary>
	public bool isSnapUp;
	public bool isWarpText = true;
	private Scale9GUI _scale9GUI;
	private MovieClip _root;
	private Vector2 _borderClip;
	private Vector2 _borderText;
	/// <summary>
	/// Text templates by font, then by slot; GetText and _GetMaxTextSymbol use only element 0 of a
	/// font's list.
	/// </summary>
	private List<List<TextField>> _texts = new List<List<TextField>>();
	private List<RowDetail> _rows = new List<RowDetail>();
	private bool _isReact;
	private Vector2 _targetScroll;
	/// <summary>
	/// Velocity state that Mathf.SmoothDamp keeps between frames, one component per axis.
	/// </summary>
	private Vector2 _targetScrollVelocity;
	/// <summary>
	/// _rootChild height seen by the previous _PostWork, used for the flagImm adjustment.
	/// </summary>
	private float _lastHeight;
	/// <summary>
	/// Finger that owns the current drag, or -1 when no finger does.
	/// </summary>
	private int _fingerId = -1;
	/// <summary>
	/// One-shot request read by the next _PostWork: shift scroll by the change in height, then
	/// clear.
	/// </summary>
	public bool flagImm;

	public MathScreenGUI(MovieClip mc, ContainerGUI container)
		: base(mc, container) {
		_scale9GUI = new Scale9GUI(mc.getChildByName<MovieClip>("back"), container);
		_scale9GUI.scaleArrow = scaleArrow;
		_root = mc.getChildByName<MovieClip>("front");
		// rootChild
		var rootChild = NewMovieClip();
		// Becomes child 0 of _root, which is where _rootChild looks for it; every row and all
		// scrolling hang on this clip.
		_root.addChild(rootChild);
		// テキスト取得
		for (var i = 0; i < 3; i++) {
			_texts.Add(new List<TextField>());
			for (var j = 0; j < 10; j++) {
				// Template names are font_ plus font index plus slot, for example font_02; missing
				// names are skipped, so a list may be short or empty.
				var text = _root.getChildByName<TextField>("font_" + i + "" + j);
				if (text == null) {
					continue;
				}
				_texts[_texts.Count - 1].Add(text);
				// Detached so the templates themselves never show; only their clones do.
				text.parent.removeChild(text);
			}
		}
		active = true;
		GUIManager.Add(this);
	}

	/// <summary>
	/// Updateフレームの待ちなしに座標をすぐに確定する
	/// </summary>
	public void SetPosImm() {
		// Lays out and, when smoothing is on, jumps scroll straight to the clamped target so no
		// easing is left for later frames.
		_Update();
		if (timeScroll > 0f) {
			_targetScroll = _ClampTargetScroll(_targetScroll);
			scroll = _targetScroll;
		}
	}

	/// <summary>
	/// 座標を枠内に収める
	/// </summary>
	public void ClampScroll() {
		_targetScroll = _ClampTargetScroll(_targetScroll);
	}

	public bool active {
		get {
			return _isReact;
		}
		set {
			_React(value);
		}
	}

	/// <summary>
	/// このGUIにアクセスしていた他のGUIへの参照を除去します
	/// </summary>
	public override void Dispose() {
		base.Dispose();
		_React(false);
		GUIManager.Remove(this);
	}

	public bool visible {
		get {
			return _root.visible;
		}
		set {
			if (_root.visible == value) {
				return;
			}
			_scale9GUI.mc.visible = value;
			_root.visible = value;
		}
	}

	/// <summary>
	/// スクロールバーとタッチ機能の有効無効を切り替えます
	/// </summary>
	protected void _React(bool val) {
		if (_isReact != val) {
			_isReact = val;
		}
	}

	public override void Update() {
		// Drags and easing advance only while the owning container is active.
		if (_container.isActive) {
			// タッチ処理
			foreach (Touch touch in GUIManager.inst.touches) {
				// Touch y grows upward, so Began flips it with Screen.height before adding posGl
				// and testing rect. Only the first finger to land inside while none is held claims
				// the drag.
				switch (touch.phase) {
				case TouchPhase.Began:
					// ドラッグ状態でなくこのGUIの範囲内なら
					if (_fingerId == -1 && rect.Contains(new Vector2(
						touch.position.x + posGl.x, Screen.height - touch.position.y + posGl.y))) {
						_fingerId = touch.fingerId;
					}
					break;
				case TouchPhase.Ended:
				case TouchPhase.Canceled:
					if (_fingerId == touch.fingerId) {
						_fingerId = -1;
						_targetScroll = _ClampTargetScrollUpDrag(_targetScroll);
					}
					break;
				case TouchPhase.Moved:
					if (_fingerId == touch.fingerId) {
						// Screen y runs up and display y runs down, so the y delta is negated and
						// dragging up moves the content up.
						_targetScroll += new Vector2(touch.deltaPosition.x, -touch.deltaPosition.y);
					}
					break;
				}
			}
			_Update();
		}
	}

	private void _Update() {
		// 即時変更でない場合重みづけで変更する
		if (timeScroll > 0) {
			scroll = new Vector2(Mathf.SmoothDamp(scroll.x, _targetScroll.x, ref _targetScrollVelocity.x, timeScroll),
				Mathf.SmoothDamp(scroll.y, _targetScroll.y, ref _targetScrollVelocity.y, timeScroll));
		}
		// 枠外処理
		scroll = _ClampScroll(scroll);
		// While a finger holds, the target may leave the limits; once released, it is pulled back
		// and easing carries scroll after it.
		if (!isDrag) {
			_targetScroll = _ClampTargetScroll(_targetScroll);
		}
		// 矢印の有効無効
		_scale9GUI.SetArrow(0, scroll.y < _borderText.y - 2f);
		// Arrows 0 and 1 light while the content sits more than 2 units past the top or bottom
		// limit used by _ClampTargetScroll; arrows 2 and 3 do the same horizontally, measured from
		// rect.x.
		_scale9GUI.SetArrow(1, scroll.y > rect.height - _rootChild.height - borderText.y + 2f);
		_scale9GUI.SetArrow(2, scroll.x - rect.x < _borderText.x - 2f);
		_scale9GUI.SetArrow(3, scroll.x - rect.x > rect.width - _rootChild.width - borderText.x + 2f);
	}

	/// <summary>
	/// 目標オフセットを枠内に収める
	/// </summary>
	/// <param name="pos"></param>
	/// <returns></returns>
	private Vector2 _ClampTargetScroll(Vector2 pos) {
		// 上下
		if (isSnapUp) {
			// Content taller than the room left after the borders may range from its bottom at
			// rect.height - borderText.y up to its top at borderText.y.
			if (_rootChild.height > rect.height - _borderClip.y - borderText.y) {
				pos.y = Mathf.Clamp(pos.y, rect.height - _rootChild.height - borderText.y, borderText.y);
			} else {
				pos.y = borderText.y;
			}
		} else {
			// Without isSnapUp, short content is bottom-aligned: with rect.height 400, height 100
			// and borderText.y 10, y becomes 290 and the bottom sits at 390.
			if (_rootChild.height > rect.height - _borderClip.y - borderText.y) {
				pos.y = Mathf.Clamp(pos.y, rect.height - _rootChild.height - borderText.y, borderText.y);
			} else {
				// 上下どちらにもずらせないなら
				pos.y = rect.height - _rootChild.height - borderText.y;
			}
		}
		// 左右
		if (_rootChild.width > rect.width - _borderClip.x - borderText.x) {
			// Same rule horizontally, relative to rect.x; narrow content stays at the left border.
			pos.x = Mathf.Clamp(pos.x - rect.x, rect.width - _rootChild.width - borderText.x,
				borderText.x) + rect.x;
		} else {
			pos.x = borderText.x + rect.x;
		}
		return pos;
	}

	private Vector2 _ClampScroll(Vector2 pos) {
		// 左右
		if (_rootChild.width <= rect.width - _borderClip.x - borderText.x) {
			// Acts on the shown position, not the target, and only pins narrow content to the
			// left; y is left to the easing.
			pos.x = borderText.x + rect.x;
		}
		return pos;
	}

	/// <summary>
	/// ドラックを離したときの処理
	/// 慣性もたせるならここに処理書く
	/// </summary>
	private Vector2 _ClampTargetScrollUpDrag(Vector2 pos) {
		return pos;
	}

	protected void _Resize(Rect rect) {
		// The clip window is rect shrunk by borderClip on every side.
		_root.hasClipRect = true;
		_root.clipRect = new Rect(rect.x + borderClip.x, rect.y + borderClip.y,
			rect.width - borderClip.x * 2, rect.height - borderClip.y * 2);
	}

	public void RemoveTextLine(int index) {
		// 座標補正
		_rootChild.y += _rows[index].mc.height;
		// MCの除去
		_rows[index].mc.parent.removeChild(_rows[index].mc);
		// Moving the content down by the removed height comes first; _PostWork then re-stacks the
		// remaining rows from rect.y.
		_rows.RemoveAt(index);
		_PostWork();
	}

	public void RemoveTextLine() {
		for (var i = 0; i < _rows.Count; i++) {
			// Drops every row without calling _PostWork, so _lastHeight keeps the old height.
			_rows[i].mc.parent.removeChild(_rows[i].mc);
		}
		_rows = new List<RowDetail>();
	}

	public void AddTextLine(string str) {
		AddTextLine(Convert(str));
	}

	public void SetTextLine(int index, string str) {
		SetTextLine(index, Convert(str));
	}

	public void AddTextLine(DSymbol[] symbols) {
		var rd = new RowDetail();
		_rows.Add(rd);
		SetTextLine(_rows.Count - 1, symbols);
		scroll = _ClampScroll(scroll);
	}

	public void AddTextLineEmded(MovieClip mc) {
		var rd = new RowDetail();
		_rows.Add(rd);
		// A lone symbol carrying mcEmbed makes SetTextLine show that clip as the row instead of
		// building text.
		var ds = new DSymbol(TypeDSymbol.EMBED);
		ds.mcEmbed = mc;
		SetTextLine(_rows.Count - 1, new DSymbol[] { ds });
		scroll = _ClampScroll(scroll);
	}

	public List<DSymbol[]> GetTextLineAll() {
		var returns = new List<DSymbol[]>();
		foreach (var row in _rows) {
			foreach (var symbol in row.symbols) {
				// Clears display references on the stored symbols themselves and returns those
				// same arrays; only EMBED symbols keep mcEmbed, so their clips can be shown again
				// by SetTextLineAll.
				symbol.mc = null;
				if (symbol.type != TypeDSymbol.EMBED) {
					symbol.mcEmbed = null;
				}
			}
			returns.Add(row.symbols);
		}
		return returns;
	}

	public void SetTextLineAll(List<DSymbol[]> list) {
		// One RemoveTextLine() call empties the list, so this loop body runs at most once.
		while (TextLineCount() > 0) {
			RemoveTextLine();
		}
		foreach (var symbols in list) {
			AddTextLine(symbols);
		}
	}

	public Vector2 GetTextLineSize(int index) {
		return new Vector2(_rows[index].mc.width, _rows[index].mc.height);
	}

	public int TextLineCount() {
		return _rows.Count;
	}

	/// <summary>
	/// 文字列からSymbols配列へ
	/// </summary>
	/// <returns></returns>
	public DSymbol[] Convert(string str) {
		// Markup: / and : both become DIV shown as ':'; * and × become MUL shown as '×'; U, D and
		// E open a power, open a subscript and close either; [, | and ] start, split and end a
		// fraction; {, } and M are dropped; other non-space characters gather into CHAR runs.
		char[] chars = str.ToCharArray();
		List<DSymbol> symbols = new List<DSymbol>();
		var nowFont = 0;
		// Example: "~12+3~" gives CHAR(font 1,"2"), PLUS, CHAR(font 1,"3") and an empty CHAR(font
		// 0).
		for (int loop = 0; loop < chars.Length; loop++) {
			switch (chars[loop]) {
			case 'X':
				symbols.Add(new DSymbol(TypeDSymbol.X, chars[loop].ToString()));
				break;
			case '+':
				symbols.Add(new DSymbol(TypeDSymbol.PLUS, chars[loop].ToString()));
				break;
			case '-':
				symbols.Add(new DSymbol(TypeDSymbol.MINUS, chars[loop].ToString()));
				break;
			case '/':
			case ':':
				symbols.Add(new DSymbol(TypeDSymbol.DIV, ":"));
				break;
			case '*':
			case '×':
				symbols.Add(new DSymbol(TypeDSymbol.MUL, "×"));
				break;
			case 'U':
				symbols.Add(new DSymbol(TypeDSymbol.UP));
				break;
			case 'D':
				symbols.Add(new DSymbol(TypeDSymbol.DOWN));
				break;
			case 'E':
				symbols.Add(new DSymbol(TypeDSymbol.END_UD));
				break;
			case '[':
				symbols.Add(new DSymbol(TypeDSymbol.FRACTION_S, "#"));
				break;
			case ']':
				symbols.Add(new DSymbol(TypeDSymbol.FRACTION_E, "#"));
				break;
			case '|':
				symbols.Add(new DSymbol(TypeDSymbol.FRACTION_C));
				break;
			case '{':
				break;
			case '}':
				break;
			case 'M':
				break;
			case '~':
				// 文字のfont調整
				if (nowFont != 0) {
					// A ~ while a font is set returns to font 0 and adds an empty CHAR so later
					// text starts a new run; if another ~ follows, that one picks the next font at
					// once and the separator is left out.
					nowFont = 0;
					// 二回連続なら区切りは追加しない
					if (!(loop + 1 < chars.Length && chars[loop + 1] == '~')) {
						symbols.Add(new DSymbol(TypeDSymbol.CHAR, nowFont, string.Empty));
					}
				} else {
					// font取得
					if (loop + 1 < chars.Length) {
						// A ~ at font 0 reads the next character as the font and skips it; a
						// non-digit leaves font 0. _texts holds three lists, so GetText can look
						// up only fonts 0 to 2.
						int n;
						if (int.TryParse(chars[loop + 1].ToString(), out n)) {
							nowFont = n;
						}
						loop++;
					}
				}
				break;
			case '&':
				symbols.Add(new DSymbol(TypeDSymbol.CHAR, nowFont, "&"));
				break;
			case 'C':
				symbols.Add(new DSymbol(TypeDSymbol.CHAR, nowFont, "C"));
				break;
			default:
				var c = chars[loop].ToString();
				if (c != " ") {
					// Text joins the last symbol only if that is a CHAR in the same font, is not
					// "&" and is not over 20 characters; otherwise a new CHAR starts.
					if (symbols.Count == 0 || symbols[symbols.Count - 1].type != TypeDSymbol.CHAR ||
						symbols[symbols.Count - 1].type == TypeDSymbol.CHAR && (nowFont !=
						symbols[symbols.Count - 1].font || symbols[symbols.Count - 1].symbol.Length > 20 ||
						symbols[symbols.Count - 1].symbol == "&")) {
						symbols.Add(new DSymbol(TypeDSymbol.CHAR, nowFont, string.Empty));
					}
					symbols[symbols.Count - 1].symbol += c;
				}
				break;
			}
		}
		return symbols.ToArray();
	}

	/// <summary>
	/// 配列からOneNumScreen計算内容へ
	/// </summary>
	/// <param name="index"></param>
	/// <param name="syms"></param>
	public void SetTextLine(int index, DSymbol[] syms) {
		// 配列をディープコピーする
		var symbols = _Clone(syms);
		// The row must already exist; AddTextLine appends an empty RowDetail before calling here.
		var row = _rows[index];
		row.symbols = symbols;
		if (row.mc != null && row.mc.parent != null) {
			// 以前のテキストを除去
			row.mc.parent.removeChild(row.mc);
		}
		if (symbols.Length == 1 && symbols[0].mcEmbed != null) {
			row.mc = symbols[0].mcEmbed;
		} else {
			row.mc = _Create(symbols);
		}
		_rootChild.addChild(row.mc);
		// Every row is restacked and recolored after any change.
		_PostWork();
	}

	/// <summary>
	/// 配列クローン
	/// </summary>
	private DSymbol[] _Clone(DSymbol[] symbols) {
		DSymbol[] newSyms = new DSymbol[symbols.Length];
		for (int loop = 0; loop < symbols.Length; loop++) {
			newSyms[loop] = symbols[loop].Clone();
		}
		return newSyms;
	}

	/// <summary>
	/// 計算の解析結果から表示内容に変換生成
	/// </summary>
	private MovieClip _Create(DSymbol[] symbols) {
		// Clips left on the symbols from an earlier build are detached before the rebuild.
		_Clear(symbols);
		return _CreateIn(symbols);
	}

	private void _Clear(DSymbol[] symbols) {
		for (var i = 0; i < symbols.Length; i++) {
			symbols[i].isWrap = false;
			if (symbols[i].mc != null && symbols[i].mc.parent != null) {
				symbols[i].mc.parent.removeChild(symbols[i].mc);
			}
			if (symbols[i].mcEmbed != null && symbols[i].mcEmbed.parent != null) {
				symbols[i].mcEmbed.parent.removeChild(symbols[i].mcEmbed);
			}
		}
	}

	/// <summary>
	/// 始点の分数記号を探す
	/// </summary>
	private void _FindStart(List<DSymbol> symbols, int end, out int start) {
		// Walks back with depth 1: FRACTION_E raises it, FRACTION_S lowers it, and reaching 0 sets
		// start one past that FRACTION_S; with no match start stays end.
		start = end;
		var conFra = 1;
		for (var i = end; i >= 0; i--) {
			// 外側の分数を終了したならbreak
			if (symbols[i].type == TypeDSymbol.FRACTION_S) {
				conFra--;
				if (conFra == 0) {
					start = i + 1;
					return;
				}
			}
			if (symbols[i].type == TypeDSymbol.FRACTION_E) {
				conFra++;
			}
		}
	}

	/// <summary>
	/// 終点、中心の分数記号を探す
	/// </summary>
	private void _FindEnd(List<DSymbol> symbols, int start, out int center, out int end) {
		// Walks forward with depth 1: a FRACTION_C at depth 1 is the divider, and the FRACTION_E
		// that brings depth to 0 makes end the index before it; with no match both stay start.
		center = start;
		end = start;
		var conFra = 1;
		for (var i = start; i < symbols.Count; i++) {
			// 外側の分数を終了したならbreak
			if (symbols[i].type == TypeDSymbol.FRACTION_S) {
				conFra++;
			}
			if (symbols[i].type == TypeDSymbol.FRACTION_C && conFra == 1) {
				center = i;
			}
			if (symbols[i].type == TypeDSymbol.FRACTION_E) {
				conFra--;
				if (conFra == 0) {
					end = i - 1;
					return;
				}
			}
		}
	}

	private MovieClip _CreateIn(DSymbol[] symbols, bool isWrap = true) {
		if (symbols.Length == 0) {
			return NewMovieClip();
		}
		var symList = new List<DSymbol>(symbols);
		var mc = NewMovieClip();
		// 文字出力位置
		var pos = Vector2.zero;

		// その関数内での改行数
		int rowCount = 1;

		// 累乗・添字の入れ子
		var kakoList = new Stack<TypeDSymbol>();
		// font is 1.5/(depth+1): 1.5 at top level, 0.75 one level in, 0.5 two levels in. It scales
		// spacing and the MINUS and DIV lifts.
		for (var i = 0; i < symList.Count; i++) {
			// 累乗演算、以下のフォントサイズに設定
			var font = 1f / ((kakoList.Count + 1f) / 1.5f);
			if (symList[i].type == TypeDSymbol.FRACTION_S) {
				var centerEnd = i + 1;
				int center, end;
				// Example "[1|2]": FRACTION_S at 0, so the search starts at 1 and gives center 2
				// and end 3; after the build, end++ puts i on 4, the FRACTION_E.
				_FindEnd(symList, centerEnd, out center, out end);
				// 分数は別関数
				if (symList[i].mcEmbed == null) {
					// The fraction is kept on both ends and drawn at the FRACTION_E, so the
					// symbols inside are never drawn one by one at this level.
					var fraction = _CreateFraction(centerEnd, center, end, symList);
					symList[i].mcEmbed = fraction;
					center++;
					end++;
					i = end;
					symList[i].mcEmbed = fraction;
				} else {
					// On a pass after wrapping, the FRACTION_S already holds the fraction, so the
					// loop jumps to its FRACTION_E and reuses it.
					i = end + 1;
				}
			}
			if (symList[i].type == TypeDSymbol.UP || symList[i].type == TypeDSymbol.DOWN) {
				kakoList.Push(symList[i].type);
			} else if (symList[i].type == TypeDSymbol.END_UD) {
				kakoList.Pop();
			}
			// 補助列挙
			if (symList[i].type == TypeDSymbol.UP || symList[i].type == TypeDSymbol.DOWN) {
				// UP and DOWN draw nothing and pull the next symbol left by half a gap.
				pos.x += -space.x * font / 2;
				continue;
			}

			if (!string.IsNullOrEmpty(symList[i].symbol)) {
				// create
				MovieClip mS;
				// Only symbols with text get here; the rest draw nothing and leave pos alone.
				if (symList[i].type == TypeDSymbol.FRACTION_E) {
					mS = symList[i].mcEmbed;
					symList[i].mc = mS;
					mc.addChild(mS);
				} else {
					mS = GetText(kakoList.Count, symList[i].font, symList[i].symbol);
					// "#" markers keep their width but are made invisible.
					if (symList[i].symbol == "#") {
						mS.alpha = 0;
					}
					symList[i].mc = mS;
					mc.addChild(mS);
				}
				// userData tags the clip with its wrap row so the grouping after the loop can sort
				// it.
				mS.x = pos.x;
				mS.y = pos.y;
				// ソート用番付
				mS.userData = rowCount;
				// y座標補助
				mS.y += _GetYAddPos(kakoList);

				// - は文字列分うえに
				if (symList[i].type == TypeDSymbol.MINUS) {
					mS.y += -1f * font;
				}

				// : は文字列分うえに
				if (symList[i].type == TypeDSymbol.DIV) {
					mS.y += -2f * font;
				}

				// Past rect.width minus borderText.x and one '+' width at this depth, a wrapping
				// layout walks back to find a break point.
				pos.x += mS.width + space.x * font;
				// 画面を横切るなら改行
				if (pos.x > rect.width - borderText.x - _GetMaxTextSymbol(kakoList.Count) && isWrap) {
					// 折り返し処理
					for (; i > 0; i--) {
						// 一つ折り返していたらbreak
						if (symList[i].isWrap) {
							// A symbol already marked isWrap ends the walk, so a stretch is
							// rewrapped at most once and the loop cannot repeat forever.
							break;
						} else if (kakoList.Count == 0 && _IsCanNewRow(symList[i].type)) {
							// At top level an operator breaks the line: the same object is
							// inserted again after itself, so it stays at the end of this row and
							// is drawn again at the start of the next.
							symList.Insert(i, symList[i]);
							pos.x = 0;
							pos.y = 0;
							rowCount++;
							symList[i].isWrap = true;
							break;
						}
						// 除去
						if (symList[i].mc != null) {
							// Symbols passed over are removed and their width is given back; the
							// outer loop draws them again after the break.
							pos.x -= symList[i].mc.width + space.x * font;
							mc.removeChild(symList[i].mc);
							symList[i].mc = null;
						}
						// 分数の終点まで折り返したらその行程は戻さずに補助の始点まで戻る
						if (symList[i].type == TypeDSymbol.FRACTION_E) {
							symList[i].isWrap = true;
							int center;
							_FindStart(symList, i - 1, out center);
							// Steps back past the whole fraction to its FRACTION_S: with E at 7
							// and _FindStart giving 4, i becomes 3. The fraction clip is reused
							// later.
							i -= i - center + 1;
						}
						symList[i].isWrap = true;
					}
				}
			}
		}
		// Only wrapping calls split into sub-rows; fraction halves stay on one line.
		if (isWrap) {
			// ソートしてセリフごとに区切る
			var mcList = new List<DisplayObject>[rowCount];
			for (var i = 0; i < mc.numChildren; i++) {
				var dispObj = mc.getChildAt(i);
				// userData holds the 1-based rowCount, so row r goes to mcList[r - 1].
				var index = (int)dispObj.userData - 1;
				if (mcList[index] == null) {
					mcList[index] = new List<DisplayObject>();
				}
				mcList[index].Add(dispObj);
			}
			var mcs = new MovieClip[mcList.Length];
			for (var i = 0; i < mcList.Length; i++) {
				mcs[i] = NewMovieClip();
				mc.addChild(mcs[i]);
				for (var j = 0; j < mcList[i].Count; j++) {
					mcs[i].addChild(mcList[i][j]);
				}
				mcs[i].y -= mcs[i].getBounds(mcs[i]).top;
			}
			// 行ラインそろえる
			float yMovie = 0;
			// Sub-rows stack with space.y between them: heights 30 and 25 with space.y 5 give y 0
			// and 35.
			for (var i = 0; i < mcs.Length; i++) {
				mcs[i].y += yMovie;
				yMovie += mcs[i].height + space.y;
			}
		}
		return mc;
	}

	/// <summary>
	/// 累乗演算用アドオン
	/// </summary>
	private float _GetYAddPos(Stack<TypeDSymbol> stack) {
		const float PLUS_ONE_FONT_Y = 15;
		// 配列に直す
		TypeDSymbol[] array = stack.ToArray();
		float ad = 0;
		float plusFont = 1;
		// ToArray lists the top first, so this loop starts at the outermost level. Each level
		// multiplies the step by 0.8; UP lifts by 15 times it, DOWN lowers by 15 times it over
		// 0.8. UP in UP gives -12 - 9.6 = -21.6; DOWN in UP gives -12 + 12 = 0.
		for (int i = array.Length - 1; i >= 0; i--) {
			plusFont *= 0.8f;
			if (array[i] == TypeDSymbol.UP) {
				ad -= PLUS_ONE_FONT_Y * plusFont;
			} else if (array[i] == TypeDSymbol.DOWN) {
				ad += PLUS_ONE_FONT_Y * plusFont / 0.8f;
			}
		}
		return ad;
	}

	/// <summary>
	/// 分数作成
	/// </summary>
	private MovieClip _CreateFraction(int start, int center, int end, List<DSymbol> symbolsList) {
		// 情報コピー
		var old = symbolsList.ToArray();
		// 削除
		var symbols = new DSymbol[end - start + 1];
		System.Array.Copy(old, start, symbols, 0, symbols.Length);
		_Clear(symbols);

		// Numerator runs from start to center - 1 and denominator from center + 1 to end; with no
		// divider, center equals start and everything goes below the line.
		var topNum = new DSymbol[center - start];
		var buttomNum = new DSymbol[end - center];
		System.Array.Copy(symbols, 0, topNum, 0, topNum.Length);
		System.Array.Copy(symbols, center - start + 1, buttomNum, 0, buttomNum.Length);

		var top = _CreateIn(topNum, false);
		var buttom = _CreateIn(buttomNum, false);
		var movie = NewMovieClip();
		var line = NewMovieClip("Line");
		movie.addChild(top);
		movie.addChild(buttom);
		var w = Mathf.Max(top.width, buttom.width);
		movie.addChild(line);
		// The line sits 3 units below the numerator's bottom and the denominator 3 below the line;
		// the line is stretched to the wider half.
		line.y += top.height + top.getBounds(top).top + 3;
		buttom.y += line.y - buttom.getBounds(buttom).top + line.height + 3;
		line.scaleX = w / line.width;
		movie.scaleX = 0.7f;
		movie.scaleY = 0.7f;
		// After the 0.7 scale, all children move by one amount, taken from half the numerator
		// height and half the scaled height, to set where the fraction sits in the row.
		float height = -top.height / 2 + movie.height / 2 * movie.scaleY;
		for (int k = 0; k < movie.numChildren; k++) {
			movie.getChildAt(k).y -= height;
		}
		top.x = (w - top.width) / 2;
		buttom.x = (w - buttom.width) / 2;
		return movie;
	}

	/// <summary>
	/// path変更で参照先を仕切りなおせるように
	/// </summary>
	private MovieClip NewMovieClip(string name) {
		// Loads the named symbol from the page's swf, so pageName must be set before fractions,
		// cursors or roots are built.
		return new MovieClip(GUIManager.PATH_FLASH + pageName + ".swf", name);
	}

	private bool _IsCanNewRow(TypeDSymbol typeS) {
		return typeS == TypeDSymbol.DIV || typeS == TypeDSymbol.MUL ||
			typeS == TypeDSymbol.MINUS || typeS == TypeDSymbol.PLUS;
	}

	private void _PostWork() {
		float pos = rect.y;
		// 正常に参照が切れていない場合の対応
		for (int loop = 0; loop < _rows.Count; loop++) {
			// Null rows are dropped; loop-- rechecks the index that moved down.
			if (_rows[loop].mc == null) {
				_rows.RemoveAt(loop--);
			}
		}
		// mcカラー管理
		if (isSnapUp) {
			// With isSnapUp the newest row goes on top at rect.y, with older ones below.
			for (int loop = _rows.Count - 1; loop >= 0; loop--) {
				_rows[loop].mc.y = pos;
				pos += _rows[loop].mc.height + spaceRow;
				var color = colorSecond;
				if (loop == _rows.Count - 1) {
					color = colorPrime;
				}
				_rows[loop].mc.colorTransform = color;
			}
		} else {
			// Otherwise rows run oldest to newest. The row before the newest also gets colorPrime
			// when the newest has no symbols.
			for (int loop = 0; loop < _rows.Count; loop++) {
				_rows[loop].mc.y = pos;
				pos += _rows[loop].mc.height + spaceRow;
				var color = colorSecond;
				if (loop == _rows.Count - 1) {
					color = colorPrime;
					pos += spaceRow * 4;
				} else if (loop == _rows.Count - 2) {
					var syms = _rows[_rows.Count - 1].symbols;
					if (syms == null || syms.Length == 0) {
						color = colorPrime;
					}
				}
				_rows[loop].mc.colorTransform = color;
			}
		}
		// If height grew by 40, dif is -40, and flagImm moves the content up 40 so its bottom
		// stays put.
		float dif = _lastHeight - _rootChild.height;
		if (flagImm) {
			scroll = scroll + new Vector2(0, dif);
		}
		_lastHeight = _rootChild.height;
		flagImm = false;
	}

	private MovieClip GetText(int index, int font, string text) {
		var mcSendan = NewMovieClip();
		DisplayObject textField;
		// "C" and "&" map to the Cursor and Sqrt symbols; other text is a clone of the font's
		// first template.
		if (text == "C") {
			textField = NewMovieClip("Cursor");
		} else if (text == "&") {
			textField = NewMovieClip("Sqrt");
		} else {
			textField = _texts[font][0].clone();
			((TextField)textField).text = text;
		}
		// index is the depth: depth 0 draws at scale × 0.8, depth 1 at scale × 0.64.
		var scaleF = Mathf.Pow(0.8f, index + 1);
		textField.scaleX = scale * scaleF;
		textField.scaleY = scale * scaleF;
		mcSendan.addChild(textField);
		return mcSendan;
	}

	private static T _Clone<T>(T obj) where T : new() {
		var ret = new T();
		// Copies each public field of obj's runtime type into a new T; reference fields end up
		// shared.
		var fieldInfos = obj.GetType().GetFields();
		foreach (var fieldInfo in fieldInfos) {
			fieldInfo.SetValue(ret, fieldInfo.GetValue(obj));
		}
		return ret;
	}

	private float _GetMaxTextSymbol(int index) {
		var scaleF = 1f * Mathf.Pow(0.8f, index + 1);
		// Wrap margin: width of '+' in font 0 at the size GetText uses at this depth.
		return _texts[0][0].getGlyph('+').charWidth * scale * scaleF;
	}

	private MovieClip NewMovieClip() {
		var mc = new MovieClip();
		mc.setFrame(1);
		return mc;
	}

	private MovieClip _rootChild {
		get {
			// Relies on the container added in the constructor staying child 0 of _root.
			return _root.getChildAt(0) as MovieClip;
		}
	}

	public Vector2 scroll {
		get {
			// Live position of the container; targetScroll is where _Update eases it toward.
			return new Vector2(_rootChild.x, _rootChild.y);
		}
		set {
			_rootChild.x = value.x;
			_rootChild.y = value.y;
		}
	}

	public Vector2 targetScroll {
		get {
			return _targetScroll;
		}
		set {
			_targetScroll = value;
		}
	}

	public Rect rect {
		get {
			return _scale9GUI.rect;
		}
		set {
			if (_scale9GUI.rect != value) {
				_scale9GUI.rect = value;
				_Resize(value);
			}
		}
	}

	public Vector2 borderClip {
		get {
			return _borderClip;
		}
		set {
			if (_borderClip != value) {
				_borderClip = value;
				_Resize(rect);
			}
		}
	}

	public Vector2 borderText {
		get {
			return _borderText;
		}
		set {
			if (_borderText != value) {
				_borderText = value;
				_Resize(rect);
			}
		}
	}

	/// <summary>
	/// 指を吸われているか
	/// </summary>
	public bool isDrag {
		get {
			// True from a Began inside rect until that finger ends or is canceled.
			return _fingerId != -1;
		}
	}

	public float scaleArrow {
		get {
			return _scale9GUI.scaleArrow;
		}
		set {
			_scale9GUI.scaleArrow = value;
		}
	}

	protected class RowDetail {
		/// <summary>
		/// One shown row: its clip and the cloned symbols it was built from.
		/// </summary>
		public MovieClip mc;
		public DSymbol[] symbols;

		public Vector2 size {
			get {
				return new Vector2(mc.width, mc.height);
			}
		}
	}
}
