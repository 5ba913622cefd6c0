/*
 * Builds the title screen, which is hidden or revealed in parts according to demo mode, which DLC
 * is owned and saved settings. Awake picks between the demo and full-game buttons once. Init, on
 * first show, sets the DLC titles and announcement and then scales the menu entries in one after
 * another through ShowTransformAfterDelay. Keyboard and pad navigation is off until the last
 * active entry appears. Resume redoes the camera and player setup without that intro. The
 * UIResponse_ methods are button handlers that push other menus, open store pages or hide an
 * announcement for good.
 */
using BoomerangFu.Common.PlatformTools;
using DG.Tweening;
using I2.Loc;
using System;
using System.Collections;
using LORNEMEX_DLC_Common_Scripts;
using BelveNix;
using UnityEngine;
using UnityEngine.UI;

public class UIMenuMain : UIMenuBase
{
	/// <summary>
	/// In demo mode only the credits button is removed. Otherwise the wishlist button and demo
	/// title are removed and credits stay.
	/// </summary>
	private void Awake()
	{
		if (Singleton<SettingsManager>.Instance.demoMode)
		{
			this.btnCredits.interactable = false;
			this.btnCredits.gameObject.SetActive(false);
			return;
		}
		this.btnWishlist.interactable = false;
		this.btnWishlist.gameObject.SetActive(false);
		this.demoTitle.gameObject.SetActive(false);
	}

	public override void Setup()
	{
		base.Setup();
	}

	public override void Resume()
	{
		// Runs when the menu is shown again, so the scale-in intro is not replayed.
		base.Resume();
		Singleton<UIManager>.Instance.AssignAllPlayersToEventSystem();
		Singleton<UIManager>.Instance.mainMenuBGCamera.enabled = true;
		Singleton<Camera3D>.Instance.uiCameraPostProcessing.enabled = true;
		base.ZoomInWrapper();
		if (this.whiteBordersAnim != null)
		{
			// Clearing the trigger first means only this single End request is queued.
			this.whiteBordersAnim.ResetTrigger("End");
			this.whiteBordersAnim.SetTrigger("End");
		}
	}

