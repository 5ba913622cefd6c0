/*
 * Holds two shared static frame numbers that stay null until assigned.
 */
using UnityEngine;

public class SwitchManager : MonoBehaviour
{
    public static int? plantUpdateFrame;
    public static int? plantCellUpdateFrame;
}
