// Stand-in for the avatar loader package the skins download through: loads an avatar by URL over a few frames and gives back its model (not available from a registry).
using System;
using System.Collections;
using System.IO;
using Stubs;
using UnityEngine;

public static class AvatarLoader
{
    const int Frames = 20;

    /// <summary>
    /// Loads the avatar at url over a few frames, reporting progress up to 1, then gives back its model: the humanoid
    /// rig, named after the URL's last segment without its extension.
    /// </summary>
    public static IEnumerator Load(string url, Action<float> onProgress, Action<GameObject> onCompleted)
    {
        for (int frame = 1; frame <= Frames; frame++)
        {
            yield return null;
            onProgress(frame / (float)Frames);
        }
        onCompleted(Host.AvatarRig(Path.GetFileNameWithoutExtension(url)));
    }
}
