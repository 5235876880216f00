// Runs GTLogoAndUpdater in the example's scene, one test at a time: the engine's state is static.
using System;
using System.IO;
using System.IO.Compression;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class Run
{
    public readonly string root = Path.Combine(Path.GetTempPath(), "updater-test-" + Guid.NewGuid().ToString("N"));
    public readonly string data;
    public readonly UpdaterScene scene;

    // resVersion: what res_version.txt holds, or null for none; storage false: the device has none.
    public Run(string resVersion, bool storage = true)
    {
        Player.Reset();
        data = Path.Combine(root, "Android", "data", UnityPlayerActivity.myActivity.getPackageName(), "files");
        Directory.CreateDirectory(data);
        if (resVersion != null)
        {
            System.IO.File.WriteAllText(File("res_version.txt"), resVersion);
        }
        Application.persistentDataPath = storage ? data : string.Empty;
        scene = new UpdaterScene();
    }

    public string File(string name)
    {
        return Path.Combine(data, name);
    }

    // A zip of (name, text) pairs; a name ending in '/' is a folder.
    public static void Zip(string path, params string[][] entries)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        using (ZipArchive zip = ZipFile.Open(path, ZipArchiveMode.Create))
        {
            foreach (string[] entry in entries)
            {
                using (StreamWriter writer = new StreamWriter(zip.CreateEntry(entry[0]).Open()))
                {
                    writer.Write(entry[1]);
                }
            }
        }
    }

    public bool DialogShown { get { return scene.Find("Camera/update/dialog").activeInHierarchy; } }

    // Runs frames until the condition holds; fails after ten seconds.
    public void Until(Func<bool> condition)
    {
        DateTime end = DateTime.Now.AddSeconds(10);
        while (!condition())
        {
            Assert.True(DateTime.Now < end, "timed out");
            Player.Frame();
            System.Threading.Thread.Sleep(1);
        }
    }
}
