/*
 * Drives the calculator end to end. Each test starts a scene through Play, presses buttons by
 * number, and checks the text dump from Play.Screen or reads GUI elements directly. Key meanings
 * follow from the assertions: keys 1, 2, 26, 3, 17 give "=15", so 26 is plus and 17 is equals.
 * Graph points come from a thread, so graph tests poll with _WaitForPoints.
 */
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using pumpkin.display;
using pumpkin.text;
using pumpkin.utils;
using UnityEngine;
using Xunit;

/// <summary>The calculator program's jobs, run through the example's scenes and typed commands.</summary>
public class ProgramTests
{
	[Fact]
	public void Start_ConfigLoadsMainAfterOneSecondInEnglish()
	{
		// French is set before and after the start, yet English becomes active. After 50 frames
		// the scene must still be Config, and 20 more frames must reach Main.
		EngineDriver.language = SystemLanguage.French;
		string log = Play.Log(() =>
		{
			Play.Start("Config");
			EngineDriver.language = SystemLanguage.French;
			EngineDriver.Frames(50);
			Assert.Equal("Config", Application.loadedLevelName);
			EngineDriver.Frames(20);
		});
		Assert.Equal("Main", Application.loadedLevelName);
		Assert.Equal(ScreenOrientation.AutoRotation, Screen.orientation);
		Assert.Equal("English", Localization.activeLanguageName);
		Assert.Contains("[Button_17]", Play.Screen());
		Assert.Contains("Ad displayed: Fullscreen", log);
	}

	[Fact]
	public void Calculate_AddsTheResultLineWithFractionAndDecimal()
	{
		Play.Landscape();
		Play.Keys(1, 2, 26, 3, 17);
		Assert.Contains("=15", Play.Screen());
		// 3 then 12 then 4 gives 0.75, so key 12 divides, which also fits 1, 12, 0 raising the
		// divide-by-zero error.
		Play.Keys(3, 12, 4, 17);
		string screen = Play.Screen();
		Assert.Contains("=0.75", screen);
		Assert.Contains("[Line] 4", screen);
		Assert.Equal(4, Play.Element<MathScreenGUI>("ScreenCalc").TextLineCount());
	}

	[Theory]
	[InlineData("Error_DivByZero", new[] { 1, 12, 0 })]
	[InlineData("Error_Bkt", new[] { 18, 1 })]
	[InlineData("Error_Over", new[] { 9, 36, 9, 9, 9, 39 })]
	[InlineData("Error_Some", new[] { 5, 21 })]
	public void Errors_AddTheErrorLineAndClearTheRow(string error, int[] keys)
	{
		Play.Landscape();
		Play.Keys(keys);
		// The error line must not be the first row, and the row after it is left empty with only
		// the cursor.
		Play.Keys(17);
		string[] rows = Play.Screen().Split('\n');
		int at = System.Array.FindIndex(rows, r => r.Contains("[" + error + "]"));
		Assert.True(at > 0, error);
		Assert.EndsWith(": [Cursor]", rows[at + 1]);
	}

	[Fact]
	public void RadDeg_Key28TogglesTheUnitAndItsFace()
	{
		Play.Landscape();
		Assert.Contains("RAD", Play.Screen());
		// Key 30 enters sin, so this computes sin 30: about -0.988 in radians, and 0.5 once key 28
		// switches to degrees. Rotating to portrait and back must keep DEG.
		Play.Keys(30, 3, 0, 29, 17);
		Assert.Contains("= - 0.988", Play.Screen());
		Play.Keys(28);
		Assert.Contains("DEG", Play.Screen());
		Play.Keys(30, 3, 0, 29, 17);
		Assert.Contains("=0.5", Play.Screen());
		Play.Do("size 768 1024", "wait 0.5", "size 1024 768", "wait 0.5");
		Assert.Contains("DEG", Play.Screen());
	}

	static string _Row()
	{
		string[] rows = Play.Screen().Split('\n');
		return rows.Last(r => r.Contains("[Cursor]"));
	}

