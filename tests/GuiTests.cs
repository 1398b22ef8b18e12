/*
 * Exercises the GUI framework on the Main scene in landscape: animation between labels, page
 * placement and snapping, containers that bind elements by path, touch scrolling, nine-slice
 * panels and buttons. Clips are built from SWF files under GUIManager.PATH_FLASH and are often
 * added to the page's root clip so that they are on the stage. Stage positions have their origin
 * at the top left, while EngineDriver.SetTouch takes screen points measured from the bottom, so
 * stage y 100 is written as 768 - 100 = 668.
 */
using System;
using System.Collections.Generic;
using pumpkin.display;
using pumpkin.text;
using UnityEngine;
using Xunit;

/// <summary>The GUI framework, on the Main scene in landscape (1024x768, GUI scale 1).</summary>
public class GuiTests
{
	static MovieClip _Clip(string symbol, string swf = "MainScreen.swf")
	{
		return new MovieClip(GUIManager.PATH_FLASH + swf, symbol);
	}

	/// <summary>A clip on top of the page at a screen point.</summary>
	static MovieClip _OnTop(string symbol, float x, float y)
	{
		MovieClip mc = _Clip(symbol);
		mc.x = x;
		mc.y = y;
		// Adding to the page's root clip puts the clip on the stage, above the children already
		// there, where taps at x,y reach it.
		Play.main.root.mc.addChild(mc);
		return mc;
	}

	[Fact]
	public void PlayFromTo_PlaysBetweenLabelsThenCallsBack()
	{
		MainScreen main = Play.Landscape();
		GUIManager gui = Reference.gui;
		MovieClip pages = _Clip("Pages", "HelpScreen.swf");
		main.root.mc.addChild(pages);
		int done = 0;
		// Plays from the _START label to tri: after 10 frames the play has stopped on frame 7 and
		// has called back once.
		gui.PlayFromTo(pages, "_START", "tri", m => done++);
		Assert.True(gui.IsPlay(pages));
		EngineDriver.Frames(10);
		Assert.False(gui.IsPlay(pages));
		Assert.Equal(7, pages.currentFrame);
		Assert.Equal(1, done);

		gui.PlayFromTo(pages, 1, "_END", null, true);
		EngineDriver.Frames(3);
		// BreakPlay stops a play partway, after which the frame stays put somewhere between frame
		// 1 and the last frame, 11.
		gui.BreakPlay(pages);
		int frame = pages.currentFrame;
		EngineDriver.Frames(3);
		Assert.Equal(frame, pages.currentFrame);
		Assert.True(frame > 1 && frame < 11);

		// From a label to itself there is nothing to play, so the callback runs at once; the
		// off-stage clip is on frame 11 right after the call, but its callback runs only on the
		// next frame.
		gui.PlayFromTo(pages, "log", "log", m => done++);
		Assert.Equal(2, done);
		MovieClip offStage = _Clip("Pages", "HelpScreen.swf");
		gui.PlayFromTo(offStage, "_START", "_END", m => done++, true);
		Assert.Equal(11, offStage.currentFrame);
		EngineDriver.Frame();
		Assert.Equal(3, done);
		// A frame number that is not whole throws.
		Assert.Throws<ArgumentException>(() => gui.PlayFromTo(pages, 1.5f, "_END"));
	}

	[Fact]
	public void Pages_TheCameraFollowsThePageAndSnapsToScreenEdges()
	{
		MainScreen main = Play.Landscape();
		Assert.Equal("MainScreen", Reference.gui.state);
		// Snapping right and down places the 2048x1536 page so that its bottom-right corner meets
		// the 1024x768 screen, which makes the position negative.
		main.SetPageSnap(PageGUI.Side.RIGHT | PageGUI.Side.DOWN);
		Assert.Equal(new Vector2(1024 - 2048, 768 - 1536), main.position);
		main.SetPagePosition(new Vector2(200, 0));
		main.SetPageSnap(PageGUI.Side.LEFT | PageGUI.Side.UP);
		// After a new position and a snap to the left and top, 60 frames let the camera settle,
		// and it must have followed to 200,0.
		EngineDriver.Frames(60);
		Assert.Equal(new Vector2(200, 0), Reference.gui.position);
		MovieClip mc = main.CreateMC("Button_5");
		Assert.Same(main.root.mc, mc.parent);
		// SetSnap sets a clip against the screen edges plus a margin: right with margin 10 gives x
		// = 1024 - 74 - 10, and the vertical centre gives 384 plus the margin, 74 and 53.5 being
		// the button's reach from its origin to its edges.
		main.SetSnap(mc, PageGUI.Side.RIGHT | PageGUI.Side.CENTER_VERTICAL, 10);
		Assert.Equal(new Vector2(1024 - 74 - 10, 384 + 10), new Vector2(mc.x, mc.y));
		main.SetSnap(mc, PageGUI.Side.LEFT | PageGUI.Side.DOWN, 0);
		Assert.Equal(new Vector2(74, 768 - 53.5f), new Vector2(mc.x, mc.y));
		ProbePage probe = Reference.gui.gameObject.AddComponent<ProbePage>();
		// Switching the state to ProbePage and back activates that page and then deactivates it,
		// in that order.
		Reference.gui.state = "ProbePage";
		Reference.gui.state = "MainScreen";
		Assert.Equal(new[] { "active", "dective" }, probe.calls);
	}