	public override void Init()
	{
		base.Init();
		if (this.dlcOneTitle != null)
		{
			this.dlcOneTitle.gameObject.SetActive(Singleton<GameManager>.Instance.IsDLCUnlocked(DownloadableContentID.FreshFlavorsPack, false));
		}
		if (this.dlcOneTitleJP != null)
		{
			this.dlcOneTitleJP.gameObject.SetActive(Singleton<GameManager>.Instance.IsDLCUnlocked(DownloadableContentID.FreshFlavorsPack, false));
		}
		if (this.dlcTwoTitle != null)
		{
			this.dlcTwoTitle.gameObject.SetActive(Singleton<GameManager>.Instance.IsDLCUnlocked(DownloadableContentID.JustDessertsPack, false));
		}
		if (this.dlcTwoTitleJP != null)
		{
			this.dlcTwoTitleJP.gameObject.SetActive(Singleton<GameManager>.Instance.IsDLCUnlocked(DownloadableContentID.JustDessertsPack, false));
		}
		// Both announcements start hidden, so at most one of them ends up shown.
		this.dlcOneAnnouncement.interactable = false;
		this.dlcOneAnnouncement.gameObject.SetActive(false);
		this.dlcTwoAnnouncement.interactable = false;
		this.dlcTwoAnnouncement.gameObject.SetActive(false);
		// DLC two is checked first, so when both could be announced only DLC two's is shown. An
		// announcement needs its DLC to be missing, announcing to be on in settings, and the
		// player not to have dismissed it.
		if (!Singleton<GameManager>.Instance.IsDLCUnlocked(DownloadableContentID.JustDessertsPack, false) && Singleton<SettingsManager>.Instance.announceDLCTwo && !Singleton<SettingsManager>.Instance.GameOptions.hideDLCTwoAnnouncement)
		{
			Debug.Log("Show DLC two announcement");
			this.dlcTwoAnnouncement.interactable = true;
			this.dlcTwoAnnouncement.gameObject.SetActive(true);
			for (int i = 0; i < this.rightSideButtons.Length; i++)
			{
				// Navigation is a struct, so it is rebuilt with every field copied and only
				// selectOnLeft pointed at the visible announcement.
				this.rightSideButtons[i].navigation = new Navigation
				{
					selectOnUp = this.rightSideButtons[i].navigation.selectOnUp,
					selectOnDown = this.rightSideButtons[i].navigation.selectOnDown,
					selectOnLeft = this.dlcTwoAnnouncement,
					selectOnRight = this.rightSideButtons[i].navigation.selectOnRight,
					mode = this.rightSideButtons[i].navigation.mode
				};
			}
		}
		else if (!Singleton<GameManager>.Instance.IsDLCUnlocked(DownloadableContentID.FreshFlavorsPack, false) && Singleton<SettingsManager>.Instance.announceDLCOne && !Singleton<SettingsManager>.Instance.GameOptions.hideDLCOneAnnouncement)
		{
			Debug.Log("Show DLC one announcement");
			this.dlcOneAnnouncement.interactable = true;
			this.dlcOneAnnouncement.gameObject.SetActive(true);
			for (int j = 0; j < this.rightSideButtons.Length; j++)
			{
				this.rightSideButtons[j].navigation = new Navigation
				{
					selectOnUp = this.rightSideButtons[j].navigation.selectOnUp,
					selectOnDown = this.rightSideButtons[j].navigation.selectOnDown,
					selectOnLeft = this.dlcOneAnnouncement,
					selectOnRight = this.rightSideButtons[j].navigation.selectOnRight,
					mode = this.rightSideButtons[j].navigation.mode
				};
			}
		}
		Singleton<UIManager>.Instance.AssignAllPlayersToEventSystem();
		Singleton<UIManager>.Instance.mainMenuBGCamera.enabled = true;
		// Navigation stays off while the buttons scale in. The coroutine for the last active entry
		// turns it back on.
		int last = Array.FindLastIndex(this.delayedTransforms, (RectTransform tf) => tf.gameObject.activeInHierarchy);
		// With no active entry no coroutine would turn navigation back on, so it is only turned
		// off when one exists.
		if (last >= 0)
		{
			Singleton<UIManager>.Instance.eventSystem.sendNavigationEvents = false;
		}
		base.ZoomInWrapper();
		if (this.whiteBordersAnim != null)
		{
			this.whiteBordersAnim.ResetTrigger("End");
		}
		// Each active entry waits 0.15 s (delayDelta) longer than the one before it. For three
		// active entries the waits are 0.3, 0.45 and 0.6 s.
		float delay = 0.3f;
		for (int k = 0; k < this.delayedTransforms.Length; k++)
		{
			// Inactive entries get no coroutine and add no delay.
			if (this.delayedTransforms[k].gameObject.activeInHierarchy)
			{
				base.StartCoroutine(this.ShowTransformAfterDelay(this.delayedTransforms[k], delay, k == last));
				delay += UIMenuMain.delayDelta;
			}
		}
	}

	private IEnumerator ShowTransformAfterDelay(RectTransform tf, float delay, bool enableNavigationEvents)
	{
		// Finishing any running tween first means a repeated Init starts each entry from scale
		// zero and is not overridden by an old tween.
		tf.DOComplete(false);
		tf.localScale = Vector3.zero;
		// Real time is used, so the intro still plays when the time scale is changed.
		yield return new WaitForSecondsRealtime(delay);
		tf.DOScale(Vector3.one, 0.3f).SetEase(Ease.OutBack);
		if (enableNavigationEvents)
		{
			// Navigation is turned back on when the last entry starts growing, not once its 0.3 s
			// tween has finished.
			Singleton<UIManager>.Instance.eventSystem.sendNavigationEvents = true;
		}
		yield break;
	}

