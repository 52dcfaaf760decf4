// Stand-in for the MasterAudio plug-in (a sound device): the volumes, and each sound played written
// to the console with the volume it plays at.
using System;
using System.Globalization;
using UnityEngine;

public class MasterAudio : MonoBehaviour
{
    public static float PlaylistMasterVolume { get; set; } = 1f;

    public static float MasterVolumeLevel { get; set; } = 1f;

    public static void PlaySoundAndForget(string name)
    {
        Play(name, "");
    }

    public static void PlaySound3DAtVector3AndForget(string name, Vector3 position)
    {
        Play(name, " at " + position);
    }

    public static void PlaySound3DAtTransformAndForget(string name, Transform transform)
    {
        Play(name, transform == null ? "" : " at " + transform.position);
    }

    static void Play(string name, string where)
    {
        Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "[sound] {0}{1} volume {2:0.##}", name, where, MasterVolumeLevel));
    }
}
