/*
 * Static counters and times shared by all the game pages, e.g. the target pages increment
 * `_nHitCount` and `_nMissCount` directly.
 */
using UnityEngine;

public class PlayerData
{
    public static int _nHitCount;
    public static int _nLimitCanCount;
    public static int _nShootCount;
    public static int _nLimitShootCount;
    public static int _nTimerCount;
    public static int _nScore;
    public static int _nMissCount;
    public static int _nTouchCount;

    public static int _nLimiteTimerCount = 10000;

    public static float _fMinTime;
    public static float _fSecTime;

    public static System.DateTime dateTime;
    public static System.DateTime HitTime;
    public static System.DateTime StartTime;
    public static System.TimeSpan timeSpan;

    /// <summary>
    /// Clears only hit, timer, shoot, score and miss counts; the limits, touch count and times keep
    /// their values.
    /// </summary>
    public static void ResetPlayerData()
    {
        _nHitCount = 0;
        _nTimerCount = 0;
        _nShootCount = 0;
        _nScore = 0;
        _nMissCount = 0;
    }

}
