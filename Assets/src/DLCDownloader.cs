using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// The downloaded trajectories: every *.traj file in folder, by file name.
/// </summary>
public class DLCDownloader : MonoBehaviour
{
    [SerializeField]
    private string folder;

    public Dictionary<string, TextAsset> Trajectories { get; private set; }

    private void Awake()
    {
        Trajectories = new Dictionary<string, TextAsset>();

        foreach (var path in Directory.GetFiles(folder, "*.traj"))
        {
            var asset = new TextAsset(File.ReadAllBytes(path));
            asset.name = Path.GetFileNameWithoutExtension(path);
            Trajectories[Path.GetFileName(path)] = asset;
        }
    }
}
