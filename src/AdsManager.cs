/*
 * Wraps the RevMob ad SDK for one scene object: Awake starts the SDK session once, Start requests
 * a fullscreen ad, and the public Show and Hide methods drive the banner, popup and fullscreen
 * ads. All SDK handles and visibility flags are static, so every AdsManager instance shares one
 * session and one set of ads. Banners use two orientation slots, and ShowBanner picks a slot from
 * the screen's aspect while hiding the other. The SDK reports back through the IRevMobListener
 * callbacks at the end, which only log except for the banner display event.
 */
using UnityEngine;
using System.Collections.Generic;

public class AdsManager : MonoBehaviour, IRevMobListener
{
	public string android_ID;
	public string ios_ID;

	/// <summary>
	/// Pixel height passed to CreateBanner; the banner's width is the screen width at the moment it
	/// is created.
	/// </summary>
	public static readonly int BANNER_SIZE_HEIGHT = 120;
	
	private static RevMob _revmob = null;
	private static RevMobBanner _bannerV = null;
	private static RevMobBanner _bannerH = null;
	private static RevMobPopup _popup = null;
	private static RevMobFullscreen _fullScreen = null;
	
	/// <summary>
	/// Each flag records what this class last asked the SDK to show; the SDK callbacks below never
	/// change them.
	/// </summary>
	private static bool _isShowBannerV = false;
	private static bool _isShowBannerH = false;
	private static bool _isShowPopup = false;
	private static bool _isShowFullScreen = false;
	private static bool _isCanShowFullScreen = false;

	private static Dictionary<string, int> ab;


	//Init SDK
	private void Awake()
	{
		Init();
	}
	void Start()
	{
		ShowFullScreen();
	}
	public void Init()
	{
		// Because of the static guard, a second AdsManager in a later scene reuses the first
		// session instead of starting another.
		if (_revmob == null)
		{
			var appIds = new Dictionary<string, string>()
			
			{
				{ "Android", android_ID },
				{ "IOS", ios_ID }
			};
			
			// The object's name is handed over so the native SDK can address its callbacks to this
			// GameObject.
			_revmob = RevMob.Start(appIds, this.gameObject.name);
		}
	}


	public void ShowBanner()
	{
		// A landscape screen uses the horizontal slot; a square or portrait screen uses the
		// vertical one.
		if (Screen.width > Screen.height)
		{
			// Skipping when a show is already scheduled keeps repeated calls from queuing several
			// delayed shows.
			if (!IsInvoking("_ShowInvokeBannerH"))
			{
				if (_isShowBannerV)
				{
					// While the other orientation's banner is still up, the show waits half a
					// second so that the hide issued below runs first.
					Invoke("_ShowInvokeBannerH", 0.5f);
				}
				else
				{
					_ShowInvokeBannerH();
				}
			}
			
			_HideBanner(ref _bannerV, ref _isShowBannerV);
		}
		else
		{
			if (!IsInvoking("_ShowInvokeBannerV"))
			{
				if (_isShowBannerH)
				{
					Invoke("_ShowInvokeBannerV", 0.5f);
				}
				else
				{
					_ShowInvokeBannerV();
				}
			}
			
			_HideBanner(ref _bannerH, ref _isShowBannerH);
		}
	}
	void _ShowInvokeBannerH()
	{
		_ShowBanner(ref _bannerH, ref _isShowBannerH);
	}
	void _ShowInvokeBannerV()
	{
		_ShowBanner(ref _bannerV, ref _isShowBannerV);
	}
	
	//Hidden Banner
	public void HideBanner()
	{
		_HideBanner(ref _bannerV, ref _isShowBannerV);
		_HideBanner(ref _bannerH, ref _isShowBannerH);
	}
	
	//Show Fullscreen Ad
	public void ShowFullScreen()
	{
		if (_revmob != null)
		{
			// Any previous fullscreen ad is released, so each call shows a newly created ad.
			if (_fullScreen != null)
			{
				_fullScreen.Release();
				_fullScreen = null;
			}
			
			if (_fullScreen == null)
			{
				_fullScreen = _revmob.CreateFullscreen();
			}
			_fullScreen.Show();
			_isShowFullScreen = true;
		}
	}
	
	//Show Popup Ad
	public void ShowPopup()
	{
		// The popup is shown only once until HidePopup clears the flag.
		if (!_isShowPopup && _revmob != null)
		{
			if (_popup == null)
			{
				_popup = _revmob.CreatePopup();
			}
			_popup.Show();
			_isShowPopup = true;
		}
	}
	
	void _ShowBanner(ref RevMobBanner banner, ref bool isShowBanner)
	{
		if (!isShowBanner && _revmob != null)
		{
			if (banner == null)
			{
				// Each slot creates its banner once and then reuses it, so a later change in
				// screen width does not resize it.
				banner = _revmob.CreateBanner(RevMob.Position.BOTTOM, 0, 0, Screen.width, BANNER_SIZE_HEIGHT);
			}
			if (banner != null)
			{
				banner.Show();
				isShowBanner = true;
			}
		}
	}
	
	//Hide FullScreen
	public void HideFullScreen()
	{
		if (_isShowFullScreen && _fullScreen != null)
		{
			_fullScreen.Hide();
			_isShowFullScreen = false;
		}
	}
	
	//Hide Popup
	public void HidePopup()
	{
		if (_isShowPopup && _popup != null)
		{
			_popup.Hide();
			_isShowPopup = false;
		}
	}
	
	//Hide
	void _HideBanner(ref RevMobBanner banner, ref bool isShowBanner)
	{
		if (isShowBanner)
		{
			if (banner != null)
			{
				banner.Hide();
			}
			// The flag is cleared even when no banner exists, so the next show is not blocked.
			isShowBanner = false;
		}
	}
	
	//!!!! All methods below are CALLBACK methods from platform native SDK. Not to be used manually !!!!
	public void SessionIsStarted()
	{
		_AddLog("Session started.");
	}
	public void SessionNotStarted(string revMobAdType)
	{
		_AddLog("Session not started: " + revMobAdType);
	}
	public void AdDidReceive(string revMobAdType)
	{
		_AddLog("Ad did receive: " + revMobAdType);
	}
	public void AdDidFail(string revMobAdType)
	{
		_AddLog("Ad did fail: " + revMobAdType);
	}
	public void AdDisplayed(string revMobAdType)
	{

		switch (revMobAdType)
		{
		// Only a banner display is forwarded to the GUI as an event; other ad types are just
		// logged.
		case "Banner":
			Reference.mess.Send (GUIEvent.ADS_SHOW_BANNER);
			break;
		}
		
		_AddLog("Ad displayed: " + revMobAdType);
	}
	public void UserClickedInTheAd(string revMobAdType)
	{
		_AddLog("Ad clicked: " + revMobAdType);
	}
	public void UserClosedTheAd(string revMobAdType)
	{
		_AddLog("Ad closed: " + revMobAdType);
	}
	public void InstallDidReceive(string message)
	{
		_AddLog("Install received: " + message);
	}
	public void InstallDidFail(string message)
	{
		_AddLog("Install not received: " + message);
	}
	public void EulaIsShown()
	{
		_AddLog("Eula is displayed.");
	}
	public void EulaAccepted()
	{
		_AddLog("Eula was accepted.");
	}
	public void EulaRejected()
	{
		_AddLog("Eula was rejected.");
	}
	void _AddLog(string message)
	{
		Debug.Log(message);
	}
}
