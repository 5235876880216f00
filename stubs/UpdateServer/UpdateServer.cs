// Stand-in for the game's servers, on this machine at the port of Hosts.updateServer:
// - the update server: /def/res_update.php answers from a folder of <version>.zip packages (with an optional
//   <version>_full.zip each) those newer than the version asked, and /packages/ serves them;
// - the background server: record_idfa.php and user_action.php.
// Each call but the downloads is printed as it comes.
// Usage: UpdateServer <packages folder> [--full] [--program <url>]
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using LitJson;

public class UpdateServer
{
    private static readonly Regex s_version = new Regex(@"^\d+\.\d+\.\d+$");
    private readonly HttpListener m_listener = new HttpListener();
    private readonly string m_folder;
    private readonly bool m_full;
    private readonly string m_program_url;
    public readonly List<string> calls = new List<string>();   // the calls printed, in the order they came

    public UpdateServer(string folder, bool full, string programUrl)
    {
        m_folder = folder;
        m_full = full;
        m_program_url = programUrl;
        m_listener.Prefixes.Add("http://localhost:" + new Uri("http://" + Hosts.updateServer).Port + "/");
        m_listener.Start();
        new Thread(Serve) { IsBackground = true }.Start();
    }

    public static void Main(string[] args)
    {
        int program = Array.IndexOf(args, "--program");
        new UpdateServer(args[0], Array.IndexOf(args, "--full") > 0, program > 0 ? args[program + 1] : null);
        Console.WriteLine("listening at " + Hosts.updateServer);
        Thread.Sleep(Timeout.Infinite);
    }

    public void Stop()
    {
        m_listener.Close();
    }

    private void Serve()
    {
        while (m_listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = m_listener.GetContext();
            }
            catch (Exception)
            {
                return;
            }
            try
            {
                Answer(context);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
            }
            context.Response.Close();
        }
    }

    private void Answer(HttpListenerContext context)
    {
        string path = context.Request.Url.AbsolutePath;
        string name = Path.GetFileName(path);
        byte[] body = new byte[0];
        if (path.StartsWith("/packages/") && File.Exists(Path.Combine(m_folder, name)))
        {
            body = File.ReadAllBytes(Path.Combine(m_folder, name));
        }
        else if (path == "/def/res_update.php" || name == "record_idfa.php" || name == "user_action.php")
        {
            string call = name + " " + context.Request.Url.Query.TrimStart('?');
            lock (calls)
            {
                calls.Add(call);
            }
            Console.WriteLine(call);
            if (path == "/def/res_update.php")
            {
                body = Encoding.UTF8.GetBytes(ResUpdate(context.Request));
            }
        }
        else
        {
            context.Response.StatusCode = 404;
            return;
        }
        context.Response.ContentLength64 = body.Length;
        context.Response.OutputStream.Write(body, 0, body.Length);
    }

    private string ResUpdate(HttpListenerRequest request)
    {
        JsonData answer = new JsonData();
        string version = request.QueryString["version"] ?? string.Empty;
        if (!s_version.IsMatch(version))
        {
            answer["result"] = 1;
            answer["error"] = "version is not major.minor.patch: " + version;
            return answer.ToJson();
        }
        JsonData packages = new JsonData();
        packages.SetJsonType(JsonType.Object);
        foreach (string file in Directory.GetFiles(m_folder, "*.zip"))
        {
            string packageVersion = Path.GetFileNameWithoutExtension(file);
            if (s_version.IsMatch(packageVersion) && Compare(packageVersion, version) > 0)
            {
                string full = Path.Combine(m_folder, packageVersion + "_full.zip");
                JsonData package = new JsonData();
                package["version"] = packageVersion;
                Describe(package, "update", file, request);
                Describe(package, "full", File.Exists(full) ? full : file, request);
                packages[packageVersion] = package;
            }
        }
        answer["result"] = 0;
        answer["update"] = packages.Count > 0 || m_program_url != null;
        answer["update_full"] = m_full;
        answer["update_program"] = m_program_url != null;
        answer["url_program"] = m_program_url ?? string.Empty;
        answer["update_packages"] = packages;
        return answer.ToJson();
    }

    private static void Describe(JsonData package, string kind, string file, HttpListenerRequest request)
    {
        package["url_" + kind] = "http://" + request.Url.Authority + "/packages/" + Path.GetFileName(file);
        package["md5_" + kind] = GTLogoAndUpdater.GetMD5(File.ReadAllBytes(file));
        package["size_" + kind] = (int)new FileInfo(file).Length;
    }

    private static int Compare(string a, string b)
    {
        return GTLogoAndUpdater.ConvertVersion(a).CompareTo(GTLogoAndUpdater.ConvertVersion(b));
    }
}
