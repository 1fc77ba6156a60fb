/*
 * Plays a set of tracks in lockstep, one child AudioSource with a low-pass filter per clip, and
 * mixes them from per-track volumes plus the mute, duck and focus state. Each setter only stores
 * its state and calls UpdateMixer, which recomputes every source's volume and cutoff from scratch.
 * Mute is loaded from a MutePersister when one exists and saved back to it. While playing,
 * SyncTracks realigns every track to the first once a second.
 */
using UnityEngine;

public class MusicMixer : MonoBehaviour
{

    /// <summary>
    /// A cutoff at the top of human hearing, so the filter has no audible effect.
    /// </summary>
    private static float CUTOFF_MAX = 22000f;

    public bool playOnStart;
    public AudioClip[] tracks;

    /// <summary>
    /// Used as a divisor for tracks that are not focused. At 2 they play at half their volume.
    /// </summary>
    public float focusedVolume = 2f;
    public float focusedCutoff = 1000f;
    private int focusedIndex = -1;
    
    public bool muted;

    private bool ready;
    private bool playing;
    private AudioSource[] audioSources;
    private AudioLowPassFilter[] audioLPF;
    private float[] volumes;
    private bool ducked;

    private MutePersister mutePersister;

    private void Awake() {
        volumes = new float[tracks.Length];
        audioSources = new AudioSource[tracks.Length];
        audioLPF = new AudioLowPassFilter[tracks.Length];
        for (int i = 0; i < tracks.Length; i++) {
            volumes[i] = 1f;
            // Each track gets its own object, so each filter acts on one source only.
            GameObject songObject = new GameObject();
            songObject.transform.SetParent(transform);

            audioSources[i] = (AudioSource) songObject.AddComponent(typeof(AudioSource));
            audioSources[i].playOnAwake = false;
            audioSources[i].volume = volumes[i];
            audioSources[i].clip = tracks[i];
            
            audioLPF[i] = (AudioLowPassFilter) songObject.AddComponent(typeof(AudioLowPassFilter));
            audioLPF[i].cutoffFrequency = CUTOFF_MAX;
        }
        mutePersister = FindObjectOfType<MutePersister>();
        if (mutePersister != null) {
            if (mutePersister.Get()) {
                Mute();
            } else {
                Unmute();
            }
        }
        // Applies the starting state even when there is no persister.
        UpdateMixer();

        ready = true;

        if (playOnStart) {
            Play();
        }

        // First sync after 1 s, then every second.
        InvokeRepeating("SyncTracks", 1f, 1f);
    }

    public bool IsReady() {
        return ready;
    }

    public void Play() {
        if (!playing) {
            playing = true;
            foreach (AudioSource source in audioSources) {
                source.Play();
            }
            SyncTracks();
        }
    }

    public void Duck() {
        ducked = true;
        UpdateMixer();
    }

    public void Unduck() {
        ducked = false;
        UpdateMixer();
    }

    public void Stop() {
        if (playing) {
            playing = false;
            foreach (AudioSource source in audioSources) {
                source.Stop();
            }
        }
    }

    public bool IsPlaying() {
        return playing;
    }

    public void SetTrackVolume(int trackIndex, float volume) {
        // Indices beyond the track count are ignored.
        if (volumes.Length > trackIndex) {
            volumes[trackIndex] = volume;
            UpdateMixer();
        }
    }

    public void SetTrackVolume(int trackIndex, int membersCount, int membersTotal) {
        // The float cast avoids integer division, so 2 of 3 gives 0.667 instead of 0.
        float volume = (float)membersCount / membersTotal;
        SetTrackVolume(trackIndex, volume);
    }

    public float GetTrackVolume(int trackIndex) {
        return volumes[trackIndex];
    }

    public void Focus(int trackIndex) {
        focusedIndex = trackIndex;
        UpdateMixer();
    }

    public void FocusClear() {
        // -1 means no track is focused.
        Focus(-1);
    }

    public int GetFocusedIndex() {
        return focusedIndex;
    }

    public void Mute() {
        muted = true;
        if (mutePersister != null) {
            mutePersister.Set(true);
        }
        UpdateMixer();
    }

    public bool IsMuted() {
        return muted;
    }

    public void Unmute() {
        muted = false;
        if (mutePersister != null) {
            mutePersister.Set(false);
        }
        UpdateMixer();
    }

    private void UpdateMixer() {
        for (int i = 0; i < tracks.Length; i++) {
            if (muted) {
                // Mute sets only the volume and leaves the cutoff as it was.
                audioSources[i].volume = 0f;
            } else {
                float volume = volumes[i];
                float lpf = CUTOFF_MAX;
                if (ducked) {
                    // Ducking muffles every track through the focus cutoff and lowers it to 0.75 of
                    // its volume; it takes priority over focus.
                    volume = volume * 0.75f;
                    lpf = focusedCutoff;
                } else if (focusedIndex > -1 && i != focusedIndex) {
                    // With focus on another track, a volume of 1 drops to 0.5 behind a 1000 Hz
                    // cutoff, while the focused track stays unfiltered.
                    volume = volume / focusedVolume;
                    lpf = focusedCutoff;
                }
                audioSources[i].volume = volume;
                audioLPF[i].cutoffFrequency = lpf;
            }
        }
    }

    private void SyncTracks() {
        if (playing && tracks.Length > 0) {
            for (int i = 1; i < audioSources.Length; i++) {
                int deltaSamples = audioSources[0].timeSamples - audioSources[i].timeSamples;
                // Logs only large drift but corrects any mismatch.
                if (Mathf.Abs(deltaSamples) > 100) {
                    Debug.Log("Track #" + i + " is off by " + deltaSamples);
                }
                if (deltaSamples != 0) {
                    // Snaps the track to the first one's sample position.
                    audioSources[i].timeSamples = audioSources[0].timeSamples;
                }
            }
        }
    }

}