	/// <summary>
	/// Each case types a token after "7 +" and presses backspace once. left is what must remain, so
	/// a multi-key fraction such as 14, 1, 37, 2, 38 goes with a single press.
	/// </summary>
	[Theory]
	[InlineData(new[] { 30 }, "7 + sin")]
	[InlineData(new[] { 19 }, "7 + ln")]
	[InlineData(new[] { 20 }, "7 +")]
	[InlineData(new[] { 25 }, "7 +")]
	[InlineData(new[] { 15 }, "7 +")]
	[InlineData(new[] { 32 }, "7 +")]
	[InlineData(new[] { 31 }, "7 +")]
	[InlineData(new[] { 14, 1, 37, 2, 38 }, "7 +")]
	[InlineData(new[] { 2, 23 }, "7 + 2")]
	[InlineData(new[] { 2, 34 }, "7 + 2")]
	[InlineData(new[] { 2, 36 }, "7 + 2")]
	public void Editing_BackspaceRemovesAWholeToken(int[] token, string left)
	{
		Play.Landscape();
		Play.Keys(7, 26);
		Play.Keys(token);
		Play.Keys(10);
		Assert.EndsWith(": " + left + " [Cursor]", _Row());
	}

	[Fact]
	public void Editing_HoldingBackspaceClearsTheRow()
	{
		Play.Landscape();
		Play.Keys(1, 2, 3);
		// A half-second hold removes one character, like a tap, while a one-second hold clears the
		// whole row.
		Play.Do("hold Button_10 0.5", "wait 0.5");
		Assert.EndsWith(": 12 [Cursor]", _Row());
		Play.Do("hold Button_10 1", "wait 0.5");
		Assert.EndsWith(": [Cursor]", _Row());
	}

	/// <summary>
	/// A disabled key is inactive and drawn at alpha 0.5. For example, after 7 and the decimal
	/// point (key 13) a second point is refused, but once "+ 1" starts a new number it is allowed
	/// again.
	/// </summary>
	[Theory]
	[InlineData(new int[0], 26, false)]
	[InlineData(new int[0], 21, true)]
	[InlineData(new[] { 7 }, 30, false)]
	[InlineData(new[] { 7 }, 25, false)]
	[InlineData(new[] { 7 }, 18, false)]
	[InlineData(new[] { 7, 26 }, 22, false)]
	[InlineData(new[] { 7, 26 }, 30, true)]
	[InlineData(new[] { 7, 26 }, 21, true)]
	[InlineData(new[] { 7, 21, 21 }, 21, false)]
	[InlineData(new[] { 7, 13 }, 13, false)]
	[InlineData(new[] { 7, 13, 5, 26, 1 }, 13, true)]
	public void Editing_InputRulesEnableOnlyTheKeysThatMayFollow(int[] typed, int key, bool enabled)
	{
		Play.Landscape();
		Play.Keys(typed);
		ButtonGUI button = Play.Element<ButtonGUI>("Button_" + key);
		Assert.Equal(enabled, button.active);
		Assert.Equal(enabled ? 1f : 0.5f, button.mc.alpha);
	}

	[Fact]
	public void Editing_KeysOutOfAFractionPartAndThePowerCompleteTheRow()
	{
		Play.Landscape();
		Play.Keys(14, 1, 37, 2, 38, 26, 2, 36, 3, 39, 26, 1, 17);
		Assert.Contains("=9.5", Play.Screen());
	}

	[Fact]
	public void Editing_ARowStopsAt150Characters()
	{
		// 1 followed by 74 pairs of "+1" is 149 characters, and the 75th plus makes 150, so key 1
		// is refused. Backspace then drops the trailing plus, leaving seventy-five ones that sum
		// to 75.
		Play.Landscape();
		Play.Keys(1);
		for (int i = 0; i < 80; i++)
			Play.Do("tap Button_26", "tap Button_1");
		Assert.Equal(0.5f, Play.Element<ButtonGUI>("Button_1").mc.alpha);
		Play.Keys(10, 17);
		Assert.Contains("=75", Play.Screen());
	}

