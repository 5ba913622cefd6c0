/*
 * Rules panel of the match settings screen. Each time it is enabled, it shows a badge if the
 * current match settings differ from a freshly constructed MatchSettings.
 * AreModifiersDefaultValues makes that decision. It compares only the fields that matter for the
 * current match type and team setting, read from the SettingsManager singleton.
 */
using DG.Tweening;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


public class UIMatchSettingRulesModule : UIMatchSettingModule
{
    public GameObject modifiedMatchSettingsBadge;

    public override void Enable() {
        base.Enable();


        if(modifiedMatchSettingsBadge != null) {
            // The badge is active when at least one compared field differs from its default, and
            // hidden when every compared field matches.
            modifiedMatchSettingsBadge.SetActive(!AreModifiersDefaultValues());
        }
    }

    bool AreModifiersDefaultValues() {
        MatchSettings currentSettings = Singleton<SettingsManager>.Instance.MatchSettings;
        // A new MatchSettings is the reference, so the defaults are whatever its constructor and
        // field initializers produce.
        MatchSettings defaultSettings = new MatchSettings();

        // Hide and seek returns from this block and never reaches the checks below, so only these
        // six fields count for it.
        if(Singleton<SettingsManager>.Instance.matchType == SettingsManager.MatchType.HideAndSeek) {
            if(currentSettings.matchLength != defaultSettings.matchLength ||
                    currentSettings.hideAndSeekAttempts != defaultSettings.hideAndSeekAttempts ||
                    currentSettings.hideAndSeekTimeLimit != defaultSettings.hideAndSeekTimeLimit ||
                    currentSettings.canRetrieveDiscs != defaultSettings.canRetrieveDiscs ||
                    currentSettings.homingEnabled != defaultSettings.homingEnabled ||
                    currentSettings.edgeProtection != defaultSettings.edgeProtection) {
                return false;
            }
            else {
                return true;
            }
        }

        // These fields are shared by every match type except hide and seek. Any difference returns
        // false before the mode-specific fields are checked.
        if(currentSettings.autoBalance != defaultSettings.autoBalance ||
                currentSettings.availablePowerups != defaultSettings.availablePowerups ||
                currentSettings.powerupSpawnFrequency != defaultSettings.powerupSpawnFrequency ||
                currentSettings.canCatchTeammatesDiscs != defaultSettings.canCatchTeammatesDiscs ||
                currentSettings.canRetrieveDiscs != defaultSettings.canRetrieveDiscs ||
                currentSettings.canStealOpponentDiscs != defaultSettings.canStealOpponentDiscs ||
                currentSettings.canSwapDiscs != defaultSettings.canSwapDiscs ||
                currentSettings.canThrowDiscs != defaultSettings.canThrowDiscs ||
                currentSettings.dashDisarmsOpponents != defaultSettings.dashDisarmsOpponents ||
                currentSettings.deadDiscsArePublic != defaultSettings.deadDiscsArePublic ||
                currentSettings.discsHaveKnockback != defaultSettings.discsHaveKnockback ||
                currentSettings.homingEnabled != defaultSettings.homingEnabled ||
                currentSettings.edgeProtection != defaultSettings.edgeProtection ||
                currentSettings.matchLength != defaultSettings.matchLength) {
            return false;
        }

        // The three branches are exclusive: solo death match, any team match, or any other solo
        // mode. In the last case only golden disc adds a field, so a solo mode that is neither
        // death match nor golden disc passes on the shared fields alone.
        if(!Singleton<SettingsManager>.Instance.teamMatch && Singleton<SettingsManager>.Instance.matchType == SettingsManager.MatchType.DeathMatch) {
            if(currentSettings.includeTutorial != defaultSettings.includeTutorial ||
                    currentSettings.suddenDeathTime != defaultSettings.suddenDeathTime ||
                    currentSettings.victoryConditionDeathMatch != defaultSettings.victoryConditionDeathMatch) {
                return false;
            }
        }
        else if(Singleton<SettingsManager>.Instance.teamMatch) {
            if(currentSettings.includeTutorial != defaultSettings.includeTutorial ||
                    currentSettings.friendlyFire != defaultSettings.friendlyFire ||
                    currentSettings.teamRevives != defaultSettings.teamRevives ||
                    currentSettings.suddenDeathTime != defaultSettings.suddenDeathTime ||
                    currentSettings.victoryConditionTeamUp != defaultSettings.victoryConditionTeamUp ||
                    currentSettings.edgeProtection != defaultSettings.edgeProtection) {
                return false;
            }
        }
        else {
            if(Singleton<SettingsManager>.Instance.matchType == SettingsManager.MatchType.GoldenDisc) {
                if(currentSettings.victoryConditionGoldenBoomerang != defaultSettings.victoryConditionGoldenBoomerang) {
                    return false;
                }
            }
        }

        return true;
    }
}
