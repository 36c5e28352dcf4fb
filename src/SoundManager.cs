/*
 * Singleton that plays clips by index. Awake adds one AudioSource per clip, and clip i plays on
 * source i, so different clips can overlap while replaying the same clip restarts it.
 */
using UnityEngine;

public class SoundManager : MonoBehaviour
{
    public AudioClip [] clips;
    AudioSource [] sources;
    
    public static SoundManager Instance;

    void Awake()
    {
        if (Instance)
            Destroy(gameObject);
        else
            Instance = this;

        for (int i = 0; i < clips.Length; i++)
        {
            gameObject.AddComponent(typeof(AudioSource));
        }

        sources = GetComponents<AudioSource>();
    }

    /// <summary>
    /// clip must be a valid index into both clips and sources.
    /// </summary>
    public void PlaySound(int clip)
    {
        sources[clip].clip = clips[clip];
        sources[clip].Play();
    }
}