	public void UIResponse_Start()
	{
		// The menu is looked up by type and cast. If it is missing or of another type nothing
		// happens.
		UIMenuLobby lobbyMenu = Singleton<UIManager>.Instance.GetMenu(UIMenuBase.MenuType.Lobby) as UIMenuLobby;
		if (lobbyMenu != null)
		{
			Singleton<UIManager>.Instance.PushMenu(lobbyMenu, true);
			// Players are reset after the lobby is pushed.
			lobbyMenu.ResetAllPlayers();
		}
	}

	public void UIResponse_Wishlist()
	{
		Singleton<UIManager>.Instance.ShowWishlistPrompt();
	}

	public void UIResponse_Options()
	{
		UIMenuBase menu = Singleton<UIManager>.Instance.GetMenu(UIMenuBase.MenuType.Options);
		if (menu != null)
		{
			Singleton<UIManager>.Instance.PushMenu(menu, true);
		}
	}

	public void UIResponse_ChangeUser()
	{
		if (Singleton<PlatformManager>.Instance != null)
		{
			Singleton<PlatformManager>.Instance.ChangeMainUser();
		}
	}

	public void UIResponse_Credits()
	{
		UIMenuBase menu = Singleton<UIManager>.Instance.GetMenu(UIMenuBase.MenuType.Credits);
		if (menu != null)
		{
			Singleton<UIManager>.Instance.PushMenu(menu, true);
		}
	}

	public void UIResponse_Quit()
	{
		Application.Quit();
	}

	public void UIResponse_ShowDLCOne()
	{
		DownloadableContentID downloadableContentID = DownloadableContentID.FreshFlavorsPack;
		// The enum member's name is the string passed to the store. GetName returns null for a
		// value the enum does not define, and then no store page opens.
		string name = Enum.GetName(typeof(DownloadableContentID), downloadableContentID);
		if (name != null)
		{
			DlcPlatformManager.Instance.OpenInStore(name);
		}
	}

	public void UIResponse_ShowDLCTwo()
	{
		DownloadableContentID downloadableContentID = DownloadableContentID.JustDessertsPack;
		string name = Enum.GetName(typeof(DownloadableContentID), downloadableContentID);
		if (name != null)
		{
			DlcPlatformManager.Instance.OpenInStore(name);
		}
	}

	public void UIResponse_HideDLCOneAnnouncement()
	{
		// Selection moves to initialSelection before the button is deactivated, so focus does not
		// stay on a hidden object.
		Singleton<UIManager>.Instance.SetSelectedGameObject(this.initialSelection);
		// The flag is saved, so the Init check keeps this announcement hidden from now on. Another
		// announcement is not shown until the next Init.
		Singleton<SettingsManager>.Instance.GameOptions.hideDLCOneAnnouncement = true;
		Singleton<SettingsManager>.Instance.SaveOptions(null);
		Singleton<AudioManager>.Instance.PlayOneShot("event:/ui/restore_defaults");
		this.dlcOneAnnouncement.interactable = false;
		this.dlcOneAnnouncement.gameObject.SetActive(false);
	}

	public void UIResponse_HideDLCTwoAnnouncement()
	{
		Singleton<UIManager>.Instance.SetSelectedGameObject(this.initialSelection);
		Singleton<SettingsManager>.Instance.GameOptions.hideDLCTwoAnnouncement = true;
		Singleton<SettingsManager>.Instance.SaveOptions(null);
		Singleton<AudioManager>.Instance.PlayOneShot("event:/ui/restore_defaults");
		this.dlcTwoAnnouncement.interactable = false;
		this.dlcTwoAnnouncement.gameObject.SetActive(false);
	}

	public Animator whiteBordersAnim;

	public RectTransform[] delayedTransforms;

	public Selectable[] rightSideButtons;

	/// <summary>
	/// Added to the delay after each active entry in Init.
	/// </summary>
	private static float delayDelta = 0.15f;

	private IEnumerator introRoutine;

	public Selectable btnWishlist;

	public Selectable btnCredits;

	public GameObject demoTitle;

	public GameObject dlcOneTitle;

	public GameObject dlcTwoTitle;

	public GameObject dlcOneTitleJP;

	public GameObject dlcTwoTitleJP;

	public Selectable dlcOneAnnouncement;

	public Selectable dlcTwoAnnouncement;
}
