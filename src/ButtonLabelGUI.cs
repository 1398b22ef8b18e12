using pumpkin.display;
using pumpkin.events;
using pumpkin.text;


public class ButtonLabelGUI : ButtonGUI
{

	//[Code End]---------------------------------//
	//DEFINE VARIABLE : START
	private TextField _label;
	//DEFINE VARIABLE : END

	//[Code End]---------------------------------//
	//DEFINE CONSTRUCTOR : START

	public ButtonLabelGUI( MovieClip mc , ContainerGUI container ) : base( mc , container ) 
	{
		_label = this.FIND<TextField>("labelText");
	}

	//DEFINE CONSTRUCTOR : END

	//[Code End]---------------------------------//
	//DEFINE GET SET : START
	public string label
	{
		get
		{
			return _label.text;
		}
		set
		{
			_label.text = value;
		}
	}

	//DEFINE GET SET : END


}
