/*
 * Plays this object's Animation through a Fusion RPC, and also its AudioSource when playAudioToo
 * is set.
 */
using Fusion;
using UnityEngine;

public class RPCPlayMyAnimation : NetworkBehaviour
{
    [SerializeField] private bool playAudioToo;
    private Animation myAnim;
    private AudioSource mySource;
    
    void Awake()
    {
        myAnim = GetComponent<Animation>();
        // The AudioSource is fetched only here, so playAudioToo must not be switched on later.
        if(playAudioToo)
            mySource = GetComponent<AudioSource>();
    }
        
    [Rpc]
    public void RPCPlay(RpcInfo rpcInfo = default)
    {
        if (playAudioToo)
        {
            mySource.Play();
        }
        myAnim.Play();
    }
}