	[Fact]
	public void Container_AddsByPathOnceTheClipExistsAndTurnsPages()
	{
		MainScreen main = Play.Landscape();
		ElementGUI added = null;
		// An element added by path before its clip exists is not bound on the next frame. Once
		// later/key is on the stage, GET finds it at once, but the callback waits for a following
		// frame.
		main.Add<ButtonGUI>("later/key", e => added = e);
		EngineDriver.Frame();
		Assert.Null(added);
		MovieClip later = new MovieClip { name = "later" };
		MovieClip key = _Clip("Button_5");
		key.name = "key";
		later.addChild(key);
		main.root.mc.addChild(later);
		Assert.Same(key, main.GET("later/key"));
		Assert.Null(main.GET("later/none"));
		EngineDriver.Frame();
		Assert.IsType<ButtonGUI>(added);
		Assert.Same(key, added.mc);

		// A pages container counts the clip's 11 frames as pages and shows page 4 as frame 4.
		ContainerGUI book = new ContainerGUI(_Clip("Pages", "HelpScreen.swf")) { isPages = true };
		Assert.Equal(11, book.pageTotal);
		book.page = 4;
		Assert.Equal(4, book.mc.currentFrame);
		Assert.Equal(886, book.mc.width);
	}

	[Fact]
	public void Scroll_DragMovesTheContentWithinItsRange()
	{
		MainScreen main = Play.Landscape();
		ScrollGUI scroll = main.Add<ScrollGUI>(main.CreateMC("MainScreen.swf", "Screen_Help"));
		scroll.timeScroll = 0.05f;
		// Content scrolls inside rect (0,100,300,200) with a 5-point border; scaling Error_Some by
		// 12 makes the content taller than the view.
		scroll.rect = new Rect(0, 100, 300, 200);
		scroll.borderClip = new Vector2(5, 5);
		MovieClip tall = _Clip("Error_Some");
		tall.scaleY = 12;
		scroll.rootChild.addChild(tall);
		Play.Do("wait 0.5");
		Assert.Equal(0f, scroll.scroll.y);
		// Dragging from stage y 250 to stage y 150 moves the content up by 100.
		EngineDriver.SetTouch(0, new Vector2(150, 768 - 250), TouchPhase.Began);
		EngineDriver.Frame();
		EngineDriver.SetTouch(0, new Vector2(150, 768 - 150), TouchPhase.Moved);
		EngineDriver.Frame();
		EngineDriver.SetTouch(0, new Vector2(150, 768 - 150), TouchPhase.Ended);
		Play.Do("wait 0.5");
		Assert.Equal(-100f, scroll.scroll.y, 0);
		EngineDriver.SetTouch(0, new Vector2(150, 768 - 250), TouchPhase.Began);
		EngineDriver.Frame();
		// A drag far past the top, to stage y -500, is clamped at the lowest scroll, 100 - 5 + 200
		// - 600 = -305, where 600 is the content height the test expects.
		EngineDriver.SetTouch(0, new Vector2(150, 768 + 500), TouchPhase.Moved);
		EngineDriver.Frame();
		EngineDriver.SetTouch(0, new Vector2(150, 768 + 500), TouchPhase.Ended);
		Play.Do("wait 0.5");
		Assert.Equal(100 - 5 + 200 - 600f, scroll.scroll.y, 0);
		// The front clip inside back is cut to the view by a clip rect.
		Assert.True(scroll.mc.getChildByName<MovieClip>("back").getChildByName<MovieClip>("front").hasClipRect);
	}

