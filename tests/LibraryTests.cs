/*
 * Tests the localization store, the message bus and the MonoBehaviour extension base. Localization
 * tests reload the "TestLocalization" resources for each test. The message and behaviour tests
 * start a scene with Play.Start, then attach components and step frames, timers and fake touches
 * through EngineDriver. Probe records its lifecycle and touch callbacks so that their order can be
 * compared.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// xUnit builds a new instance for every test, so the constructor and Dispose wrap each test in an
/// unload and keep one test's languages out of the next.
/// </summary>
public class LocalizationTests : IDisposable
{
	public LocalizationTests()
	{
		Localization.UnloadAll();
		Localization.LoadAll("TestLocalization");
	}

	public void Dispose()
	{
		Localization.UnloadAll();
	}

	[Fact]
	public void Get_FormatsTheActiveLanguagesPhrase()
	{
		Localization.SetActiveLanguage("French");
		// With no argument the placeholder formats to nothing, which leaves the trailing space.
		// The language-first overload reads Russian without changing the active language. A
		// missing key or an unknown language gives an empty string instead of throwing.
		Assert.Equal("Bonjour Ann", Localization.Get("hello", new object[] { "Ann" }));
		Assert.Equal("Bonjour ", Localization.Get("hello"));
		Assert.Equal("Privet ", Localization.Get("Russian", "hello"));
		Assert.Equal(string.Empty, Localization.Get("missing"));
		Assert.Equal("un, deux", Localization.Get("list"));
		Assert.Equal(string.Empty, Localization.Get("Klingon", "hello"));
	}

	[Fact]
	public void Get_FallsBackToAltThenBasicUnlessStrict()
	{
		Localization.SetActiveLanguage("French");
		// French lacks only_basic and falls back to the Basic language, and Russian finds only_ua
		// through its alternative. Russian and German return empty for only_basic, so neither
		// reaches Basic.
		Assert.Equal("From basic", Localization.Get("only_basic"));
		Localization.SetActiveLanguage("Russian");
		Assert.Equal("Vid ukrainskoi", Localization.Get("only_ua"));
		Assert.Equal(string.Empty, Localization.Get("only_basic"));
		Localization.SetActiveLanguage("German");
		Assert.Equal(string.Empty, Localization.Get("only_basic"));
		Assert.Equal("Verschachtelt", Localization.Get("nested"));
		Assert.Equal("Basic", Localization.basicLanguageName);
	}

	[Fact]
	public void Languages_AnswerToAliasesAndUnload()
	{
		// Aliases such as "rus" and "ru" resolve to the full name. An unknown name sets the active
		// language to null, while an empty name throws.
		Localization.SetActiveLanguage("rus");
		Assert.Equal("Russian", Localization.activeLanguageName);
		Assert.True(Localization.IsActiveLanguage("ru"));
		Localization.SetActiveLanguage("Klingon");
		Assert.Null(Localization.activeLanguageName);
		Assert.Throws<ArgumentException>(() => Localization.SetActiveLanguage(""));
		// Unload accepts an alias and removes only that language; LoadSingle then reads the one
		// resource path that holds German.
		Localization.Unload("ru");
		Assert.False(Localization.ContainsLanguage("Russian"));
		Assert.True(Localization.ContainsLanguage("German"));
		Localization.UnloadAll();
		Assert.False(Localization.ContainsLanguage("German"));
		Localization.LoadSingle("TestLocalization/Test");
		Assert.True(Localization.ContainsLanguage("German"));
	}
}

public class MessageTests
{
	[Fact]
	public void Bus_SendsToEachListenerInOrderUntilRemoved()
	{
		Play.Start("ExampleAudio");
		MessageManager bus = new GameObject("bus").AddComponent<MessageManager>();
		List<string> heard = new List<string>();
		Action<MessageEvent> first = e => heard.Add("first " + e["n"]);
		Action<MessageEvent> second = e => heard.Add("second " + e["n"]);
		bus.Listen(1, first);
		bus.Listen(1, second);
		Assert.True(bus.IsListen(1, second));
		// Listeners run in the order they were added. Once first is removed only second hears 8,
		// channel 2 has no listeners, and the bare Send(1) after the last removal reaches nobody,
		// which leaves three entries.
		bus.Send(1, new MessageEvent("n", 7));
		bus.Remove(1, first);
		bus.Send(1, new MessageEvent("n", 8));
		bus.Send(2, new MessageEvent("n", 9));
		bus.Remove(1, second);
		Assert.False(bus.IsListen(1, second));
		bus.Send(1);
		Assert.Equal(new[] { "first 7", "second 7", "second 8" }, heard);
	}

	[Fact]
	public void Event_NamesArgumentsAndRejectsUnknownOnes()
	{
		// Positional arguments are named after their type, and a repeated type gets a counter
		// suffix, so the second Int32 becomes "Int321".
		MessageEvent byType = new MessageEvent(new object[] { 1, 2, "a" });
		Assert.Equal(1, byType["Int32"]);
		Assert.Equal(2, byType["Int321"]);
		Assert.Equal("a", byType["String"]);
		Dictionary<string, object> args = new Dictionary<string, object>();
		// The event keeps the dictionary by reference, so a key added after construction is
		// visible through it.
		MessageEvent shared = new MessageEvent(args);
		args["late"] = true;
		Assert.Equal(true, shared["late"]);
		// Arguments come as name, value pairs. Reading an absent name, or giving a name twice,
		// throws ArgumentException.
		Assert.Equal(4, new MessageEvent("a", 1, "b", 2, "c", 3, "d", 4)["d"]);
		Assert.Throws<ArgumentException>(() => new MessageEvent("a", 1)["b"]);
		Assert.Throws<ArgumentException>(() => new MessageEvent("a", 1, "a", 2));
	}
}

/// <summary>A component on the MonoBehaviour bases that records what they call.</summary>
public class Probe : MonoBehaviourExtension
{
	public List<string> calls = new List<string>();
	public List<string> touchCalls = new List<string>();
	public Touch? moved;

	void OnAwake() { calls.Add("awake"); }
	void OnStart() { calls.Add("start"); }
	void OnUpdate() { calls.Add("update"); }

	protected override ReturnTouchState OnTouch_Began(Touch t)
	{
		touchCalls.Add("began");
		// Only a touch that begins left of x 100 is watched, so finger 0 at x 50 is watched and
		// finger 1 at x 500 is not.
		return t.position.x < 100 ? ReturnTouchState.ADD_WATCH : ReturnTouchState.NOTHING;
	}

	protected override ReturnTouchState OnTouch_Moved(Touch t)
	{
		moved = t;
		return ReturnTouchState.NOTHING;
	}

	protected override void OnTouch_Ended(Touch t) { touchCalls.Add("ended " + t.fingerId); }
	protected override void OnTouch_Finish(Touch t) { touchCalls.Add("finish " + t.fingerId); }
}

public class MonoBehaviourTests
{
	static Probe _Probe()
	{
		Play.Start("ExampleAudio");
		return new GameObject("probe").AddComponent<Probe>();
	}

	[Fact]
	public void Split_CallsOnAwakeOnStartAndOnUpdate()
	{
		Probe probe = _Probe();
		EngineDriver.Frames(2);
		Assert.Equal(new[] { "awake", "start", "update", "update" }, probe.calls);
		// GetComponent results are cached. After one Transform lookup and repeated MonoBehaviour
		// lookups, the private cache (read by reflection) holds two entries, so repeated lookups
		// add nothing.
		Assert.Same(probe.GetComponent<Transform>(), probe.GetComponent<Transform>());
		Assert.Same(probe.transform, probe.gameObject.transform);
		Assert.Same(probe, probe.GetComponent<MonoBehaviour>());
		probe.GetComponent<MonoBehaviour>();
		FieldInfo cache = typeof(MonoBehaviourCache).GetField("_componentCache", BindingFlags.NonPublic | BindingFlags.Instance);
		Assert.Equal(2, ((IList)cache.GetValue(probe)).Count);
	}

	[Fact]
	public void Timers_LateCallGapCallAndBreak()
	{
		Probe probe = _Probe();
		EngineDriver.Frame();
		List<string> fired = new List<string>();
		Action late = () => fired.Add("late");
		// Delays are in seconds. After two short frames only the GapCall has run, and cancelling
		// late by its delegate leaves the other two, which fire in delay order with 3 passed as
		// data.
		probe.LateCall(0.5f, late);
		probe.LateCall(0.5f, o => fired.Add("data " + o), 3);
		probe.LateCall(0.2f, () => fired.Add("broken"));
		probe.GapCall(() => fired.Add("gap"));
		for (int i = 0; i < 2; i++)
		{
			System.Threading.Thread.Sleep(5);
			EngineDriver.Frame();
		}
		Assert.Equal(new[] { "gap" }, fired);
		probe.BreakLateCall(late);
		EngineDriver.Frames(40);
		Assert.Equal(new[] { "gap", "broken", "data 3" }, fired);
		probe.LateCall(0.1f, late);
		// With no argument every pending late call is cancelled.
		probe.BreakLateCall();
		EngineDriver.Frames(20);
		Assert.Equal(3, fired.Count);
		Action first = () => fired.Add("first");
		probe.LateCall(1f, first);
		// A callback can cancel another late call: first, due at 1 second, is dropped at 0.1
		// seconds, while third still fires at 0.3.
		probe.LateCall(0.1f, () => probe.BreakLateCall(first));
		probe.LateCall(0.3f, () => fired.Add("third"));
		EngineDriver.Frames(70);
		Assert.Equal(new[] { "gap", "broken", "data 3", "third" }, fired);
	}

	[Fact]
	public void Touches_OnlyWatchedFingersGetMovesAndTheEnd()
	{
		Probe probe = _Probe();
		EngineDriver.Frame();
		EngineDriver.SetTouch(0, new Vector2(50, 50), TouchPhase.Began);
		EngineDriver.SetTouch(1, new Vector2(500, 50), TouchPhase.Began);
		EngineDriver.Frame();
		Assert.True(probe.isWatchTouch);
		EngineDriver.SetTouch(0, new Vector2(60, 45), TouchPhase.Moved);
		// Finger 1 is not watched, so its end reaches neither OnTouch_Ended nor OnTouch_Finish.
		EngineDriver.SetTouch(1, new Vector2(520, 50), TouchPhase.Ended);
		EngineDriver.Frame();
		// Finger 0 moved from (50, 50) to (60, 45), a delta of (10, -5). DeltaDpiPosition divides
		// each axis by Screen.dpi and sets z to 0.
		Assert.Equal(new Vector2(10, -5), probe.moved.Value.deltaPosition);
		Assert.Equal(new Vector3(10 / Screen.dpi, -5 / Screen.dpi, 0), probe.moved.Value.DeltaDpiPosition());
		Assert.True(probe.IsTouch(0));
		EngineDriver.SetTouch(0, new Vector2(60, 45), TouchPhase.Ended);
		EngineDriver.Frame();
		Assert.False(probe.isWatchTouch);
		// Both fingers reach OnTouch_Began, but only finger 0 gets Ended then Finish, after which
		// no touch is watched.
		Assert.Equal(new[] { "began", "began", "ended 0", "finish 0" }, probe.touchCalls);
	}
}
