using BoomerangFu.Common.PlatformTools.XboxOne;
using LORNEMEX_Parameters;
using UnityEngine;

/// <summary>
/// Single-bit values let characters be combined into a mask. The highest bit, 1 &lt;&lt; 21, still
/// fits in a 32-bit int.
/// </summary>
public enum CharacterType
{
    None = 0, // Start at 0
    Eggplant = 1 << 0, // Power of 2: 2^0
    Avocado = 1 << 1, // Power of 2: 2^1
    Banana = 1 << 2, // Power of 2: 2^2
    Milk = 1 << 3, // Power of 2: 2^3
    Watermelon = 1 << 4, // Power of 2: 2^4
    Donut = 1 << 5, // Power of 2: 2^5
    Coffee = 1 << 6, // Power of 2: 2^6
    PaddlePop = 1 << 7, // Power of 2: 2^7
    Bacon = 1 << 8, // Power of 2: 2^8
    Bread = 1 << 9, // Power of 2: 2^9
    Carrot = 1 << 10, // Power of 2: 2^10
    Sushi = 1 << 11, // Power of 2: 2^11
    Burger = 1 << 12, // Power of 2: 2^12
    HotSauce = 1 << 13, // Power of 2: 2^13
    Ramen = 1 << 14, // Power of 2: 2^14
    Pineapple = 1 << 15, // Power of 2: 2^15
    BubbleTea = 1 << 16, // Power of 2: 2^16
    Chips = 1 << 17, // Power of 2: 2^17
    Chocolate = 1 << 18, // Power of 2: 2^18
    Jelly = 1 << 19, // Power of 2: 2^19
    Grapes = 1 << 20, // Power of 2: 2^20
    SaltAndPepper = 1 << 21, // Power of 2: 2^21
}

public enum VictoryCondition
{
    Kills,
    Survival
}

public enum PlayerType
{
    Human,
    Bot
}

/// <summary>
/// Declaration order sets the underlying values 0 to 2. Reordering members changes stored or
/// serialized values.
/// </summary>
public enum MatchLength
{
    Short,
    Medium,
    Long
}

public enum HideAndSeekAttempts
{
    Few,
    Normal,
    Unlimited
}

public enum HideAndSeekTimeLimit
{
    Short,
    Medium,
    Long
}