	[Fact]
	public void LastResult_AnOperatorAfterEqualsStartsWithIt()
	{
		Play.Landscape();
		// Plus pressed straight after equals starts the new row from the last result, 15, so
		// adding 1 gives 16.
		Play.Keys(1, 2, 26, 3, 17, 26, 1);
		Assert.EndsWith(": 15 + 1 [Cursor]", _Row());
		Play.Keys(17);
		Assert.Contains("=16", Play.Screen());
	}

	static GraphGUI _Graph()
	{
		return Play.Element<GraphGUI>("ScreenGraph");
	}

	/// <summary>Frames in real time until the graph's thread has sent its points.</summary>
	static string _WaitForPoints(string symbol)
	{
		// Polls at most 200 frames with a 10 ms sleep each. It returns the screen even if the
		// symbol never appears, so the caller's assertion reports the failure.
		for (int i = 0; i < 200 && !Play.Screen().Contains(symbol); i++)
		{
			EngineDriver.Frame();
			Thread.Sleep(10);
		}
		return Play.Screen();
	}

	[Fact]
	public void Graph_PlotsTheRowWithGridLabelsThatFollowTheZoom()
	{
		Play.Landscape();
		// Key 35 makes the row Y( X ), and key 16 opens the graph, whose labels run 0 to 5.
		Play.Keys(35, 17);
		Assert.Contains("=Y( X )", Play.Screen());
		Play.Keys(16);
		string screen = _WaitForPoints("[PointBlue]");
		Assert.Contains("[PointRed]", screen);
		Assert.Matches(new Regex(@" 0 1 2 3 4 5"), screen);
		Rect r = _Graph().rect;
		// The graph's rect centre is turned into touch coordinates by subtracting the 1024 screen
		// width from x and flipping y against the 768 height. Holding Q while the finger rests
		// there zooms in.
		Vector2 touch = new Vector2(r.x + r.width / 2 - 1024, 768 - (r.y + r.height / 2));
		int level = _Graph().scaleGridLevel;
		EngineDriver.SetTouch(0, touch, TouchPhase.Began);
		EngineDriver.Frame();
		EngineDriver.SetKey(KeyCode.Q, true);
		for (int i = 0; i < 200; i++)
		{
			EngineDriver.SetTouch(0, touch, TouchPhase.Stationary);
			EngineDriver.Frame();
		}
		EngineDriver.SetKey(KeyCode.Q, false);
		EngineDriver.SetTouch(0, touch, TouchPhase.Ended);
		EngineDriver.Frame();
		Assert.True(_Graph().scale > 130, "zoomed in");
		Assert.True(_Graph().scaleGridLevel > level);
		// Zooming past scale 130 raises the grid level, so the labels step by 0.5.
		Assert.Matches(new Regex(@" 0\.5 1 1\.5 2 "), _WaitForPoints("[PointRed]"));
		Vector2 scroll = _Graph().scroll;
		Play.Do("swipe 0 100", "wait 0.5");
		Assert.True(_Graph().scroll.y > scroll.y + 50, "panned down");
	}

	[Fact]
	public void Graph_AZoomShowsThePointsItBringsIntoView()
	{
		Play.Landscape();
		GraphGUI graph = _Graph();
		// At scale 120 with the view scrolled by 150, the point at x 8 is hidden. Setting the
		// scale to 40 shows it without waiting for a frame.
		graph.scale = 120;
		graph.AddPoint(new Vector2(8, 0), graph.nlayer, false);
		MovieClip point = graph.GetPoint(graph.nlayer)[0].mc;
		graph.targetScroll += new Vector2(0, 150);
		Play.Do("wait 1");
		Assert.False(point.visible);
		graph.scale = 40;
		Assert.True(point.visible);
	}

