/*
 * Plays a random clip from sounds, in Awake or on each RandomIt call. It uses this object's
 * AudioSource when none is assigned.
 */
using UnityEngine;

public class RandomSoundPlayer2000 : MonoBehaviour
{
    [SerializeField] private AudioSource mySource;
    [SerializeField] bool playOnAwake = true;
    public AudioClip[] sounds;
    [SerializeField] private bool randomizePitch;

    void Awake()
    {
        if (mySource == null) 
        {
            mySource = GetComponent<AudioSource>();
        }

        if (playOnAwake)
        {
            RandomIt();
        }
    }

    public void RandomIt()
    {
        // The integer Range excludes its max, so each index of sounds can be picked.
        mySource.clip = sounds[Random.Range(0, sounds.Length)];
        if (randomizePitch) 
        {
            mySource.pitch = Random.Range(0.75f, 1.5f);
        }
        mySource.Play();
    }
}
