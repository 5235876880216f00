// The start: does the engine's part for GTLogoAndUpdater. Usage: Example [<root> [<apk>]]
// <root> holds Android/data/<package>/files (the data folder) and Android/obb/<package>; without it the
// device has no storage. <apk> is the game's package, whose assets/ are extracted on first run.
// Standard input: an empty line taps the dialog's button, "back" presses the back key, "ok" / "cancel"
// answer a native dialog.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using UnityEngine;

public static class Program
{
    public static int Main(string[] args)
    {
        UnityPlayerActivity activity = UnityPlayerActivity.myActivity;
        if (args.Length > 0)
        {
            Application.persistentDataPath = Path.GetFullPath(Path.Combine(args[0], "Android", "data", activity.getPackageName(), "files"));
            Directory.CreateDirectory(Application.persistentDataPath);
        }
        if (args.Length > 1)
        {
            Application.streamingAssetsPath = "jar:file://" + Path.GetFullPath(args[1]) + "!/assets";
        }

        BlockingCollection<string> input = new BlockingCollection<string>();
        Thread reader = new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                input.Add(line.Trim());
            }
        });
        reader.IsBackground = true;
        reader.Start();

        UpdaterScene scene = new UpdaterScene();
        while (Player.ended == null)
        {
            Player.Frame();
            foreach (string change in scene.Changes())
            {
                Console.WriteLine(change);
            }
            string command;
            while (input.TryTake(out command))
            {
                if (command == string.Empty)
                {
                    scene.Tap();
                }
                else if (command == "back")
                {
                    GTLogoAndUpdater.OnBackKeyDown();
                }
                else if (command == "ok" || command == "cancel")
                {
                    UnityPlayerActivity.myActivity.AnswerDialog(command == "ok");
                }
            }
            Thread.Sleep(1000 / 60);
        }
        Console.WriteLine("ended: " + Player.ended);
        return 0;
    }
}