	[Fact]
	public void GraphPoint_TheEntryAddsTheOrangePointAndTheHistory()
	{
		Play.Landscape();
		// Key 42 opens point entry, 41 confirms and 43 returns to the keyboard. Entering -1.3
		// plots (-1.30, 1.69), which squares x, as (2.00, 4.00) does later.
		Play.Keys(35, 34, 17, 16);
		Play.Keys(42);
		Play.Keys(9, 44, 1, 13, 3, 40);
		Assert.Contains("-1.3", Play.Screen());
		Play.Keys(41);
		string screen = _WaitForPoints("(-1.30, 1.69)");
		Assert.Contains("(-1.30, 1.69)", screen);
		Assert.Contains("1.30;1.69", screen);
		Assert.True(_Graph().IsBigPoints());
		Play.Keys(43);
		Assert.Contains("[Button_17]", Play.Screen());
		CultureInfo culture = CultureInfo.CurrentCulture;
		// Under German culture the entry 2, 13, 5 is read as 2.5 and the labels use commas. The
		// culture is restored afterwards so that later tests are unaffected.
		CultureInfo.CurrentCulture = new CultureInfo("de-DE");
		try
		{
			Play.Keys(16);
			Play.Keys(42);
			Play.Keys(2, 13, 5, 41);
			_WaitForPoints("(2,50, 6,25)");
			Assert.Equal(2.5f, _Graph().GetBigPoints().x);
		}
		finally
		{
			CultureInfo.CurrentCulture = culture;
		}
	}

	[Fact]
	public void GraphPoint_FollowsTheAngleUnit()
	{
		Play.Landscape();
		// In degrees x 30 gives sin 0.50. After key 28 returns to radians, x 60 gives sin 60 ≈
		// -0.30.
		Play.Keys(28, 30, 35, 29, 17, 16);
		Play.Keys(42);
		Play.Keys(3, 0, 41);
		Assert.Contains("30.00;0.50", _WaitForPoints("(30.00, 0.50)"));
		Play.Keys(43);
		Play.Keys(28, 16);
		Play.Keys(42);
		Play.Keys(44, 6, 0, 41);
		Assert.Contains("60.00; - 0.30", _WaitForPoints("(60.00, -0.30)"));
	}

	[Fact]
	public void Help_OpensHeadingsSlidesToAPageAndOpensTheMarket()
	{
		Play.Landscape();
		// Key 27 opens help with its headings collapsed. Tapping a heading expands it, a sub-line
		// opens a page, a swipe leaves the page, and a second tap on the heading collapses it.
		Play.Keys(27);
		string screen = Play.Screen();
		Assert.Contains("Geometry", screen);
		Assert.Contains("Algebra", screen);
		Assert.DoesNotContain("Plane figures", screen);
		Play.Do("tap line0/line", "wait 0.5");
		Assert.Contains("Plane figures", Play.Screen());
		Play.Do("tap line0/sub2", "wait 0.5");
		Assert.Contains("[Page_geometria_2]", Play.Screen());
		Assert.DoesNotContain("Geometry", Play.Screen());
		Play.Do("swipe 300 0", "wait 0.5");
		Assert.DoesNotContain("[Page_geometria_2]", Play.Screen());
		Play.Do("tap line0/line", "wait 0.5");
		Assert.DoesNotContain("Plane figures", Play.Screen());
		ScrollGUI scroll = Play.Element<ScrollGUI>("ScreenHelp");
		MovieClip line0 = (MovieClip)ScreenPrint.Named("line0");
		MovieClip bar = line0.getChildByName<MovieClip>("line").getChildByName<MovieClip>("scale0");
		TextField label = line0.getChildByName<MovieClip>("sub0").getChildByName<TextField>("label");
		float y = label.y;
		Rect rect = scroll.rect;
		// Halving the scroll area's width and then restoring it must return the bar width and the
		// label's y to their first values, to three decimals.
		scroll.rect = new Rect(rect.x, rect.y, rect.width / 2, rect.height);
		Play.Do("wait 0.1");
		scroll.rect = rect;
		Play.Do("wait 0.1");
		Assert.Equal(rect.width, bar.width, 3);
		Assert.Equal(y, label.y, 3);
		string log = Play.Log(() => Play.Do("tap line2/line"));
		Assert.Contains("OpenURL market://details?id=com.synotecdev", log);
	}

