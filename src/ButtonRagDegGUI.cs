/*
 * Implements a two-state toggle button with the same listener switching as ButtonGUI. The frame of
 * mc holds the state, at frame state + 1. Press animations play on its first child clip, btnMc.
 * Each click while the container is active advances state modulo 2, which moves mc to the other
 * frame and replays the up animation before the click callback runs.
 */
using pumpkin.display;
using pumpkin.events;
using pumpkin.swf;
using System;

public class ButtonRagDegGUI : ElementGUI
{

	//[Code End]---------------------------------//
	//DEFINE VARIABLE : START
	public Action<ButtonRagDegGUI ,MouseEvent  > click;
	public Action<ButtonRagDegGUI ,MouseEvent  > up;
	public Action<ButtonRagDegGUI ,MouseEvent  > down;
	public Action<ButtonRagDegGUI ,MouseEvent  > leave;
	private bool _isReact = false;
	/// <summary>
	/// Toggle state; clicks keep it at 0 or 1, and mc shows frame state + 1.
	/// </summary>
	private int _state;
	//DEFINE VARIABLE : END

	//[Code End]---------------------------------//
	//DEFINE CONSTRUCTOR : START

	public ButtonRagDegGUI(MovieClip mc, ContainerGUI container) : base(mc, container) 
	{
		mc.buttonMode = true;
		active = true;
		// Called directly rather than through state, because _state already starts at 0 and the
		// setter would skip the call, leaving frame and animation unset.
		_SetState( 0 );
	}

	//DEFINE CONSTRUCTOR : END

	//[Code End]---------------------------------//
	//DEFINE METHOD : START

	protected void _React( bool val )
	{
		if ( _isReact != val )
		{
			_isReact = val;

			if ( val )
			{
				if ( _mc.hasEventListener( MouseEvent.CLICK ) == false )
				{
					_mc.addEventListener( MouseEvent.CLICK , _Click_Event );
				}

				if ( _mc.hasEventListener( MouseEvent.MOUSE_DOWN ) == false )
				{
					_mc.addEventListener( MouseEvent.MOUSE_DOWN , _Down_Event );
				}

				if ( _mc.hasEventListener( MouseEvent.MOUSE_UP ) == false )
				{
					_mc.addEventListener( MouseEvent.MOUSE_UP , _Up_Event );
				}

				if ( _mc.hasEventListener( MouseEvent.MOUSE_LEAVE ) == false )
				{
					_mc.addEventListener( MouseEvent.MOUSE_LEAVE , _Leave_Event );
				}
			}
			else
			{
				if ( _mc.hasEventListener( MouseEvent.CLICK ) == true )
				{
					_mc.removeEventListener( MouseEvent.CLICK , _Click_Event );
				}
				if ( _mc.hasEventListener( MouseEvent.MOUSE_DOWN ) == true )
				{
					_mc.removeEventListener( MouseEvent.MOUSE_DOWN , _Down_Event );
				}
				if ( _mc.hasEventListener( MouseEvent.MOUSE_UP ) == true )
				{
					_mc.removeEventListener( MouseEvent.MOUSE_UP , _Up_Event );
				}
				if ( _mc.hasEventListener( MouseEvent.MOUSE_LEAVE ) == true )
				{
					_mc.removeEventListener( MouseEvent.MOUSE_LEAVE , _Leave_Event );
				}
			}
		}

	}

	private void _Leave_Event( CEvent e )
	{
		if ( _container.isActive == true ) 
		{
			Up();
			if ( leave != null) leave(this , e as MouseEvent);
		}
	}

	private void _Down_Event( CEvent e )
	{
		if ( _container.isActive == true ) 
		{
			Down();
			if ( down != null) down( this ,e as MouseEvent);
		}
	}

	private  void _Up_Event( CEvent e )
	{
		if ( _container.isActive == true ) 
		{
			Up();
			if ( up != null) up( this ,e as MouseEvent);
		}
	}

	private void _Click_Event( CEvent e )
	{
		if ( _container.isActive == true )
		{
			// From 0 the increment sets state 1 (frame 2) and the modulo leaves it there. From 1
			// the increment first sets state 2 (frame 3), and the modulo then brings it back to 0
			// (frame 1).
			state++;
			state = state % 2;
			if ( click != null) click( this ,e as MouseEvent);
		}
	}

	private void _SetState( int t )
	{
		_state = t;
		// Frames count from 1 here, so state 0 shows frame 1 and state 1 shows frame 2; Up then
		// restarts the press animation on btnMc.
		mc.gotoAndStop( _state + 1);
		Up();
	}

	public void Up()
	{
		// Press animations run on btnMc, the first child, so the state frame on mc stays where
		// _SetState put it.
		Reference.gui.BreakPlay(btnMc);	
		Reference.gui.PlayFromTo(btnMc , "up" , "down");
	}

	public void Down()
	{
		Reference.gui.BreakPlay(btnMc);
		Reference.gui.PlayFromTo(btnMc , "down" , "_END");
	}

 
	//DEFINE METHOD : END

	//[Code End]---------------------------------//
	//DEFINE GET SET : START

	public MovieClip btnMc
	{
		get
		{
			// Null if the first child is not a MovieClip.
			return _mc.getChildAt(0) as MovieClip;
		}
	}

	public int state
	{
		get
		{
			return _state;
		}
		set
		{
			if ( _state != value ) _SetState( value );
		}
	}

	public bool active
	{
		get
		{
		 	return _isReact;
		}
		set
		{
			_React(value);
		}
	}

	//DEFINE GET SET : END

	//[Code End]---------------------------------//
	//DISPOSE METHOD : START
	public override void Dispose()
	{
		base.Dispose();
		_React(false);
	}


	//DISPOSE METHOD : END

}
