/*
 * Singleton that plays short sound effects by clip name. Awake registers the first instance,
 * builds a name-to-clip dictionary from the inspector clips and sets the effect volume; later
 * instances remove their own component. Effects go through a pool of AudioSource components on
 * this object, which grows whenever every pooled source is busy. The named Play methods each pass
 * one fixed clip name into that path. Separate bgSound and effectSound fields back the volume
 * properties, PlayBgSound and PlayEffect, which also look clips up through LoadAudio.
 */
using System.Collections.Generic;
using System;
using UnityEngine;


public class SoundManager : MonoBehaviour
{
    public static SoundManager instance;
    public AudioListener audioListener;
    public AudioClip[] audioClips;

    public AudioSource audioSourcesBGM;
    //只需要一個背景音樂，所以不放在list裏面
    private const string SwapPage = "5個主頁面過版 （掃＋按）";
    private const string NormalButton = "訓練 ＆ 遊戲藍色按鈕";
    private const string BlockButton = "不作任何反應的按鈕";
    private const string OtherButton = "訓練＆遊戲藍色按鈕除外正面的按鈕";
    private const string PopUpAppear = "彈出窗口";
    private const string StartCompleteTraining = "本日第一次登入App動畫  & 完成本日訓練動畫";
    private const string BreakGem = "完成訓練動圖案分散成熟練度小寶石";
    private const string GemFillBar = "熟練度小寶石加入熟練度Bar";
    private const string FillBarStop = "熟練度Bar增加停止";
    private const string LevelChangeText = "等級數字變更";
    private const string InAppCompanyLogo = "公司標誌動畫";
    private const string LoadingPage = "加載頁面";
    private const string TrainingFinish = "完成本日訓練○";

    /// <summary>
    /// Maps clip name to clip. It is filled in Awake and by OnLoadedAssetBundleAllAsset, and both
    /// effect paths and the background path read from it.
    /// </summary>
    Dictionary<string, AudioClip> audioDic = new Dictionary<string, AudioClip>();
    List<AudioSource> audioSourcesEffect = new List<AudioSource>();
    public float sfxVolume;
    public float bmgVolume;

    AudioSource bgSound;
    AudioSource effectSound;

    bool isSoundActive { get { return sfxVolume > 0; } }

    protected void Awake()
    {
        if (instance == null)
        {
            instance = this;
            if (audioClips != null)
            {
                for (int i = 0; i < audioClips.Length; i++)
                {
                    // Dictionary.Add throws on a name already present, so two clips sharing a name
                    // end the loop with an exception.
                    audioDic.Add(audioClips[i].name, audioClips[i]);
                }
            }

            var value = PlayerPrefs.GetFloat("soundSFX", 0.35f);
            SetSoundSFX(0.35f);
        }
        else
        {
            // Destroy(this) removes only this component, not its GameObject, so the first instance
            // stays the one static manager.
            Destroy(this);
        }
    }

    /// <summary>
    /// Returns the first pooled source that is not playing. If all are busy, or the pool is empty,
    /// it adds a new AudioSource to this GameObject and keeps it, so the pool only grows.
    /// </summary>
    AudioSource GetFreeAudioSource()
    {
        AudioSource audioSource = null;
        for (int i = 0; i < audioSourcesEffect.Count; i++)
        {
            if (!audioSourcesEffect[i].isPlaying)
            {
                audioSource = audioSourcesEffect[i];
                break;
            }
        }

        if (audioSource == null)
        {
            audioSource = gameObject.AddComponent<AudioSource>();
            // Only a newly added source takes the current sfxVolume; sources already pooled keep
            // the level they were created with.
            audioSource.volume = sfxVolume;

            audioSourcesEffect.Add(audioSource);
        }

        return audioSource;
    }

    /// <summary>
    /// Returns null when sfxVolume is 0 or below, or when no clip has exactly this name. Otherwise
    /// it returns the source now playing the clip, which the caller can pass to StopSound.
    /// </summary>
    public AudioSource PlayOneShotSoundEffect(string clipName)
    {
        if (isSoundActive)
        {
            AudioSource resultAudioSource = null;
            AudioClip audioClip = null;
            if (audioDic.TryGetValue(clipName, out audioClip))
            {
                var audioSource = GetFreeAudioSource();
                audioSource.PlayOneShot(audioClip);
                resultAudioSource = audioSource;
            }

            return resultAudioSource;
        }

        return null;
    }

