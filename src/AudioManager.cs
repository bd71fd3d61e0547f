/*
 * Plays background music and sound effects through two audio sources, exposed to other scripts via
 * a static Instance set in Awake. Music is one clip at a time on MusicSource, chosen by index and
 * restarted from the start. Effects go through FXSource with PlayOneShot, so several can overlap
 * without interrupting the music.
 */
using UnityEngine;

public class AudioManager : MonoBehaviour
{
    /// <summary>
    /// Holds whichever AudioManager ran Awake last; reads before any Awake return null.
    /// </summary>
    private static AudioManager instance;

    public AudioSource MusicSource;
    public AudioSource FXSource;

    public AudioClip forest;
    public AudioClip winshop;
    public AudioClip button;
    public AudioClip p_attack;
    public AudioClip h_attack;
    public AudioClip h_death;
    public AudioClip s_death;
    public AudioClip p_hit;
    public AudioClip dash;
    public AudioClip PauseToggle;
    public AudioClip StealthEnter;
    public AudioClip StealthExit;

    /// <summary>
    /// Last index passed to PlayTrack(int), stored even when it matches no clip.
    /// </summary>
    public int TrackIndex;

    public static AudioManager Instance
    {
        get
        {
            return instance;
        }
    }

    void Awake()
    {
        instance = this;
    }

    private void Start()
    {
        MusicSource.clip = forest;
    }

    public void PlayTrack(int index)
    {
        TrackIndex = index;
        // Only 0 and 1 choose a clip; any other index leaves the current clip, which is still
        // restarted below.
        if( index == 0)
        {
            MusicSource.clip = forest;
        }
        else if(index==1)
        {
            MusicSource.clip = winshop;
        }
        // Stopping first makes the track restart from the beginning even if it was already
        // playing.
        StopTrack();
        PlayTrack();
    }

    public void PlayTrack()
    {
        MusicSource.Play();
    }

    public void ToggleTrack()
    {
        if(MusicSource.isPlaying)
        {
            MusicSource.Pause();
        }
        else
        {
            MusicSource.UnPause();
        }
    }

    public void StopTrack()
    {
        MusicSource.Stop();
    }

    public void ButtonClickSFX()
    {
        FXSource.PlayOneShot(button);
    }

    public void PlayerAttackFX()
    {
        FXSource.PlayOneShot(p_attack);
    }

    public void HunterAttackFX()
    {
        FXSource.PlayOneShot(h_attack);
    }

    public void PlayHunterDeathFX()
    {
        FXSource.PlayOneShot(h_death);
    }

    public void PlaySheepDeathFX()
    {
        FXSource.PlayOneShot(s_death);
    }

    public void PlayDashFX()
    {
        FXSource.PlayOneShot(dash);
    }

    public void PlayPauseToggle()
    {
        FXSource.PlayOneShot(PauseToggle);
    }

    public void PlayEnterStealthFX()
    {
        FXSource.PlayOneShot(StealthEnter);
    }

    public void PlayExitStealthFX()
    {
        FXSource.PlayOneShot(StealthExit);
    }

    public void PlayerHitFX()
    {
        FXSource.PlayOneShot(p_hit);
    }
}
