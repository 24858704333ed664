/*
 * Holds a shared, mutable frame rate of 60 that any code can read or change.
 */
using UnityEngine;

public class Constants
{
    public static int FrameRate = 60;
}
