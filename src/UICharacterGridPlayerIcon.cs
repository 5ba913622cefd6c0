/*
 * Lays icons out in rows of three: the position is (-50, 50) plus half of 100 × (index % 3, -2 ×
 * row). Index 4 gives (0, -50).
 */
using UnityEngine;

public class UICharacterGridPlayerIcon : UIPlayerIcon
{
    Vector2 cellSize = new Vector2(100f, 100f);

    public void SetPositionByIndex(UICharacterGridCell targetCell, int index)
    {
        Vector2 offset = new Vector2(-cellSize.x, cellSize.y) * (0.5f);
        
        Vector2 multiplier = new Vector2(index % 3, -Mathf.Floor(index / 3) * 2f);

        SetAnchoredPosition(offset + Vector2.Scale(cellSize, multiplier) * 0.5f);
    }
}