	[Fact]
	public void Scale9_KeepsCornersStretchesTheRestAndPlacesArrows()
	{
		MainScreen main = Play.Landscape();
		MovieClip back = main.CreateMC("MainScreen.swf", "Screen_0").getChildByName<MovieClip>("back");
		Scale9GUI panel = new Scale9GUI(back, main.root);
		// With corners 10 wide, rect (10,20,200,100) puts the far corner at (200,110), the middle
		// 180 wide (200 - 2 * 10) and the sides 80 high.
		panel.rect = new Rect(10, 20, 200, 100);
		MovieClip corner = back.getChildByName<MovieClip>("Part_2_2");
		Assert.Equal(new Vector2(200, 110), new Vector2(corner.x, corner.y));
		Assert.Equal(10f, corner.width);
		Assert.Equal(180f, back.getChildByName<MovieClip>("Part_1_1").width, 3);
		Assert.Equal(80f, back.getChildByName<MovieClip>("Part_1_0").height, 3);
		MovieClip up = back.getChildByName<MovieClip>("UpArrow");
		Assert.False(up.visible);
		// Arrows stay hidden until SetArrow shows them; the up arrow centres on the rect, at 10 +
		// 200 / 2 = 110.
		panel.SetArrow(0, true);
		Assert.True(up.visible);
		Assert.Equal(110f, up.x);
		// Growing the rect and shrinking it back must give the same layout as the first time, not
		// one built on the larger size.
		panel.rect = new Rect(10, 20, 300, 200);
		panel.rect = new Rect(10, 20, 200, 100);
		Assert.Equal(180f, back.getChildByName<MovieClip>("Part_1_1").width, 3);
		Assert.Equal(31.5f, up.y, 3);
		// With isMinLimit, a rect smaller than the minimum is raised, here to 20x20.
		panel.isMinLimit = true;
		panel.rect = new Rect(0, 0, 5, 5);
		Assert.Equal(new Rect(0, 0, 20, 20), panel.rect);
		MovieClip bare = main.CreateMC("MainScreen.swf", "Screen_0").getChildByName<MovieClip>("back");
		// A back clip without arrow children must still lay out, and SetArrow must not fail on it.
		foreach (string arrow in new[] { "UpArrow", "DownArrow", "LeftArrow", "RightArrow" })
			bare.removeChild(bare.getChildByName<MovieClip>(arrow));
		Scale9GUI plain = new Scale9GUI(bare, main.root);
		plain.rect = new Rect(10, 20, 200, 100);
		plain.SetArrow(0, true);
		Assert.Equal(180f, bare.getChildByName<MovieClip>("Part_1_1").width, 3);
	}

	[Fact]
	public void Buttons_SendTheirEventsWhileActive()
	{
		MainScreen main = Play.Landscape();
		List<string> events = new List<string>();
		ButtonGUI button = main.Add<ButtonGUI>(_OnTop("Button_5", 500, 100));
		button.click += (b, e) => events.Add("click");
		button.down += (b, e) => events.Add("down " + b.mc.currentFrame);
		button.up += (b, e) => events.Add("up " + b.mc.currentFrame);
		button.leave += (b, e) => events.Add("leave");
		// A tap sends down while the button shows frame 2, then up after it is back on frame 1,
		// then click.
		Play.Do("tap 500 100");
		Assert.Equal(new[] { "down 2", "up 1", "click" }, events);
		events.Clear();
		// Pressing on the button and moving off to x 800 before release gives leave and no up or
		// click.
		EngineDriver.SetTouch(0, new Vector2(500, 668), TouchPhase.Began);
		EngineDriver.Frame();
		EngineDriver.SetTouch(0, new Vector2(800, 668), TouchPhase.Moved);
		EngineDriver.Frame();
		EngineDriver.SetTouch(0, new Vector2(800, 668), TouchPhase.Ended);
		EngineDriver.Frame();
		Assert.Equal(new[] { "down 2", "leave" }, events);
		events.Clear();
		// Taps on an inactive button, or under an inactive root, send nothing.
		button.active = false;
		Play.Do("tap 500 100");
		button.active = true;
		main.root.isActive = false;
		Play.Do("tap 500 100");
		main.root.isActive = true;
		Assert.Empty(events);

		MovieClip withLabel = _OnTop("Button_6", 700, 100);
		// ButtonLabelGUI writes its label through the child TextField named labelText.
		withLabel.addChild(new TextField { name = "labelText" });
		ButtonLabelGUI labelled = main.Add<ButtonLabelGUI>(withLabel);
		labelled.label = "OK";
		Assert.Equal("OK", labelled.label);

		LabelGUI label = main.Add<LabelGUI>(_OnTop("Button_42", 300, 100));
		label.text = "label";
		label.click += (l, e) => events.Add("label " + l.text);
		Play.Do("tap 300 100");
		Assert.Equal(new[] { "label label" }, events);

		// Each tap toggles the unit button: state 1 shows frame 2 with the face text DEG, and a
		// second tap returns it to 0.
		ButtonRagDegGUI unit = main.Add<ButtonRagDegGUI>(_OnTop("Button_28", 150, 100));
		unit.click += (b, e) => events.Add("unit " + b.state);
		Play.Do("tap 150 100");
		Assert.Equal(1, unit.state);
		Assert.Equal(2, unit.mc.currentFrame);
		Assert.Equal("DEG", unit.mc.getChildByName<TextField>("face").text);
		Play.Do("tap 150 100");
		Assert.Equal(new[] { "label label", "unit 1", "unit 0" }, events);
	}
}

/// <summary>A page that records when GUIManager activates and deactivates it.</summary>
public class ProbePage : PageGUI
{
	/// <summary>
	/// Filled in call order by the two overrides below.
	/// </summary>
	public List<string> calls = new List<string>();

	public override void OnActivePage() { calls.Add("active"); }
	public override void OnDectivePage() { calls.Add("dective"); }
}
