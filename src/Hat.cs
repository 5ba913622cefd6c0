using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class Hat
{
    public enum HatAttachment
    {
        HatJoint,
        /// <summary>
        /// Where the hat is placed on the character.
        /// </summary>
        Faceplate
    }

    public HatType hatType;
    public GameObject hatPrefab;
    public Debris3D hatDebrisPrefab;
    public bool isTall;
    public bool hideHair;
    public HatAttachment hatAttachment;

    /// <summary>
    /// Characters that cannot wear this hat.
    /// </summary>
    public List<CharacterType> bannedCharacters;

    public DownloadableContentID dlcID;
}
