/*
 * On Awake, loads every localization table and activates the device's system language if a table
 * exists for it, otherwise English. It then loads a help-screen font file and sets the global
 * volume to 0.3; OnDestroy unloads the tables.
 */
using UnityEngine;

public class App : Reference
{
	public AudioClip soundButton;

	public static readonly string MARKET_ANDROID = "market://details?id=com.synotecdev";

	public static readonly float DEEP_3D_MODEL = 5000;
	public static readonly float DEEP_3D_BORDER = 500;
	public static readonly int DEEP_3D_LAYER = 4;
	public static readonly int DEEP_3D_LAYER_BORDER = 200;
	public static readonly Vector2 TARGET_SCREEN = new Vector2(2048, 1536);

	void Awake ()
	{
		Localization.LoadAll("Localization");
		string localizationDevice = Application.systemLanguage.ToString();
		if(Localization.ContainsLanguage(localizationDevice))
		{
			Localization.SetActiveLanguage(localizationDevice);
		}
		else
		{
			Localization.SetActiveLanguage("English");
		}

		FontManager.LoadFile(GUIManager.PATH_FLASH + "HelpScreen.swf");

		sound[AudioOption.GLOBAL].volume = 0.3f;
	}

	void OnDestroy()
	{
		Localization.UnloadAll();
	}
}
