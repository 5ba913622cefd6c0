/*
 * Holds the match rules chosen in match setup, as one serializable object that SettingsManager
 * loads and saves through DataManager. Most defaults come from field initializers, while the
 * powerup set and the level list are built in the constructor.
 */
using System.Collections.Generic;

[System.Serializable]
public class MatchSettings
{
    public MatchLength matchLength = MatchLength.Medium;
    /// <summary>
    /// Has no initializer, so it takes the enum's zero value rather than an explicit default like
    /// the other two conditions.
    /// </summary>
    public VictoryCondition victoryConditionDeathMatch;
    public VictoryCondition victoryConditionTeamUp = VictoryCondition.Survival;
    public VictoryCondition victoryConditionGoldenBoomerang = VictoryCondition.Survival;
    public PowerupType availablePowerups;
    public PowerupSpawnFrequency powerupSpawnFrequency = PowerupSpawnFrequency.Normal;

    public bool includeTutorial = true;
    public bool canSwapDiscs = true;
    public bool canStealOpponentDiscs;
    public bool canCatchTeammatesDiscs;
    public bool dashDisarmsOpponents;
    public bool teamRevives = true;
    public bool friendlyFire;
    public bool deadDiscsArePublic = true;
    public bool discsHaveKnockback = true;
    public bool homingEnabled = true;
    public bool autoBalance = true;
    public bool canRetrieveDiscs = true;
    public bool canThrowDiscs = true;
    public float suddenDeathTime = 180; // seconds
    public int edgeProtection = 1;
    public List<int> disabledLevelIndecies;
    public HideAndSeekAttempts hideAndSeekAttempts = HideAndSeekAttempts.Normal;
    public HideAndSeekTimeLimit hideAndSeekTimeLimit = HideAndSeekTimeLimit.Medium;

    public MatchSettings()
    {
        // Starts with whatever Powerup.AllPowerups returns.
        availablePowerups = Powerup.AllPowerups();
        // Starts empty, so no level index is disabled by default.
        disabledLevelIndecies = new List<int>();
    }
}
