using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A player's card on the match-end screen: the character model with its hat, who played it and
/// up to three awards, revealed one after another by ShowAwards.
/// </summary>
public class UIMatchEndPlayer : MonoBehaviour
{
    /// <summary>
    /// The character model is created under it.
    /// </summary>
    public Transform characterOffset;

    /// <summary>
    /// The card's background: the team colour in team matches, otherwise the character's colour.
    /// </summary>
    public Image circle;

    /// <summary>
    /// "Player 1" or "Bot".
    /// </summary>
    public TextMeshProUGUI playerLabel;

    /// <summary>
    /// An award entry with a TextMeshProUGUI below it, copied under awardContainer per award.
    /// </summary>
    public GameObject awardPrefab;
    public Transform awardContainer;

    /// <summary>
    /// Seconds before each award appears.
    /// </summary>
    public float awardDelay = 0.3f;

    public bool isWinner;

    private Character characterModel;

    private readonly List<GameObject> awardEntries = new List<GameObject>();

    public void SetupUIPlayer(int playerID, Character characterPrefab, int team, PlayerType playerType, HatType hat)
    {
        ClearAwards();
        if (characterModel != null)
        {
            Destroy(characterModel.gameObject);
            characterModel = null;
        }

        // The same row ID as GameManager.GetRowID: the team in team matches, otherwise the player.
        int rowID = Singleton<SettingsManager>.Instance.teamMatch ? team : playerID;
        isWinner = Singleton<GameManager>.Instance.matchWinners.Contains(rowID);

        if (characterPrefab != null)
        {
            // The card is shown first: InitCharacter finds the model's animator only on an active object.
            gameObject.SetActive(true);
            characterModel = Instantiate(characterPrefab, characterOffset != null ? characterOffset : transform);
            characterModel.equippedHat = hat;
            characterModel.InitCharacter(Character.CharacterMode.UI);
        }

        if (circle != null)
        {
            if (team == 1 || team == 2)
            {
                circle.color = Singleton<ColorManager>.Instance.GetTeamBackgroundColor(team);
            }
            else if (characterPrefab != null)
            {
                circle.color = characterPrefab.Color;
            }
        }

        if (playerLabel != null)
        {
            if (playerType == PlayerType.Bot)
            {
                playerLabel.text = LocalizationManager.GetTranslation("ui_bot");
            }
            else
            {
                playerLabel.text = LocalizationManager.GetTranslation("ui_player_prefix") + (playerID + 1);
            }
        }
    }

    /// <summary>
    /// Adds the award hidden; ShowAwards reveals it.
    /// </summary>
    public void AddAward(MatchAward award)
    {
        if (awardPrefab == null)
        {
            return;
        }
        GameObject entry = Instantiate(awardPrefab, awardContainer != null ? awardContainer : transform);
        TextMeshProUGUI text = entry.GetComponentInChildren<TextMeshProUGUI>(true);
        if (text != null)
        {
            // A few awards have no term; their name is shown instead.
            string translation = string.IsNullOrEmpty(award.Description) ? null : LocalizationManager.GetTranslation(award.Description);
            text.text = translation ?? award.Name;
        }
        entry.SetActive(false);
        awardEntries.Add(entry);
    }

    public IEnumerator ShowAwards()
    {
        if (isWinner && characterModel != null)
        {
            characterModel.SetFacialExpression(characterModel.victoryFace, 3f);
        }

        for (int i = 0; i < awardEntries.Count; i++)
        {
            yield return new WaitForSecondsRealtime(awardDelay);
            GameObject entry = awardEntries[i];
            entry.SetActive(true);
            entry.transform.DOComplete();
            entry.transform.localScale = Vector3.one;
            entry.transform.DOScale(0.5f, 0.2f).From().SetEase(Ease.OutBack).SetUpdate(true);
            Singleton<AudioManager>.Instance.PlayOneShot("event:/ui/show");
        }
    }

    public void SetActive(bool active)
    {
        gameObject.SetActive(active);
    }

    private void ClearAwards()
    {
        for (int i = 0; i < awardEntries.Count; i++)
        {
            if (awardEntries[i] != null)
            {
                Destroy(awardEntries[i]);
            }
        }
        awardEntries.Clear();
    }
}
