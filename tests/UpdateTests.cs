using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using UnityEngine;
using Xunit;

public class UpdateTests
{
    // Starts the update server stand-in on a folder of packages: each a version and its (name, text) entries.
    private static UpdateServer Serve(Run run, bool full, string programUrl, params string[][] packages)
    {
        // The folder lies under the run's own root, so the packages of one test never reach
        // another.
        string folder = Path.Combine(run.root, "packages");
        Directory.CreateDirectory(folder);
        foreach (string[] package in packages)
        {
            // Each package is one entry, package[1] being its name and package[2] its text. A
            // version such as 1.7.2_full gives the full zip that the server pairs with 1.7.2.
            Run.Zip(Path.Combine(folder, package[0] + ".zip"), new[] { package[1], package[2] });
        }
        return new UpdateServer(folder, full, programUrl);
    }

    private static string[] Calls(UpdateServer server, string name)
    {
        // The server's thread adds calls under this same lock.
        lock (server.calls)
        {
            // Calls are recorded as the script name followed by the query, so a prefix selects one
            // kind.
            return server.calls.Where(call => call.StartsWith(name)).ToArray();
        }
    }

    [Fact]
    public void AnErrorAnswerOrOneThatIsNotJsonOpensTheRetryDialog()
    {
        Run run = new Run("1.7.1.5");
        UpdateServer server = Serve(run, false, null);
        try
        {
            run.Until(() => run.DialogShown);
            Assert.Equal("Retry", run.scene.Text("Camera/update/dialog/label_button_beauty"));
        }
        finally
        {
            server.Stop();
        }

        int asked = 0;
        // A second listener on the same port answers every /def/ request with "<p>", which is not
        // JSON; asked counts the requests.
        HttpListener listener = new HttpListener();
        listener.Prefixes.Add("http://" + Hosts.updateServer + "/def/");
        listener.Start();
        new Thread(() =>
        {
            while (listener.IsListening)
            {
                try
                {
                    HttpListenerContext context = listener.GetContext();
                    Interlocked.Increment(ref asked);
                    context.Response.OutputStream.Write(new byte[] { (byte)'<', (byte)'p', (byte)'>' }, 0, 3);
                    context.Response.Close();
                }
                catch (Exception)
                {
                }
            }
        }).Start();
        try
        {
            // A valid version makes the request reach this listener.
            run = new Run("1.7.1");
            run.Until(() => run.DialogShown);
            Assert.Contains("Update Check Error", run.scene.Text("Camera/update/dialog/label_3"));
            Assert.True(run.scene.Tap());
            // The tap retries, so the dialog must reopen after a second request.
            run.Until(() => run.DialogShown && asked == 2);
        }
        finally
        {
            listener.Close();
        }
    }

    [Fact]
    public void WithoutAnUpdateTheGameIsEnteredAndTheActionsSentInOrder()
    {
        Run run = new Run("1.7.1");
        UpdateServer server = Serve(run, false, null);
        try
        {
            run.Until(() => Player.ended != null && Calls(server, "user_action").Length == 6);
            Assert.Equal("LoadLevel defenders", Player.ended);
            Assert.Equal("Already The Latest Version. Entering Game...", run.scene.Text("Camera/update/label_state"));
            string device = "device_id=" + UnityPlayerActivity.myActivity.deviceId;
            // UpdateCheckEnd reports NoUpdate because, with no packages and no program URL, the
            // server's update flag is false.
            Assert.Equal(new[] { "ExtractBegin&param=", "ExtractEnd&param=", "UpdateCheckBegin&param=", "UpdateCheckEnd&param=NoUpdate", "UpdateBegin&param=", "UpdateEnd&param=" }
                .Select(action => "user_action.php " + device + "&action=" + action), Calls(server, "user_action"));
        }
        finally
        {
            server.Stop();
        }
    }

    [Fact]
    public void ThePackagesAreDownloadedAndExtractedInVersionOrder()
    {
        Run run = new Run("1.7.1");
        // The packages are listed out of order, and both write db/x.txt. The file ends as 1.7.3
        // only if 1.7.2 is applied first.
        UpdateServer server = Serve(run, false, null, new[] { "1.7.3", "db/x.txt", "1.7.3" }, new[] { "1.7.2", "db/x.txt", "1.7.2" });
        try
        {
            run.Until(() => run.DialogShown);
            Assert.Contains("Resource Version:[fdaa38]1.7.3", run.scene.Text("Camera/update/dialog/label_1"));
            Assert.True(run.scene.Tap());
            run.Until(() => Player.ended != null && Calls(server, "user_action").Length == 6);

            Assert.Equal("LoadLevel defenders", Player.ended);
            Assert.StartsWith("You Have Downloaded", run.scene.Text("Camera/update/label_state"));
            Assert.Equal("1.7.3", File.ReadAllText(run.File("db/x.txt")));
            Assert.Equal("1.7.3", File.ReadAllText(run.File("res_version.txt")));
            // The downloaded zips are removed from the data folder once extracted.
            Assert.Empty(Directory.GetFiles(run.data, "*.zip"));
            // The fourth action, UpdateCheckEnd, carries a size ending in M instead of NoUpdate.
            Assert.EndsWith("M", Calls(server, "user_action")[3]);
            Assert.DoesNotContain("NoUpdate", Calls(server, "user_action")[3]);
        }
        finally
        {
            server.Stop();
        }
    }

