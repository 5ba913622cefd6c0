/*
 * Shows the end-of-match screen: the winner title, per-player awards, unlock progress and then the
 * rematch and quit buttons. Init runs all the bookkeeping at once. It sets the title, adds
 * match-length progress to the saved total, unlocks one item per thousand points crossed and gives
 * out awards. It also counts the match, then saves. The save callback starts ShowMatchAwards, a
 * timed coroutine that animates the results with navigation off. That coroutine enables navigation
 * and selects rematch at its end. prevProgress and areAnyItemsAvailableToUnlock carry values from
 * Init into the coroutine.
 */
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using I2.Loc;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIMenuMatchEnd : UIMenuBase
{
	public void SetBackgroundTexture(Texture tex = null)
	{
		// A given texture is shown at replayTargetAlpha and faded to half that over 0.2 s. Null
		// makes the image fully transparent and removes the texture.
		if (tex != null)
		{
			this.replayScreen.DOComplete(false);
			this.replayScreen.color = new Color(1f, 1f, 1f, UIMenuRoundEnd.replayTargetAlpha);
			this.replayScreen.DOFade(UIMenuRoundEnd.replayTargetAlpha * 0.5f, 0.2f);
			this.replayScreen.texture = tex;
			return;
		}
		this.replayScreen.color = new Color(1f, 1f, 1f, 0f);
		this.replayScreen.texture = null;
	}

	public override void Init()
	{
		Singleton<TimeKeeper>.Instance.ResetTimeScale();
		Singleton<UIManager>.Instance.DisableGameplayCanvas();
		Singleton<UIManager>.Instance.SetSelectedGameObject(null);
		// Navigation stays off through the results animation. ShowMatchAwards turns it back on at
		// its very end.
		Singleton<UIManager>.Instance.eventSystem.sendNavigationEvents = false;
		this.rematchButton.gameObject.SetActive(false);
		this.rematchSpinner.SetActive(false);
		this.wishlistButton.gameObject.SetActive(false);
		this.quitButton.SetActive(false);
		this.progressBar.gameObject.SetActive(false);
		// A team win needs exactly one winner entry, where 1 means red and 2 means blue. Any other
		// count, team match or not, falls through to the draw title.
		if (Singleton<SettingsManager>.Instance.teamMatch && Singleton<GameManager>.Instance.matchWinners.Count == 1)
		{
			if (Singleton<GameManager>.Instance.matchWinners.Contains(1))
			{
				this.matchEndTitle.text = LocalizationManager.GetTranslation("ui_teamred", true, 0, true, false, null, null) + " " + LocalizationManager.GetTranslation("ui_suffix_wins", true, 0, true, false, null, null);
			}
			else if (Singleton<GameManager>.Instance.matchWinners.Contains(2))
			{
				this.matchEndTitle.text = LocalizationManager.GetTranslation("ui_teamblue", true, 0, true, false, null, null) + " " + LocalizationManager.GetTranslation("ui_suffix_wins", true, 0, true, false, null, null);
			}
			this.matchEndTitle.color = Singleton<ColorManager>.Instance.teamColors[Singleton<GameManager>.Instance.matchWinners[0]];
		}
		else if (Singleton<GameManager>.Instance.matchWinners.Count == 1)
		{
			for (int i = 0; i < Singleton<GameManager>.Instance.players.Count; i++)
			{
				if (Singleton<GameManager>.Instance.matchWinners.Contains(Singleton<GameManager>.Instance.players[i].playerID))
				{
					this.matchEndTitle.text = LocalizationManager.GetTranslation(Singleton<GameManager>.Instance.characterNames[Singleton<GameManager>.Instance.players[i].character.characterType], true, 0, true, false, null, null) + " " + LocalizationManager.GetTranslation("ui_suffix_wins", true, 0, true, false, null, null);
					HSBColor titleColor = HSBColor.FromColor(Singleton<GameManager>.Instance.players[i].character.Color);
					// Very bright colours lose 0.1 saturation. Others are lifted to at least 0.925
					// brightness and capped at 0.9 saturation. For example, brightness 0.5 becomes
					// 0.925, while brightness 0.9 keeps its value and drops 0.1 saturation.
					if (titleColor.b > 0.85f)
					{
						titleColor.s -= 0.1f;
					}
					else
					{
						titleColor.b = Mathf.Max(titleColor.b, 0.925f);
						titleColor.s = Mathf.Min(titleColor.s, 0.9f);
					}
					this.matchEndTitle.color = HSBColor.ToColor(titleColor);
					this.matchEndTitle.transform.parent.GetComponent<Image>().color = this.matchEndTitle.color;
					break;
				}
			}
		}
		else
		{
			this.matchEndTitle.text = LocalizationManager.GetTranslation("ui_title_draw", true, 0, true, false, null, null);
			this.matchEndTitle.color = Color.white;
		}
		// Hidden until ShowMatchAwards pops it in.
		this.matchEndTitle.gameObject.SetActive(false);
		// Progress is stored in thousandths. Each whole 1000 is one unlock, so 1700 gives 1.7.
		this.prevProgress = Singleton<SettingsManager>.Instance.UnlockedItems.totalProgress / 1000f;
		switch (Singleton<SettingsManager>.Instance.MatchSettings.matchLength)
		{
		case MatchLength.Short:
			Singleton<SettingsManager>.Instance.UnlockedItems.totalProgress += 800;
			break;
		case MatchLength.Medium:
			Singleton<SettingsManager>.Instance.UnlockedItems.totalProgress += 1000;
			break;
		case MatchLength.Long:
			Singleton<SettingsManager>.Instance.UnlockedItems.totalProgress += 1200;
			break;
		}
		Singleton<GameManager>.Instance.ClearNextItemsToUnlock();
		// Counts how many whole thousands were crossed, which equals floor(fraction of prev +
		// gain). For example, 1700 plus a short match's 800 gives prev 1.7 and new 2.5. Then 0.7 +
		// 2.5 - 1.7 = 1.5, so one unlock.
		int unlockCount = Mathf.FloorToInt(this.prevProgress % 1f + Singleton<SettingsManager>.Instance.UnlockedItems.totalProgress / 1000f - this.prevProgress);
		Debug.Log("Number of items to unlock this match: " + unlockCount);
		this.areAnyItemsAvailableToUnlock = true;
		for (int j = 0; j < unlockCount; j++)
		{
			// Each unlock tries a character and then a hat. If neither succeeds, a character is
			// tried once more. If that also fails, the flag is cleared and the loop stops.
			if (!Singleton<GameManager>.Instance.UnlockCharacter(false) && !Singleton<GameManager>.Instance.UnlockHat())
			{
				if (Singleton<GameManager>.Instance.UnlockCharacter(false))
				{
					Debug.Log("Force character unlocked because no hats left");
				}
				else
				{
					Debug.Log("All items are unlocked");
					this.areAnyItemsAvailableToUnlock = false;
					break;
				}
			}
		}
		for (int k = 0; k < this.uiPlayers.Length; k++)
		{
			this.uiPlayers[k].SetActive(false);
		}
		Singleton<GameManager>.Instance.GiveAwardsToPlayers();
		Singleton<SettingsManager>.Instance.UnlockedItems.totalMatchesPlayed++;
		Singleton<SettingsManager>.Instance.UnlockedItems.matchesPlayedSinceLastCharacterUnlock++;
		// The results sequence starts from the save callback, whatever the save result is.
		Singleton<SettingsManager>.Instance.SaveUnlockedItems(new System.Action<bool>(this.OnSaveUnlockedItems));
	}

	private void OnSaveUnlockedItems(bool unlockedItemsSaved)
	{
		base.StartCoroutine(this.ShowMatchAwards());
	}

	private IEnumerator ShowMatchAwards()
	{
		yield return new WaitForSecondsRealtime(0.1f);
		Singleton<AudioManager>.Instance.PlayOneShot("event:/ui/matchend_victory");
		this.matchEndTitle.gameObject.SetActive(true);
		RectTransform rectTransform = this.matchEndTitle.rectTransform;
		rectTransform.anchoredPosition = new Vector2(0f, -440f);
		rectTransform.DOComplete(false);
		rectTransform.localScale = Vector3.one;
		// From(false) makes the title grow from a quarter of its size to full size, starting low
		// on the screen at y -440.
		rectTransform.DOScale(Vector3.one * 0.25f, 0.33f).SetEase(Ease.OutBack).From(false);
		rectTransform.DOPunchRotation(new Vector3(0f, 0f, Random.Range(1f, 3f)), 0.33f, 10, 1f);
		yield return new WaitForSecondsRealtime(0.3f);
		Singleton<UIManager>.Instance.CameraShake(new Vector2(0f, 3f), 10f, 0.25f);
		yield return new WaitForSecondsRealtime(0.7f);
		Singleton<AudioManager>.Instance.PlayOneShot("event:/ui/matchend_victory_whoosh");
		yield return rectTransform.DOAnchorPosY(0f, 0.5f, false).SetEase(Ease.InOutExpo);
		yield return new WaitForSecondsRealtime(0.35f);
		Singleton<AudioManager>.Instance.PlayMenuMusic(true);
		// Player i goes into uiPlayers slot i, so the array needs a slot for each player.
		for (int i = 0; i < Singleton<GameManager>.Instance.players.Count; i++)
		{
			this.uiPlayers[i].SetupUIPlayer(Singleton<GameManager>.Instance.players[i].playerID, Singleton<GameManager>.Instance.GetCharacterPrefab(Singleton<GameManager>.Instance.players[i].character.characterType), Singleton<GameManager>.Instance.players[i].team, (Singleton<GameManager>.Instance.players[i].GetComponent<PlayerAI>() == null) ? PlayerType.Human : PlayerType.Bot, Singleton<GameManager>.Instance.players[i].character.equippedHat);
			this.uiPlayers[i].SetActive(true);
			// At most three awards are shown per player.
			int awardCount = Mathf.Min(3, Singleton<GameManager>.Instance.players[i].awards.Count);
			for (int j = 0; j < awardCount; j++)
			{
				this.uiPlayers[i].AddAward(Singleton<GameManager>.Instance.players[i].awards[j]);
			}
		}
		Singleton<GameManager>.Instance.ExitMatch();
		for (int l = 0; l < Singleton<GameManager>.Instance.players.Count; l++)
		{
			// Players' awards are revealed one after another. Each one finishes before the next
			// starts.
			yield return base.StartCoroutine(this.uiPlayers[l].ShowAwards());
		}
		Singleton<AudioManager>.Instance.ProgressMenuMusic();
		yield return new WaitForSecondsRealtime(UIMenuMatchEnd.shortWaitTime);
		// The bar is shown if unlocks were still possible or any next character or hat is queued.
		if (this.areAnyItemsAvailableToUnlock || Singleton<GameManager>.Instance.nextCharactersToUnlock.Count + Singleton<GameManager>.Instance.nextHatsToUnlock.Count > 0)
		{
			this.progressBar.gameObject.SetActive(true);
			this.progressBar.Init(this.prevProgress);
			yield return base.StartCoroutine(this.progressBar.Animate(this.prevProgress, Singleton<SettingsManager>.Instance.UnlockedItems.totalProgress / 1000f));
			// Waits for as long as the current menu is the Unlocked menu before showing any
			// buttons.
			while (Singleton<UIManager>.Instance.GetCurrentMenu().MenuID == UIMenuBase.MenuType.Unlocked)
			{
				yield return null;
			}
			yield return new WaitForSecondsRealtime(UIMenuMatchEnd.longWaitTime);
			this.quitButton.SetActive(true);
			yield return new WaitForSecondsRealtime(UIMenuMatchEnd.shortWaitTime);
			this.rematchButton.gameObject.SetActive(true);
			this.rematchButton.interactable = true;
		}
		else
		{
			yield return new WaitForSecondsRealtime(UIMenuMatchEnd.longWaitTime);
			this.quitButton.SetActive(true);
			yield return new WaitForSecondsRealtime(UIMenuMatchEnd.shortWaitTime);
			// In demo mode the wishlist button appears between quit and rematch.
			if (Singleton<SettingsManager>.Instance.demoMode)
			{
				this.wishlistButton.gameObject.SetActive(true);
				yield return new WaitForSecondsRealtime(UIMenuMatchEnd.shortWaitTime);
			}
			this.rematchButton.gameObject.SetActive(true);
			this.rematchButton.interactable = true;
		}
		if (this.navigationRefresher != null)
		{
			this.navigationRefresher.RefreshNavigation();
		}
		Singleton<UIManager>.Instance.eventSystem.sendNavigationEvents = true;
		// Clearing the selection first makes selecting rematch register as a new selection.
		Singleton<UIManager>.Instance.SetSelectedGameObject(null);
		Singleton<UIManager>.Instance.SetSelectedGameObject(this.rematchButton.gameObject);
		yield break;
	}

	private IEnumerator StartRematch()
	{
		this.rematchSpinner.SetActive(true);
		yield return base.StartCoroutine(Singleton<UIManager>.Instance.WaitForMatchStartThenClose(this.rematchButton, true));
		this.rematchSpinner.SetActive(false);
		yield break;
	}

	public void UIResponse_Rematch()
	{
		// The button stops being pressable and navigation goes off while the rematch is awaited.
		this.rematchButton.interactable = false;
		Singleton<UIManager>.Instance.eventSystem.sendNavigationEvents = false;
		base.StartCoroutine(this.StartRematch());
	}

	public void UIResponse_Wishlist()
	{
		Singleton<UIManager>.Instance.ShowWishlistPrompt();
	}

	public void UIResponse_Quit()
	{
		Singleton<UIManager>.Instance.QuitMatch();
	}

	public RawImage replayScreen;

	public TextMeshProUGUI matchEndTitle;

	public UIButton rematchButton;

	public GameObject rematchSpinner;

	public Selectable wishlistButton;

	public GameObject quitButton;

	public MatchEndPlayer[] matchEndPlayers;

	public UIMatchEndPlayer[] uiPlayers;

	private float prevProgress;

	public UIProgressBar progressBar;

	public UINavigationRefresher navigationRefresher;

	private static float shortWaitTime = 0.2f;

	private static float longWaitTime = 0.6f;

	/// <summary>
	/// Set to false in Init when no character or hat could be unlocked. ShowMatchAwards reads it to
	/// decide whether to show the progress bar.
	/// </summary>
	private bool areAnyItemsAvailableToUnlock = true;
}
