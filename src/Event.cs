/*
 * Carries a message's named arguments in a string-to-object dictionary, built from up to four
 * key/value pairs, from an existing dictionary, or from an array keyed by each value's runtime
 * type name. Handlers read values back through the indexer, which throws on an unknown key.
 */
using System;
using System.Collections.Generic;

public class MessageEvent{

	protected Dictionary<string, object> _args = new Dictionary<string, object>();

	public MessageEvent(){ 
	
	}

	public MessageEvent(string key, object val){ 
		_args.Add(key, val);
	}

	public MessageEvent(string key1, object val1, 
	                    string key2, object val2){ 
		// Dictionary.Add throws if two keys passed to these constructors are equal.
		_args.Add(key1, val1);
		_args.Add(key2, val2);
	}

	public MessageEvent(string key1, object val1, 
	                    string key2, object val2,
	                    string key3, object val3){ 
		_args.Add(key1, val1);
		_args.Add(key2, val2);
		_args.Add(key3, val3);
	}

	public MessageEvent(string key1, object val1, 
	                    string key2, object val2,
	                    string key3, object val3, 
	                    string key4, object val4){ 
		_args.Add(key1, val1);
		_args.Add(key2, val2);
		_args.Add(key3, val3);
		_args.Add(key4, val4);
	}

	public MessageEvent(Dictionary<string, object> args){ 
		// Keeps the caller's dictionary instead of copying it, so later changes to that dictionary
		// show here.
		_args = args;
	}

	public MessageEvent(object[] args){ 
		for (int i = 0; i < args.Length; ++i) {
			// Repeated type names get a counter suffix, so two int arguments become "Int32" and
			// "Int321".
			string name = args[i].GetType().Name;
			object val = args[i];

			if (!_args.ContainsKey (name)) {
				_args.Add (name, val);
			} else {
				int p = 1;

				for (;;) {
					if (!_args.ContainsKey (name + p)) {
						_args.Add (name + p, val);
						break;
					}
					++p;
				}
			}
		}
	}

	protected void _Add(string key, object val){
		_args.Add(key, val);
	}

	public object this[string ind]{
		get {
			object val;

			if( _args.TryGetValue (ind, out val) ){
				return val;
			}else{
				throw new ArgumentException("In MessageEvent not contain property: " + ind);
			}			
		}
	}

//End MessageEvent
}

public class GUIEvent : MessageEvent{

	public static readonly int ADS_SHOW_BANNER = 10000;

}
