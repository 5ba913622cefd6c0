using UnityEngine;
using GaldaRel.RoundRunner;
using PixelsoftGames.PSTools;

/// <summary>
/// Main character class adding player stuff
/// </summary>
public class CharacterSushi : CharacterPlayer {

}
