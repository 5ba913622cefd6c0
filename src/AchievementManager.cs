/*
 * Turns end-of-match award names into entries of a fixed achievement table and looks those entries
 * up by type. UnlockAchievementFromMatchAward maps an award's Name string to an AchievementType
 * and calls UnlockAchievement. UnlockAchievement finds the entry in the serialized achievements
 * array through GetAchievement and returns it only if it exists and is not yet marked achieved.
 * The achievements array is the only state these methods share.
 */
using System;
using UnityEngine;

public class AchievementManager : Singleton<AchievementManager>
{
    /// <summary>
    /// One table row: an enum key, the string paired with it, and an achieved flag that the
    /// constructor starts at false.
    /// </summary>
    [Serializable]
    public class Achievement
    {
        public AchievementType achievementType;

        public string apiName;

        public bool achieved;


        public Achievement(AchievementType achievementType, string apiName)
        {
            this.achievementType = achievementType;
            this.apiName = apiName;
            achieved = false;
        }
    }

    /// <summary>
    /// Serialized, so values stored in the inspector can replace this default list; the initializer
    /// gives one entry for each of the 13 AchievementType members.
    /// </summary>
    [SerializeField]
    protected Achievement[] achievements =
    {
        new Achievement(AchievementType.VengefulGhost, "Vengeful_Ghost"),
        new Achievement(AchievementType.MasterOfDisguise, "Master_of_Disguise"),
        new Achievement(AchievementType.TeleportAssassin, "Teleport_Assassin"),
        new Achievement(AchievementType.TookOneForTheTeam, "Took_One_For_The_Team"),
        new Achievement(AchievementType.TelekineticKiller, "Telekinetic_Killer"),
        new Achievement(AchievementType.ArtfulDodger, "Artful_Dodger"),
        new Achievement(AchievementType.ShortFuse, "Short_Fuse"),
        new Achievement(AchievementType.Firestarter, "Firestarter"),
        new Achievement(AchievementType.IceBreaker, "Ice_Breaker"),
        new Achievement(AchievementType.TrashCompactor, "Trash_Compactor"),
        new Achievement(AchievementType.WhoNeedsWeapons, "Who_Needs_Weapons?"),
        new Achievement(AchievementType.Rambo, "Rambo"),
        new Achievement(AchievementType.Punctuality, "Punctuality"),
    };


    /// <summary>
    /// Values start at 1, so the enum's default of 0 matches no default entry and looking it up
    /// logs an error and returns null.
    /// </summary>
    public enum AchievementType
    {
        VengefulGhost = 1,
        MasterOfDisguise = 2,
        TeleportAssassin = 3,
        TookOneForTheTeam = 4,
        TelekineticKiller = 5,
        ArtfulDodger = 6,
        ShortFuse = 7,
        Firestarter = 8,
        IceBreaker = 9,
        TrashCompactor = 10,
        WhoNeedsWeapons = 11,
        Rambo = 12,
        Punctuality = 13,
    }


    public void UnlockAchievementFromMatchAward(MatchAward award)
    {
        // In demo mode the method returns before the switch, so no award unlocks anything.
        if (Singleton<SettingsManager>.Instance.demoMode)
            return;

        // Matching is exact and case-sensitive, so any Name not listed falls through and unlocks
        // nothing.
        switch (award.Name)
        {
            case "MostKillsAfterDeath":
                UnlockAchievement(AchievementType.VengefulGhost);
                break;
            case "MostTimeDisguised":
                UnlockAchievement(AchievementType.MasterOfDisguise);
                break;
            case "MostTeleportKills":
                UnlockAchievement(AchievementType.TeleportAssassin);
                break;
            case "MostTeamDeaths":
                UnlockAchievement(AchievementType.TookOneForTheTeam);
                break;
            case "MostControlledKills":
                UnlockAchievement(AchievementType.TelekineticKiller);
                break;
            case "MostDodges":
                UnlockAchievement(AchievementType.ArtfulDodger);
                break;
            case "MostExplosiveSuicides":
                UnlockAchievement(AchievementType.ShortFuse);
                break;
            case "MostFireKills":
                UnlockAchievement(AchievementType.Firestarter);
                break;
            case "MostFrozenKills":
                UnlockAchievement(AchievementType.IceBreaker);
                break;
            case "MostSquishKills":
                UnlockAchievement(AchievementType.TrashCompactor);
                break;
            case "MostKillsWhileDisarmed":
                UnlockAchievement(AchievementType.WhoNeedsWeapons);
                break;
            case "MostTimeInPlants":
                UnlockAchievement(AchievementType.Rambo);
                break;
            case "NoAward":
                UnlockAchievement(AchievementType.Punctuality);
                break;
        }
    }


    /// <summary>
    /// Linear scan in array order, so if a type appears twice the first entry wins. A type missing
    /// from the array logs an error and yields null.
    /// </summary>
    protected Achievement GetAchievement(AchievementType achievementType)
    {
        foreach (var achievement in achievements)
        {
            if (achievement.achievementType == achievementType)
            {
                return achievement;
            }
        }

        Debug.LogError("Achievement " + achievementType + " not found in local achivements array");

        return null;
    }


    /// <summary>
    /// Returns null both for a missing entry and for one already achieved, so a non-null result
    /// means the entry is not yet achieved.
    /// </summary>
    public virtual Achievement UnlockAchievement(AchievementType achievementType)
    {
        var achievement = GetAchievement(achievementType);

        if (achievement == null)
        {
            return null;
        }

        if (achievement.achieved == true)
        {
            return null;
        }

        return achievement;
    }
}
