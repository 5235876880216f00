/*
 * Checks what the updater does to the data folder at start. It clears data left by an older
 * resource version and copies the APK's assets into the folder, or it unpacks the main expansion
 * file when no paks are there. An entry that cannot be inflated ends in the unzip error dialog.
 * Each test builds a Run over a fresh temporary folder, writes its archives with Run.Zip and runs
 * frames until the dialog opens. No update server is started here, so the version check ends in
 * the Update Check Error dialog.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class ExtractionTests
{
    [Fact]
    public void AnOlderVersionIsClearedAndTheApkAssetsExtracted()
    {
        // 1.6.0 is older than the 1.7.1 the folder is expected to hold afterwards, so the existing
        // files count as stale.
        Run run = new Run("1.6.0");
        File.WriteAllText(run.File("old.pak"), "stale");
        Directory.CreateDirectory(run.File("db"));
        File.WriteAllText(run.File("db/stale.db"), "stale");
        string apk = Path.Combine(run.root, "game.apk");
        // The entries give a 100000-character file, a nested folder, the bin and InterAssetBundles
        // folders that the asserts below expect to be left out, and a file outside assets.
        Run.Zip(apk, new[] { "assets/db/", "" }, new[] { "assets/db/a.db", new string('a', 100000) }, new[] { "assets/ui/sub/b.txt", "b" },
            new[] { "assets/bin/c.dll", "c" }, new[] { "assets/InterAssetBundles/Android/d", "d" }, new[] { "AndroidManifest.xml", "m" });
        Application.streamingAssetsPath = "jar:file://" + apk + "!/assets";

        run.Until(() => run.DialogShown);

        Assert.Equal(new string('a', 100000), File.ReadAllText(run.File("db/a.db")));
        Assert.Equal("b", File.ReadAllText(run.File("ui/sub/b.txt")));
        Assert.False(File.Exists(run.File("old.pak")) || File.Exists(run.File("db/stale.db")));
        Assert.False(Directory.Exists(run.File("bin")) || Directory.Exists(run.File("InterAssetBundles")));
        // The version file is rewritten to 1.7.1, the program version that StartTests reads as
        // 1007001.
        Assert.Equal("1.7.1", File.ReadAllText(run.File("res_version.txt")));
        Assert.Equal("100%", run.scene.Text("Camera/update/progress/label_ver_progress"));
        Assert.Contains("Update Check Error", run.scene.Text("Camera/update/dialog/label_3"));
    }

    [Fact]
    public void WithoutPaksTheMainObbIsExtracted()
    {
        Run run = new Run("1.7.1");
        Run.Zip(Path.Combine(run.root, "Android/obb/com.example.game/main.3.com.example.game.obb"),
            new[] { "res.pak", "pak" }, new[] { "video/", "" }, new[] { "video/intro.txt", "intro" });

        run.Until(() => run.DialogShown);

        Assert.Equal("pak", File.ReadAllText(run.File("res.pak")));
        Assert.Equal("intro", File.ReadAllText(run.File("video/intro.txt")));
        Assert.False(File.Exists(run.File("1.7.0.zip")));

        // a first install whose expansion file brings the current res_version.txt keeps its paks
        Run fresh = new Run(null);
        // With no res_version.txt, the archive's own res_version.txt of 1.7.1 must keep res.pak
        // from being cleared.
        Run.Zip(Path.Combine(fresh.root, "Android/obb/com.example.game/main.3.com.example.game.obb"),
            new[] { "res.pak", "pak" }, new[] { "res_version.txt", "1.7.1" });

        fresh.Until(() => fresh.DialogShown);

        Assert.Equal("pak", File.ReadAllText(fresh.File("res.pak")));
    }

    [Fact]
    public void AnEntryThatCannotBeInflatedShowsTheUnzipErrorAndTheTapQuits()
    {
        Run run = new Run("1.7.1");
        string obb = Path.Combine(run.root, "Android/obb/com.example.game/main.3.com.example.game.obb");
        Run.Zip(obb, new[] { "res.pak", new string('p', 1000) });
        byte[] bytes = File.ReadAllBytes(obb);
        // A local zip header is 30 fixed bytes followed by the name and the extra field, whose
        // lengths sit at offsets 26 and 28. With the 7-byte name "res.pak" and no extra field, the
        // compressed data starts at 37.
        bytes[30 + bytes[26] + bytes[28]] = 0x07;   // the first deflate block gets the reserved type
        File.WriteAllBytes(obb, bytes);

        run.Until(() => run.DialogShown);
        Assert.Equal("Run Out Of Memory. Cannot Unzip The File", run.scene.Text("Camera/update/dialog/label_3"));
        Assert.True(run.scene.Tap());
        // Player.ended records how the player was ended; a tap here quits instead of retrying.
        Assert.Equal("Quit", Player.ended);
    }
}
