/*
 * Serializable data for one hat: its prefab, debris prefab, attach point, display flags,
 * characters barred from wearing it and its content ID.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class Hat
{
    public enum HatAttachment
    {
        HatJoint,
        Faceplate
    }

    public HatType hatType;
    public GameObject hatPrefab;
    public Debris3D hatDebrisPrefab;
    public bool isTall;
    public bool hideHair;
    public HatAttachment hatAttachment;

    public List<CharacterType> bannedCharacters;

    public DownloadableContentID dlcID;
}
