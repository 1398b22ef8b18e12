/*
 * Wraps a clip whose child text field is named label, exposing its text, and forwards clicks on
 * the clip to the click callback while the container is active and a callback is set. Listeners
 * are attached on construction and removed by Dispose or by setting active to false.
 */
using UnityEngine;

using pumpkin.display;
using pumpkin.events;
using pumpkin.text;
using System;

public class LabelGUI : ElementGUI {
	public Action<LabelGUI, MouseEvent> click;
	
	bool _isReact;

	public LabelGUI(MovieClip mc, ContainerGUI container) : base(mc, container) {
		active = true;
	}

	public string text {
		get {
			return mc.getChildByName<TextField>("label").text;
		}
		set {
			mc.getChildByName<TextField>("label").text = value;
		}
	}

	/// <summary>
	/// Changes listeners only when the state flips, and the hasEventListener checks keep the click
	/// handler from being added twice.
	/// </summary>
	protected void _React(bool val) {
		if (_isReact != val) {
			_isReact = val;

			if (val) {
				if (!_mc.hasEventListener(MouseEvent.CLICK)) {
					_mc.addEventListener(MouseEvent.CLICK, _Click_Event);
				}
			} else {
				if (_mc.hasEventListener(MouseEvent.CLICK)) {
					_mc.removeEventListener(MouseEvent.CLICK, _Click_Event);
				}
			}
		}
	}

	void _Click_Event(CEvent e) {
		if (_container.isActive && click != null) {
			click(this, e as MouseEvent);
		}
	}

	public bool active {
		get {
			return _isReact;
		}
		set {
			_React(value);
		}
	}

	public override void Dispose() {
		base.Dispose();
		
		_React(false);
	}
}
