// Stand-in for the uniSWF renderer's events (namespace pumpkin.events): listeners by event type on
// every display object, and events that bubble up the parents with target and currentTarget.
using System.Collections.Generic;

namespace pumpkin.events
{
	public delegate void EventCallback(CEvent e);

	public class CEvent
	{
		public string type;
		public bool bubbles;
		public object target;
		public object currentTarget;

		public CEvent(string type, bool bubbles)
		{
			this.type = type;
			this.bubbles = bubbles;
		}
	}

	public class MouseEvent : CEvent
	{
		public const string CLICK = "click";
		public const string MOUSE_DOWN = "mouseDown";
		public const string MOUSE_UP = "mouseUp";
		public const string MOUSE_LEAVE = "mouseLeave";

		public MouseEvent(string type) : base(type, true) { }
	}

	public class EventDispatcher
	{
		readonly Dictionary<string, List<EventCallback>> _listeners = new Dictionary<string, List<EventCallback>>();

		public void addEventListener(string type, EventCallback callback)
		{
			List<EventCallback> list;
			if (!_listeners.TryGetValue(type, out list))
				_listeners[type] = list = new List<EventCallback>();
			list.Add(callback);
		}

		public void removeEventListener(string type, EventCallback callback)
		{
			List<EventCallback> list;
			if (_listeners.TryGetValue(type, out list))
			{
				list.Remove(callback);
				if (list.Count == 0) _listeners.Remove(type);
			}
		}

		public bool hasEventListener(string type)
		{
			return _listeners.ContainsKey(type);
		}

		protected void _Notify(CEvent e)
		{
			List<EventCallback> list;
			if (_listeners.TryGetValue(e.type, out list))
				foreach (EventCallback callback in list.ToArray())
					callback(e);
		}
	}
}