	[Fact]
	public void Navigation_SwipesAndTheBackKeyMovePagesAndQuit()
	{
		// Portrait start. Escape first closes an open help page, otherwise returns toward the page
		// with Button_17, and on that page quits.
		Play.Start("Main");
		Play.Do("swipe 400 0", "wait 0.5");
		Assert.Contains("[Button_30]", Play.Screen());
		Play.Do("swipe 400 0", "wait 0.5", "tap line0/line", "wait 0.5", "tap line0/sub0", "wait 0.5");
		Assert.Contains("[Page_geometria_0]", Play.Screen());
		Play.Do("key Escape", "wait 0.5");
		Assert.Contains("Geometry", Play.Screen());
		Assert.DoesNotContain("[Page_geometria_0]", Play.Screen());
		Play.Do("key Escape", "wait 0.5", "key Escape", "wait 0.5");
		Assert.Contains("[Button_17]", Play.Screen());
		Play.Do("swipe -400 0", "wait 0.5");
		Assert.Contains("[Button_43]", Play.Screen());
		Play.Do("key Escape", "wait 0.5");
		Assert.Contains("[Button_17]", Play.Screen());
		Play.Do("key Escape");
		Assert.True(EngineDriver.quit);
	}

	[Fact]
	public void Navigation_RotationKeepsLinesGraphAndHistory()
	{
		Play.Landscape();
		Play.Keys(35, 34, 17, 16);
		Play.Keys(42);
		Play.Keys(2, 41);
		_WaitForPoints("(2.00, 4.00)");
		float scale = _Graph().scale;
		// Rotating to portrait and back keeps the plotted point, its history entry and the graph
		// scale.
		Play.Do("size 768 1024", "wait 0.5", "size 1024 768", "wait 0.5");
		Assert.Contains("(2.00, 4.00)", Play.Screen());
		Assert.Contains("2.00;4.00", Play.Screen());
		Assert.Equal(scale, _Graph().scale);
		Play.Keys(43);
		Assert.Contains("=Y( X )", Play.Screen());
		MathScreenGUI calc = Play.Element<MathScreenGUI>("ScreenCalc");
		int lines = calc.TextLineCount();
		// An empty line added and written back through GetTextLineAll and SetTextLineAll still
		// counts as a line.
		calc.AddTextLine(string.Empty);
		calc.SetTextLineAll(calc.GetTextLineAll());
		Assert.Equal(lines + 1, calc.TextLineCount());
	}

	[Fact]
	public void Ads_BannerOnKeyboardInPortraitAndOnGraphInLandscape()
	{
		string log = Play.Log(() => Play.Landscape());
		Assert.DoesNotContain("Ad displayed: Banner", log);
		log = Play.Log(() => Play.Keys(16));
		Assert.Contains("Ad displayed: Banner", log);
		// In portrait on the keyboard a banner shows. Each row's number before the colon must be
		// at least the banner height in GUI units.
		log = Play.Log(() => Play.Do("key Escape", "size 768 1024", "wait 1"));
		Assert.Contains("Ad displayed: Banner", log);
		float top = Play.Screen().Split('\n').Where(r => r.Contains(":")).Min(r => float.Parse(r.Split(':')[0]));
		Assert.True(top >= AdsManager.BANNER_SIZE_HEIGHT / Reference.gui.scale, "rows start below the banner");
	}

	[Fact]
	public void KeySound_EveryKeyPlaysTheButtonOneAtATime()
	{
		Play.Landscape();
		Assert.Equal(0.3f, Reference.sound[AudioOption.GLOBAL].volume);
		// Global volume is 0.3. Two taps with no wait between them play the button sound once, and
		// a tap after the 0.2 s wait plays it again, two plays in all.
		string log = Play.Log(() => Play.Do("tap Button_1", "tap Button_2", "wait 0.2", "tap Button_3"));
		Assert.Equal(2, Regex.Matches(log, @"\[AudioSource\] plays button, volume 0.30").Count);
	}
}