    [Fact]
    public void APackageWhoseMd5DiffersOpensTheRetryDialogWhoseTapChecksAgain()
    {
        Run run = new Run("1.7.1");
        UpdateServer server = Serve(run, false, null, new[] { "1.7.2", "db/x.txt", "1.7.2" });
        try
        {
            run.Until(() => run.DialogShown);
            // Rewriting the zip after the answer leaves the checksum that was sent no longer
            // matching the download.
            File.WriteAllText(Path.Combine(run.root, "packages", "1.7.2.zip"), "changed after the answer");
            Assert.True(run.scene.Tap());
            run.Until(() => run.DialogShown);

            Assert.Contains("Downloading Error", run.scene.Text("Camera/update/dialog/label_3"));
            Assert.False(File.Exists(run.File("1.7.2.zip")));
            Assert.True(run.scene.Tap());
            // The second tap asks res_update again, giving two calls.
            run.Until(() => Calls(server, "res_update").Length == 2);
        }
        finally
        {
            server.Stop();
        }
    }

    [Fact]
    public void AFullUpdateDeletesThePaksAndDownloadsTheFullZips()
    {
        Run run = new Run("1.7.1");
        File.WriteAllText(run.File("old.pak"), "old");
        // 1.7.2_full.zip does not match the version pattern, so it is offered only as the full
        // file of 1.7.2.
        UpdateServer server = Serve(run, true, null, new[] { "1.7.2", "update.txt", "update" }, new[] { "1.7.2_full", "full.txt", "full" });
        try
        {
            run.Until(() => run.DialogShown);
            // The paks are already gone when the dialog opens, before any tap.
            Assert.False(File.Exists(run.File("old.pak")));
            Assert.True(run.scene.Tap());
            run.Until(() => Player.ended != null);

            Assert.Equal("full", File.ReadAllText(run.File("full.txt")));
            // A missing update.txt shows that only the full zip was used.
            Assert.False(File.Exists(run.File("update.txt")));
        }
        finally
        {
            server.Stop();
        }
    }

    [Fact]
    public void AProgramUpdateOpensItsUrl()
    {
        Run run = new Run("1.7.1");
        // A program URL alone makes the server answer that an update exists.
        UpdateServer server = Serve(run, false, "http://localhost/game.apk");
        try
        {
            run.Until(() => run.DialogShown);
            Assert.True(run.scene.Tap());
            run.Until(() => Player.openedURL != null);
            Assert.Equal("http://localhost/game.apk", Player.openedURL);
        }
        finally
        {
            server.Stop();
        }
    }

    [Fact]
    public void TheAppStoreBuildSendsTheIdfaAndStartsItsServices()
    {
        Run run = new Run("1.7.1");
        UpdateServer server = Serve(run, false, null);
        // These fields are static, so isAppstore is restored in finally. Clearing appId makes the
        // later assert prove that init ran during this test.
        ZSInterface.isAppstore = true;
        ZSTalkingData.appId = null;
        try
        {
            run.Until(() => Calls(server, "record_idfa").Length == 1);
            Assert.Equal("record_idfa.php device_id=" + UnityPlayerActivity.myActivity.deviceId + "&idfa=" + ZSInterface.getIosIDFA(), Calls(server, "record_idfa")[0]);
            Assert.NotNull(ZSTalkingData.appId);
            Assert.NotNull(GameObject.Find("GTAppListener").GetComponent<GTAppListener>());
        }
        finally
        {
            ZSInterface.isAppstore = false;
            server.Stop();
        }
    }

    [Fact]
    public void LeavingTheSceneAbortsTheDownload()
    {
        Run run = new Run("1.7.1");
        // 8 << 20 random bytes give about 11 MB of base64 text that compresses poorly, so the
        // download is still running when the level changes.
        byte[] big = new byte[8 << 20];
        new Random(1).NextBytes(big);
        UpdateServer server = Serve(run, false, null, new[] { "1.7.2", "big.bin", Convert.ToBase64String(big) });
        try
        {
            run.Until(() => run.DialogShown);
            Assert.True(run.scene.Tap());
            Player.Frame();
            // Loading another level leaves the updater's scene mid-download.
            Application.LoadLevel("other");
            Player.Frame();
            Thread.Sleep(1000);

            foreach (string field in new[] { "m_one_file_done", "m_error_download" })
            {
                // Both private flags stay false a second after leaving: the download neither
                // finished nor reported an error.
                Assert.False((bool)typeof(GTLogoAndUpdater).GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(run.scene.updater));
            }
        }
        finally
        {
            server.Stop();
        }
    }
}