    /// <summary>
    /// Each named Play method passes one fixed clip name. The clip must be registered under exactly
    /// that name, or the call plays nothing and returns null.
    /// </summary>
    public AudioSource PlayPageSwap()
    {
        return PlayOneShotSoundEffect(SwapPage);
    }

    public AudioSource PlayNormalButtonClick()
    {
        return PlayOneShotSoundEffect(NormalButton);
    }

    public AudioSource PlayBlockButtonClick()
    {
        return PlayOneShotSoundEffect(BlockButton);
    }

    public AudioSource PlayOtherButtonClick()
    {
        return PlayOneShotSoundEffect(OtherButton);
    }

    public AudioSource PlayPopUpAppear()
    {
        return PlayOneShotSoundEffect(PopUpAppear);
    }

    public AudioSource PlayStartCompleteTraining()
    {
        return PlayOneShotSoundEffect(StartCompleteTraining);
    }

    public AudioSource PlayBreakGem()
    {
        return PlayOneShotSoundEffect(BreakGem);
    }

    public AudioSource PlayGemFillBar()
    {
        return PlayOneShotSoundEffect(GemFillBar);
    }

    public AudioSource PlayFillBarStop()
    {
        return PlayOneShotSoundEffect(FillBarStop);
    }

    public AudioSource PlayLevelChangeText()
    {
        return PlayOneShotSoundEffect(LevelChangeText);
    }

    public AudioSource PlayInAppCompanyLogo()
    {
        return PlayOneShotSoundEffect(InAppCompanyLogo);
    }

    public AudioSource PlayLoadingPage()
    {
        return PlayOneShotSoundEffect(LoadingPage);
    }

    public AudioSource PlayTrainingFinish()
    {
        return PlayOneShotSoundEffect(TrainingFinish);
    }

    /// <summary>
    /// Once stopped, the source reports isPlaying false, so GetFreeAudioSource can hand it out
    /// again for the next effect.
    /// </summary>
    public void StopSound(AudioSource audioSource)
    {
        audioSource.Stop();
        audioSource.clip = null;
    }

    public float BgVolume
    {
        get { return bgSound.volume; }
        set { bgSound.volume = value; }
    }
    public float EffectVolume
    {
        get { return effectSound.volume; }
        set { effectSound.volume = value; }
    }

    public void LoadAssetBundleAllAsset(System.Action onComplete)
    {
    }

    /// <summary>
    /// Adds every loaded object to the dictionary under its name. The cast throws for an object
    /// that is not an AudioClip, and Add throws for a name already present.
    /// </summary>
    void OnLoadedAssetBundleAllAsset(UnityEngine.Object[] objects)
    {

        for (int i = 0; i < objects.Length; i++)
        {
            audioDic.Add(objects[i].name, (AudioClip)objects[i]);
        }
    }

    /// <summary>
    /// Starts playback only when the requested name differs from the current clip's name, so asking
    /// again for the playing track does not restart it. An unknown name leaves the current clip as
    /// it was.
    /// </summary>
    public void PlayBgSound(string audioName)
    {
        string audioClipName;
        if (bgSound.clip == null)
            audioClipName = string.Empty;
        else
            audioClipName = bgSound.clip.name;
        if (!string.Equals(audioClipName, audioName))
        {
            AudioClip clip = LoadAudio(audioName);
            if (null != clip)
            {
                bgSound.clip = clip;
                bgSound.Play();
            }
        }
    }

    public void StopBgSound()
    {
        this.bgSound.Stop();
    }

    /// <summary>
    /// Unlike PlayOneShotSoundEffect, this ignores sfxVolume and always plays on the single
    /// effectSound source.
    /// </summary>
    public void PlayEffect(string audioName)
    {
        AudioClip audioClip = LoadAudio(audioName);
        effectSound.PlayOneShot(audioClip);
    }

    /// <summary>
    /// Returns the clip registered under the name, or null on a miss, since TryGetValue sets its
    /// out value to null when the key is absent.
    /// </summary>
    AudioClip LoadAudio(string name)
    {
        AudioClip audioClip = null;
        AudioClip objAudioClip = null;
        audioDic.TryGetValue(name, out objAudioClip);
        audioClip = objAudioClip;

        return audioClip;
    }

    /// <summary>
    /// Only affects sources added to the pool later and the isSoundActive check; a value of 0 or
    /// below silences every PlayOneShotSoundEffect call.
    /// </summary>
    public void SetSoundSFX(float sfxVolume)
    {
        this.sfxVolume = sfxVolume;
    }
}
