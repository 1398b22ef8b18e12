// Stand-in for the RevMob ad SDK. No ad is fetched or drawn: Start answers SessionIsStarted and each
// Show answers AdDisplayed with its kind, sent to the listener's GameObject by SendMessage, as the
// SDK's native side does.
using System.Collections.Generic;
using UnityEngine;

public interface IRevMobListener
{
	void SessionIsStarted();
	void SessionNotStarted(string revMobAdType);
	void AdDidReceive(string revMobAdType);
	void AdDidFail(string revMobAdType);
	void AdDisplayed(string revMobAdType);
	void UserClickedInTheAd(string revMobAdType);
	void UserClosedTheAd(string revMobAdType);
	void InstallDidReceive(string message);
	void InstallDidFail(string message);
	void EulaIsShown();
	void EulaAccepted();
	void EulaRejected();
}

public class RevMob
{
	public enum Position { BOTTOM, TOP }

	readonly string _listener;

	RevMob(string listener)
	{
		_listener = listener;
	}

	public static RevMob Start(Dictionary<string, string> appIds, string gameObjectName)
	{
		RevMob revmob = new RevMob(gameObjectName);
		revmob.Answer("SessionIsStarted", null);
		return revmob;
	}

	/// <summary>
	/// Position, coordinates and size are ignored and nothing is drawn, whereas the RevMob SDK
	/// places a banner view there.
	/// </summary>
	public RevMobBanner CreateBanner(Position position, int x, int y, int width, int height)
	{
		return new RevMobBanner(this);
	}

	public RevMobFullscreen CreateFullscreen()
	{
		return new RevMobFullscreen(this);
	}

	public RevMobPopup CreatePopup()
	{
		return new RevMobPopup(this);
	}

	internal void Answer(string callback, string adType)
	{
		GameObject listener = GameObject.Find(_listener);
		if (listener != null)
			listener.SendMessage(callback, adType, SendMessageOptions.DontRequireReceiver);
	}
}

public abstract class RevMobAd
{
	readonly RevMob _revmob;
	readonly string _kind;

	protected RevMobAd(RevMob revmob, string kind)
	{
		_revmob = revmob;
		_kind = kind;
	}

	public void Show()
	{
		_revmob.Answer("AdDisplayed", _kind);
	}

	/// <summary>
	/// Hide and Release do nothing here, while the SDK hides and frees its native ad view.
	/// </summary>
	public void Hide() { }

	public void Release() { }
}

public class RevMobBanner : RevMobAd
{
	internal RevMobBanner(RevMob revmob) : base(revmob, "Banner") { }
}

public class RevMobFullscreen : RevMobAd
{
	internal RevMobFullscreen(RevMob revmob) : base(revmob, "Fullscreen") { }
}

public class RevMobPopup : RevMobAd
{
	internal RevMobPopup(RevMob revmob) : base(revmob, "Popup") { }
}
