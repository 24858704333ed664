/*
 * Serializable pair of volume levels for sound effects and background music.
 */
using UnityEngine;

[System.Serializable]
public class GameAudioSettings
{
    public float sfxVolume;
    public float bgmVolume;

}
