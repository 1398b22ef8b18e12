/*
 * Routes messages by integer id to handlers on a MonoBehaviour, keeping one multicast delegate per
 * id. Listen adds to that delegate, Remove subtracts from it and drops the id once nothing is
 * left, and Send invokes every handler in subscription order.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;

public class MessageManager: MonoBehaviour{

	protected Dictionary<int, Action<MessageEvent>> _dictMess = new Dictionary<int, Action<MessageEvent>>();

	public void Listen(int id, Action<MessageEvent> messHandler){
		if( _dictMess.ContainsKey(id) ){
			_dictMess[id] += messHandler;
		}else{
			_dictMess.Add(id, messHandler);
		}
	}

	public bool IsListen(int id, Action<MessageEvent> messHandler){
		Action<MessageEvent> ac;
        
		if( _dictMess.TryGetValue(id, out ac) ){
			return ac.GetInvocationList().Any(x => x == (Delegate)messHandler);
		}

		return false;
	}
		
	public void Remove(int id, Action<MessageEvent> messHandler){
		Action<MessageEvent> action;

		if( _dictMess.TryGetValue(id, out action) ){
			action -= messHandler;

			if(action == null){
				_dictMess.Remove(id);
			}else{
				_dictMess[id] = action;
			}
		}
	}

	public void Send(int id){
		// Handlers receive a null event here, so they must check for null before using the
		// indexer.
		Send(id, null);
	}

	public void Send(int id, MessageEvent e){
		Action<MessageEvent> action;

		if( _dictMess.TryGetValue(id, out action) ){
			action( e );
		}
	}

//End MessageManager
}
