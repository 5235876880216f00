/*
 * Runs the game's startup sequence. It loads localization text and shared fonts, unpacks bundled
 * resources from the installed package or an expansion file into the external resource folder,
 * asks an update server which resource packages are newer, downloads and unpacks them one by one,
 * and then loads the main scene. Coroutines started from Start do the file and network work, while
 * Update polls boolean flags to move from step to step. The current resource version is kept in
 * the static m_res_version, read by ReadResVersion, written by WriteResVersion after each
 * extraction, and sent to the server. Zip archives are read through native calls that need
 * MallocUnZipBuffer before OpenZipArchive and CloseZipArchive before FreeUnZipBuffer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.IO;
using System.Text;
using System.Threading;
using System.Security.Cryptography;
using UnityEngine;



using Ionic;

/// <summary>
/// Start looks up children under Camera/logo and Camera/update by fixed paths. A missing child
/// makes transform.Find return null, and the following .gameObject or GetComponent call then
/// throws.
/// </summary>
public class GTLogoAndUpdater : MonoBehaviour {

    /// <summary>
    /// Pak file names exposed to other code. Within this class, paks are only deleted through the
    /// *.pak search pattern in deleteBigRes.
    /// </summary>
    public static readonly string s_DbHideName = "UI.PAK";
    public static readonly string s_DbHideName_English = "UI_English.PAK";
    
    public static readonly string s_LuaHideName = "activities.lua.txt";

    /// <summary>
    /// Compared against the stored resource version in ReadResVersion. An older stored version
    /// forces the bundled resources to be extracted again.
    /// </summary>
    public static readonly string program_version = "1.7.1";
    /// <summary>
    /// Static, so GetResVersion and GetResVersionString keep working from other classes. It starts
    /// as the program version and is replaced by ReadResVersion, then by each successful package
    /// extraction.
    /// </summary>
    static string m_res_version = program_version;

    /// <summary>
    /// -1 means no data yet. OnFileWrite sets m_file_size and m_file_size_wrote, and UpdateFileSize
    /// resets both to -1 after using them, so a -1 means no new report since the last frame.
    /// </summary>
    private int
        m_downloading_index = -1,
        m_downloading_size = -1,
        m_file_size = -1,
        m_file_size_wrote = -1,
        m_file_begin_size = -1;
    /// <summary>
    /// Start time of the current speed sample. It is paired with m_file_begin_size, the byte count
    /// at that moment.
    /// </summary>
    private float m_file_begin_time = -1.0f;

    /// <summary>
    /// Both are copied from Language and Hosts when the class is first used. RequestVersion puts
    /// them in the version request URL.
    /// </summary>
    static string channel = Language.channel;
    static string host = Hosts.updateServer;
    /// <summary>
    /// m_need_extract_internal_res is set by ReadResVersion when no version is stored or the stored
    /// one is older than the program. m_need_full_res comes from the server reply and selects the
    /// full package fields over the incremental ones.
    /// </summary>
    private bool
        m_need_extract_internal_res = false,
        m_need_full_res = false;
    
    /// <summary>
    /// Set by deleteBigRes whenever it removes resources.
    /// </summary>
    public static bool isFirstDownload = false;

    /// <summary>
    /// Returns a fixed identifier that RequestVersion sends as the server parameter.
    /// </summary>
    private string getUpdateServer()
    {
        return "GongCe170";
    }
    /// <summary>
    /// Its path without the leading "Assets/" is hashed by GetMD5 to form the file name of the font
    /// asset bundle.
    /// </summary>
    public static readonly string shared_fonts_path = "Assets/Defenders/Res Internal/shared fonts.prefab";
    public static readonly string Localization_path = "text/Localization/Localization";

    /// <summary>
    /// Folders and files under the external path that deleteBigRes(true) removes before the bundled
    /// resources are extracted again.
    /// </summary>
    private static readonly string[] s_ResDirs = new string[] { "db", "text", "ui", "video" };
    private static readonly string[] s_ResFiles = new string[] { "DEF_DATA", "res_version.txt", "Ixnevia3D.dll"};

    GameObject
        m_panel_logo,
        m_panel_update;
    UITexture m_logo_cover, m_update_cover;
    UILabel
        m_update_label,

        m_dialog_label_title,
        m_dialog_label_size,
        m_dialog_label_netstate,
        m_dialog_label_one_text,
        m_dialog_label_button;

    /// <summary>
    /// Native zip helpers. A session runs MallocUnZipBuffer, OpenZipArchive, moves the cursor, runs
    /// BeginUnCompress / UnCompress / EndUnCompress for each entry, then CloseZipArchive and
    /// FreeUnZipBuffer. The early-exit paths below release these resources in that reverse order.
    /// </summary>
    private const string LIBNAME = "sqlite_unity_plugin";
    /// <summary>
    /// Both extraction routines ask for a 2 MB buffer and give up when this returns false.
    /// </summary>
    [DllImport(LIBNAME, CallingConvention = CallingConvention.Cdecl)]
    private static extern bool MallocUnZipBuffer(int size);

    [DllImport(LIBNAME, CallingConvention = CallingConvention.Cdecl)]
    private static extern void FreeUnZipBuffer();

    [DllImport(LIBNAME, CallingConvention = CallingConvention.Cdecl)]
    private static extern IntPtr OpenZipArchive([MarshalAs(UnmanagedType.LPStr)] string path);

    [DllImport(LIBNAME, CallingConvention = CallingConvention.Cdecl)]
    private static extern IntPtr CloseZipArchive(IntPtr content);

    [DllImport(LIBNAME, CallingConvention = CallingConvention.Cdecl)]
    private static extern bool GotoFirstFileInZipArchive(IntPtr content);

    /// <summary>
    /// Moves the cursor to the next entry. The scanning loops stop when it returns false.
    /// </summary>
    [DllImport(LIBNAME, CallingConvention = CallingConvention.Cdecl)]
    private static extern bool GotoNextFileInZipArchive(IntPtr content);

    /// <summary>
    /// Jumps back to an entry using the number and position that GetCurrentFileInfoInZipArchive
    /// reported during the scan.
    /// </summary>
    [DllImport(LIBNAME, CallingConvention = CallingConvention.Cdecl)]
    private static extern bool GotoFilePosInZipArchive(IntPtr content, int ufileNum, int ufilePos);

    /// <summary>
    /// Fills in a pointer to the entry name (read with PtrToStringAnsi), its size, and its number
    /// and position in the archive.
    /// </summary>
    [DllImport(LIBNAME, CallingConvention = CallingConvention.Cdecl)]
    private static extern bool GetCurrentFileInfoInZipArchive(IntPtr content,ref IntPtr path, ref ulong size,ref ulong ufileNum,ref ulong ufilePos);

    [DllImport(LIBNAME, CallingConvention = CallingConvention.Cdecl)]
    private static extern bool IsCurrentFileNameStartWith(IntPtr content, [MarshalAs(UnmanagedType.LPStr)]string str);

    [DllImport(LIBNAME, CallingConvention = CallingConvention.Cdecl)]
    private static extern bool BeginUnCompress(IntPtr content, [MarshalAs(UnmanagedType.LPStr)] string path);

    /// <summary>
    /// Called repeatedly for the current entry. 0 ends the entry, -1 is handled as running out of
    /// memory, and positive values are added to the byte count that drives progress.
    /// </summary>
    [DllImport(LIBNAME, CallingConvention = CallingConvention.Cdecl)]
    private static extern int UnCompress(IntPtr content);

    [DllImport(LIBNAME, CallingConvention = CallingConvention.Cdecl)]
    private static extern bool EndUnCompress(IntPtr content);

    /// <summary>
    /// Hashes the bytes and writes each hash byte as two lowercase hex digits, giving a
    /// 32-character string; a byte 0x0a becomes "0a". It is used to turn asset paths into asset
    /// bundle file names.
    /// </summary>
    public static string GetMD5(byte[] src)
    {
        MD5 md5 = MD5.Create();
        byte[] hashed = md5.ComputeHash(src);

        // Releases the hash object's resources once the digest has been taken.
        md5.Clear();

        StringBuilder sb = new StringBuilder();
        for (int i = 0; i < hashed.Length; i++)
        {
            sb.Append(hashed[i].ToString("x2"));
        }

        return sb.ToString();
    }

    /// <summary>
    /// Sends the device id and ZSInterface.getIosIDFA as query parameters in a GET request. The
    /// response is awaited but not read. Start runs this only when ZSInterface.isAppstore is true.
    /// </summary>
    private IEnumerator sendIDFAToServer()
    {
        string url = String.Format("http://{0}/master/duoluotaitanGM/tmp_process/record_idfa.php?device_id={1}&idfa={2}", Hosts.backGroundServer, GetDeviceID(), ZSInterface.getIosIDFA());

        WWW re = new WWW(url);
        yield return re;
    }
    /// <summary>
    /// Calls the activity's GetDeviceID method through JNI.
    /// </summary>
    public static string GetDeviceID()
    {
        AndroidJavaObject ob = GetAndroidActivity();
        return ob.Call<string>("GetDeviceID");
    }


    /// <summary>
    /// Loads the shared-fonts bundle from the internal bundle folder into holder, since a coroutine
    /// cannot return a value. On a load error, holder.assetBundle is set to null and the error is
    /// logged.
    /// </summary>
    private IEnumerator loadFontAssetBundleAsyn(AssetBundleHolder holder)
    {
        string path = shared_fonts_path.Substring("Assets/".Length);

        // The name is the MD5 of "Defenders/Res Internal/shared fonts.prefab", placed under
        // GetDataPath()/InterAssetBundles/<platform folder>/.
        string md5 = GetMD5(Encoding.UTF8.GetBytes(path));
        string name = GTResourceManagerBase.GetDataPath() + "/InterAssetBundles/" + GTResourceManagerBase.GetPlatformFolderForAssetBundles(Application.platform) + "/" + md5;
        WWW www = new WWW(name);
        yield return www;
        if (string.IsNullOrEmpty(www.error))
        {
            holder.assetBundle = www.assetBundle;
        }
        else
        {
            holder.assetBundle = null;
            GTDebug.LogError(www.error);
        }
    }

    /// <summary>
    /// Static, so the font bundle is loaded at most once per process and reused if Start runs
    /// again.
    /// </summary>
    public static UnityEngine.AssetBundle m_FontAssetBundle = null;

    public static UnityEngine.AssetBundle m_LocalAssetBundle = null;

    /// <summary>
    /// Index 0 holds the normal font and index 1 the "beauty" font, filled by Start from the bundle
    /// or from fonts already on the scene labels. It is null when neither source yields a font.
    /// </summary>
    public static UnityEngine.Object[] m_ShareFonts = null;

    void showBanner()
    {
    }

    void onBannerLoaded()
    { }

    void onBannerClick()
    {
    }

    /// <summary>
    /// Coroutine order: initialise the platform bridge, read the resource version, load
    /// localization, check the external path, wire the UI, apply fonts, optionally unpack the
    /// expansion file, then start playLogoCg. Each yield pauses only this sequence, while Update
    /// keeps running.
    /// </summary>
    IEnumerator Start()
    {
        // Runs before the isAppstore checks below and before any request that reads ZSInterface
        // values.
        ZSInterface.init(GetAndroidActivity());

        // Reading the version here also decides m_need_extract_internal_res, which
        // OnUpdateFadeInDone uses later.
        m_res_version = ReadResVersion();

        GTDebug.LogError("GTLogoAndUpdater Start");

        if( ZSInterface.isAppstore)
        {
            StartCoroutine(sendIDFAToServer());
        }

        // Keeps the screen on while extraction and downloads run.
        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        if (m_ShowIad)
        {
            showBanner();
        }

        // Localization is first looked up in Resources and only falls back to the hashed asset
        // bundle when it is not there.
        UnityEngine.Object locaOb = UnityEngine.Resources.Load(Localization_path);
        if (locaOb == null)
        {
            if (m_LocalAssetBundle==null)
            {
                AssetBundleHolder Holder = new AssetBundleHolder();
                yield return StartCoroutine(loadLocalAssetBundleAsyn(Holder));
                m_LocalAssetBundle = Holder.assetBundle;
            }
            if (m_LocalAssetBundle != null)
            {
                // The text asset is taken before Unload(false), which frees the bundle but leaves
                // objects already loaded from it usable.
                locaOb = m_LocalAssetBundle.mainAsset;
                if ( m_LocalAssetBundle!=null )
                {
                    m_LocalAssetBundle.Unload(false);
                    m_LocalAssetBundle = null;
                }
            }
            else
            {
                GTDebug.LogError("m_LocalAssetBundle == null");
            }
        }
        // The asset has to be a TextAsset for Localization.LoadCSV. Other types and a null result
        // are only logged, and startup continues without localization.
        if (locaOb != null)
        {
            TextAsset lan = locaOb as TextAsset ;
            if (lan != null)
            {
                Localization.LoadCSV(lan);
                Localization.language = Language.languageName;
            }
            else
            {
                GTDebug.LogError("GTLogoAndUpdater::getLocalizationObjFail!!Type is not TextAsset!!!");
            }
        }
        else
        {
            GTDebug.LogError("GTLogoAndUpdater::getLocalizationObjFail!!");
        }

        // ZSTalkingData is initialised only when the nation is China and the build is an App Store
        // build.
        if (Language.nation == Language.Nation.China && ZSInterface.isAppstore)
        {
            ZSTalkingData.init("YOUR_TALKINGDATA_APP_ID", "AppStore");
        }

        if(ZSInterface.isAppstore)
        {
            GTAppListener.create();
        }

        // With no external resource path nothing can be extracted. A native dialog is opened whose
        // listener exits on any button, and Start ends here.
        if (string.IsNullOrEmpty(GTResourceManagerBase.GetExtPath()))
        {
            GetAndroidActivity().Call("OpenDialog", "", "检测不到SD卡，请确保安装与设置正确后重新进入游戏。", new PathErrorDialogClickListener());
            yield break;
        }
        Application.targetFrameRate = 60;

        m_panel_logo = transform.Find("Camera/logo").gameObject;
        m_logo_cover = transform.Find("Camera/logo/cover").GetComponent<UITexture>();
        m_panel_update = transform.Find("Camera/update").gameObject;
        m_update_cover = transform.Find("Camera/update/cover").GetComponent<UITexture>();

        m_update_label = transform.Find("Camera/update/label_state").GetComponent<UILabel>();

        // UpdateFileSize returns early until this lock exists, so Update can run every frame
        // before Start reaches this point.
        m_lock = new object();

        m_update_label.text = "Checking Version Information...";
        m_dialog_label_button = transform.Find("Camera/update/dialog/label_button_beauty").GetComponent<UILabel>();
        m_dialog_label_title = transform.Find("Camera/update/dialog/label_0").GetComponent<UILabel>();
        m_dialog_label_size = transform.Find("Camera/update/dialog/label_1").GetComponent<UILabel>();
        m_dialog_label_netstate = transform.Find("Camera/update/dialog/label_2").GetComponent<UILabel>();
        m_dialog_label_one_text = transform.Find("Camera/update/dialog/label_3").GetComponent<UILabel>();
        m_dialog = transform.Find("Camera/update/dialog").gameObject;
        m_dialog_button = transform.Find("Camera/update/dialog/button").GetComponent<UITexture>();
        m_progress = transform.Find("Camera/update/progress").gameObject;
        m_progress_texture = transform.Find("Camera/update/progress/progress").GetComponent<UITexture>();
        // The full width of the progress bar, kept as the reference that UpdateProgress scales
        // down.
        proWidth = m_progress_texture.width;
        m_progress_poly = transform.Find("Camera/update/progress/poly").GetComponent<UITexture>();
        m_progress_label = transform.Find("Camera/update/progress/label_ver_progress").GetComponent<UILabel>();
        m_label_ver_self = transform.Find("Camera/update/progress/label_ver_0").GetComponent<UILabel>();
        m_label_ver_server = transform.Find("Camera/update/progress/label_ver_1").GetComponent<UILabel>();

        // Three frames for the progress indicator, with the frame index and timestamp stored
        // alongside them.
        m_poly_frames = new Texture2D[3];
        m_poly_frames[0] = Resources.Load<Texture2D>("ui/update/poly");
        m_poly_frames[1] = Resources.Load<Texture2D>("ui/update/poly_2");
        m_poly_frames[2] = Resources.Load<Texture2D>("ui/update/poly_3");
        m_poly_frame = 0;
        m_poly_update_time = Time.realtimeSinceStartup;

        m_dialog_label_title.text = "[ffedd1]There Is An Update Package. Download It?？[-]";
        // Only the no-network case changes the label here. The Wifi and Mobile texts are set when
        // the update dialog is shown in Update.
        switch (GetNetState())
        {
            case NetState.Wifi: break;
            case NetState.Mobile: break;
            case NetState.None: m_dialog_label_netstate.text = string.Empty; break;
        }

        // A 2x2 opaque black texture used as the logo cover.
        Texture2D black = new Texture2D(2,2,TextureFormat.ARGB32, false);
        Color c = new Color(0,0,0,1);
        black.SetPixels(new Color[]{c,c,c,c});
        black.Apply();

        {
            m_logo_cover.mainTexture = black;
        }

        m_res_version = ReadResVersion();

        // If the bundle loads, its main GameObject's SharedObjects list supplies the fonts. Labels
        // whose GameObject name contains "beauty" get index 1 (or index 0 if index 1 is missing or
        // null), and all other labels get index 0.
        if (m_FontAssetBundle == null)
        {
            AssetBundleHolder ho = new AssetBundleHolder();
            yield return StartCoroutine(loadFontAssetBundleAsyn(ho));
            m_FontAssetBundle = ho.assetBundle;
        }
        if (m_FontAssetBundle != null)
        {
            UnityEngine.Object ob = m_FontAssetBundle.mainAsset;
            GameObject fontHolderObj = ob as GameObject;
            if (fontHolderObj != null)
            {
                SharedObjects fontHolder = fontHolderObj.GetComponent<SharedObjects>();
                m_ShareFonts = fontHolder.objects;

                Font normalFont = m_ShareFonts[0] as Font;
                Font beautyFont = normalFont;
                if (m_ShareFonts.Length > 1 && m_ShareFonts[1] != null)
                {
                    beautyFont = m_ShareFonts[1] as Font;
                }
                UILabel[] sceneLabels = gameObject.GetComponentsInChildren<UILabel>(true);
                for (int i = 0; i != sceneLabels.Length; i++)
                {
                    UILabel la = sceneLabels[i];
                    if (la.gameObject.name.Contains("beauty"))
                    {
                        la.trueTypeFont = beautyFont;
                    }
                    else
                    {
                        la.trueTypeFont = normalFont;
                    }
                }
            }
        }
        else
        {
            // With no bundle, fonts are collected from the scene itself. The first non-beauty
            // label with a font fills [0], the first beauty label with a font fills [1], and the
            // loop stops once both are set.
            m_ShareFonts = new UnityEngine.Object[2];

            UILabel[] sceneLabels = gameObject.GetComponentsInChildren<UILabel>(true);
            for (int i = 0; i != sceneLabels.Length; i++)
            {
                UILabel la = sceneLabels[i];
                if (la.gameObject.name.Contains("beauty"))
                {
                    if (m_ShareFonts[1] == null)
                    {
                        m_ShareFonts[1] = la.trueTypeFont;
                        if (m_ShareFonts[1] != null && m_ShareFonts[0] != null)
                        {
                            break;
                        }
                    }
                }
                else
                {
                    if (m_ShareFonts[0] == null)
                    {
                        m_ShareFonts[0] = la.trueTypeFont;
                        if (m_ShareFonts[1] != null && m_ShareFonts[0] != null)
                        {
                            break;
                        }
                    }
                }

            }
            // A single found font fills both slots; for example, only beauty labels using font F
            // give [F, F]. If none is found, m_ShareFonts is set to null.
            if (m_ShareFonts[0] == null && m_ShareFonts[1] == null)
            {
                m_ShareFonts = null;
            }
            else if (m_ShareFonts[0] == null && m_ShareFonts[1] != null)
            {
                m_ShareFonts[0] = m_ShareFonts[1];
            }
            else if (m_ShareFonts[1] == null && m_ShareFonts[0] != null)
            {
                m_ShareFonts[1] = m_ShareFonts[0];
            }
        }

        // The package name locates the expansion-file folder.
        AndroidJavaObject jo = GetAndroidActivity();
        string packageName = jo.Call<string>("getPackageName");
        GTDebug.LogError("GTLogoAndUpdater packageName = " + packageName);


        string path = Application.persistentDataPath;
        // The folder is three levels above persistentDataPath, then obb/<package name>. The
        // expansion file is copied to 1.7.0.zip inside persistentDataPath before extraction.
        string obbpath = Application.persistentDataPath + @"/../../../obb/" + packageName;
        string targetPath = path + @"/1.7.0.zip";


        if (path != null && Directory.Exists(path))
        {
            GTDebug.LogError("1GTResourceManager:path1=" + path);
            // Only when persistentDataPath has no top-level .pak file is the expansion file
            // unpacked.
            string[] paks = Directory.GetFiles(path, "*.pak", SearchOption.TopDirectoryOnly);
            if (paks.Length < 1)
            {
                GTDebug.LogError("1GTResourceManager:path1.Length=");

                if (obbpath != null && Directory.Exists(obbpath))
                {
                    string[] obbpaths = Directory.GetFiles(obbpath, "*.obb", SearchOption.TopDirectoryOnly);

                    m_panel_logo.SetActive(true);
                    m_logo_cover.gameObject.SetActive(false);
                    m_progress.SetActive(true);
                    m_panel_update.SetActive(true);
                    UpdateLabel("Decompressing Data... Don't spend flow ");

                    string trueobbPath = null;

                    // Keeps the last file whose path contains "main" and the obb folder, and turns
                    // backslashes into forward slashes.
                    for (int i = 0; i < obbpaths.Length; i++)
                    {
                        if (obbpaths[i].Contains("main") && obbpaths[i].Contains(obbpath))
                        {
                            trueobbPath = obbpaths[i].Replace('\\', '/');
                        }
                    }
                    if (trueobbPath != null && File.Exists(trueobbPath))
                    {
                        UpdateProgress(0);
                        // Yields a frame so the 0% progress and the label can render before the
                        // blocking File.Copy.
                        yield return 0;
                        File.Copy(trueobbPath, targetPath, true);
                    }

                    yield return 0;

                    // Unpacks the copied archive into the external path, then deletes the copy.
                    yield return StartCoroutine(ExtractResPackage(targetPath));

                    File.Delete(targetPath);

                    // The resources now come from the expansion file, so OnUpdateFadeInDone skips
                    // extraction from the installed package and requests the version directly.
                    m_need_extract_internal_res = false;
                    m_res_version = ReadResVersion();
                  
                }
                else
                {
                    GTDebug.LogError("2GTResourceManager:path1.Length=");
                }
            }
            else
            {

                    GTDebug.LogError("1GTResourceManager:path1.Length=");
               
            }


           
           
        }

        // Not awaited, so Start ends while playLogoCg moves on to the update phase.
        StartCoroutine(playLogoCg());
    }

    /// <summary>
    /// Same lookup as the font bundle, but the hash is of
    /// "Defenders/Resources/text/Localization/Localization.txt".
    /// </summary>
    private IEnumerator loadLocalAssetBundleAsyn(AssetBundleHolder holder)
    {
        string p = "Assets/Defenders/Resources/" + Localization_path + ".txt";
        string path = p.Substring("Assets/".Length);

        string md5 = GetMD5(Encoding.UTF8.GetBytes(path));
        string name = GTResourceManagerBase.GetDataPath() + "/InterAssetBundles/" + GTResourceManagerBase.GetPlatformFolderForAssetBundles(Application.platform) + "/" + md5;
        WWW www = new WWW(name);
        yield return www;
        if (string.IsNullOrEmpty(www.error))
        {
            holder.assetBundle = www.assetBundle;
        }
        else
        {
            holder.assetBundle = null;
            GTDebug.LogError( " holder.assetBundle = null .www.error = " + www.error);
        }
    }



    /// <summary>
    /// Sets the resolution, waits two frames, hides the update cover, then starts extraction or the
    /// version request through OnUpdateFadeInDone and shows the update panel.
    /// </summary>
    IEnumerator playLogoCg()
    {
        
           setScreenResolution();
           yield return new WaitForEndOfFrame();
           
            yield return new WaitForEndOfFrame();
            m_update_cover.gameObject.SetActive(false);
            OnUpdateFadeInDone();

            OnShowUpdate();
    }

    void UpdateLabel( string text )
    {
        m_update_label.text = text;
    }

    // version string format: major.minor.patch
    public static int ConvertVersion(string ver)
    {
        // Each part is weighted by 1000, so "1.7.1" becomes 1*1000000 + 7*1000 + 1 = 1007001.
        // Ordering holds only while minor and patch stay below 1000. Fewer than three parts throws
        // IndexOutOfRangeException, and a non-numeric part throws FormatException.
        string[] vers = ver.Split('.');
        return Convert.ToInt32(vers[0]) * 1000 * 1000 + Convert.ToInt32(vers[1]) * 1000 + Convert.ToInt32(vers[2]);
    }

    /// <summary>
    /// Numeric form of the current resource version, for comparisons elsewhere.
    /// </summary>
    public static int GetResVersion()
    {
        return ConvertVersion(m_res_version);
    }

    public static string GetResVersionString()
    {
        return m_res_version;
    }

    public static int GetProgramVersion()
    {
        return ConvertVersion(program_version);
    }

    /// <summary>
    /// Because the PlayerPrefs key is deleted just before the HasKey check, the version is read
    /// from res_version.txt under the external path. A missing or empty file marks the bundled
    /// resources for extraction and keeps the current m_res_version.
    /// </summary>
    string ReadResVersion()
    {
        string res = null;
        string resVersionpath = GTResourceManagerBase.GetExtPath() + "/res_version.txt";

        PlayerPrefs.DeleteKey("res_versiontxt");
        if (PlayerPrefs.HasKey("res_versiontxt"))
        {
            res = PlayerPrefs.GetString("res_versiontxt");
        }else if (File.Exists(resVersionpath))
        {
            res = File.ReadAllText(resVersionpath);
        }

        if (string.IsNullOrEmpty(res))
        {
            PlayerPrefs.SetInt("ResVersion", 0);
            m_need_extract_internal_res = true;
            res = m_res_version;
        }
        else
        {
            // A stored version older than the program version triggers extraction again. For
            // example, "1.6.9" (1006009) is below 1007001, so the file is deleted and
            // program_version is returned. An equal or newer version is kept as it is.
            if( ConvertVersion(res) < ConvertVersion(program_version) )
            {
                File.Delete(resVersionpath);
                m_need_extract_internal_res = true;
                PlayerPrefs.SetInt("ResVersion", 0);
                res = program_version;
            }
        }

        // Reset on every read and set again only by the server reply in RequestVersion.
        m_need_full_res = false;

        return res;
    }

    /// <summary>
    /// Writes the version to both the file and PlayerPrefs, so the next ReadResVersion sees
    /// completed work and skips extraction.
    /// </summary>
    void WriteResVersion(string version)
    {
        string resVersionpath = GTResourceManagerBase.GetExtPath() + "/res_version.txt";
        File.WriteAllText(resVersionpath, version);
        PlayerPrefs.SetString("res_versiontxt", version);
    }


        /// <summary>
        /// Lets a coroutine hand back the bundle it loaded.
        /// </summary>
        public class AssetBundleHolder
        {
            public UnityEngine.AssetBundle assetBundle;
        }

        /// <summary>
        /// Number and position let the second pass seek straight back to an entry found in the
        /// first pass.
        /// </summary>
        private class ZipFileData
        {
            public int filenum;
            public int filepos;
            public string filename;
        }

        /// <summary>
        /// Both paths are normalised with GetFullPath, and the base gets one trailing separator so
        /// "/ext" does not match "/extra/x". For example, base "/ext" and path "/ext/../etc/x"
        /// resolve to "/etc/x", which gives false. An empty base means the current directory, and
        /// the comparison is ordinal, so case matters.
        /// </summary>
        private static bool IsInsideFolder(string baseDir, string path)
        {
            string baseFull = Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir).TrimEnd('/', '\\') + Path.DirectorySeparatorChar;
            string full = Path.GetFullPath(path);
            return full.StartsWith(baseFull, StringComparison.Ordinal);
        }

        /// <summary>
        /// Seconds spent in the last extraction from the installed package.
        /// </summary>
        public static float ExtractFilesTime = 0.0f;
        /// <summary>
        /// Unpacks the resources bundled inside the installed package into the external path. A
        /// first pass collects matching entries and their total size, and a second pass extracts
        /// them with throttled progress. On success it writes the version and sets m_to_request so
        /// that Update starts the version check.
        /// </summary>
        IEnumerator ExtractFilesFromAPK()
        {
            string output_dir = GTResourceManagerBase.GetExtPath();

            yield return 0;

            {
                ExtractFilesTime = 0.0f;
                float time = Time.realtimeSinceStartup;

                const string root = "assets";
                string asset_inter_assetbundle_filter = root + "/InterAssetBundles";
                string asset_bin_filter = root + "/bin";

                string path = Application.streamingAssetsPath;
                path = path.Substring("jar:file://".Length, path.Length - "jar:file://".Length);
                string apk = path.Substring(0, path.Length - "!/assets".Length);
                int unZipBufflen = 1024 * 1024 * 2;
                if( !MallocUnZipBuffer( unZipBufflen ) )
                {
                    UnityEngine.Debug.LogError("can't malloc memery");
                    yield break;
                }
                IntPtr zip = OpenZipArchive(apk);
                if (zip == IntPtr.Zero)
                {
                    UnityEngine.Debug.LogError(string.Format("open zip archive : {0} failed!", apk));
                    FreeUnZipBuffer();
                    yield break;
                }

                if (!GotoFirstFileInZipArchive(zip))
                {
                    UnityEngine.Debug.LogError("goto first file failed!");
                    CloseZipArchive(zip);
                    FreeUnZipBuffer();
                    yield break;
                }

                // The frame rate is raised while unpacking and the old value is restored after
                // CloseZipArchive.
                int targetFrameRate = Application.targetFrameRate;
                Application.targetFrameRate = 120;

                ulong filenum = 0;
                ulong filepos = 0;
                ulong extraSize = 0;
                ulong extraSizeAll = 0;
                IntPtr filepath = IntPtr.Zero;

                
                List<ZipFileData> filelist = new List<ZipFileData>();
                int count = 0;
                
                {
                    bool findnext = true;
                    while (findnext)
                    {
                        // Takes entries under "assets" except those under assets/bin and
                        // assets/InterAssetBundles.
                        if (!IsCurrentFileNameStartWith(zip, asset_bin_filter) 
                            && !IsCurrentFileNameStartWith(zip, asset_inter_assetbundle_filter) 
                        && IsCurrentFileNameStartWith( zip , root ))
                        {
                            if (GetCurrentFileInfoInZipArchive(zip, ref filepath, ref extraSize, ref filenum,ref filepos))
                            {
                                count++;
                                extraSizeAll += extraSize;
                                ZipFileData data = new ZipFileData();
                                data.filename = Marshal.PtrToStringAnsi(filepath);
                                data.filenum = (int)filenum;
                                data.filepos = (int)filepos;
                                filelist.Add(data);
                            }
                        }
                        findnext =GotoNextFileInZipArchive(zip);
                    }
                    // extraSize was reused as a per-entry out value during the scan. Resetting it
                    // lets it count bytes written in the extraction pass.
                    extraSize = 0;
                }

                {
                    float updateTime = Time.realtimeSinceStartup;
                    foreach( var item in filelist )
                    {
                        if (GotoFilePosInZipArchive(zip, item.filenum, item.filepos))
                        {
                            // The leading "assets" is removed, so "assets/db/a.pak" goes to
                            // <ext>/db/a.pak.
                            string output = string.Format("{0}{1}", output_dir, item.filename.Substring(root.Length));
                            if (!IsInsideFolder(output_dir, output))
                            {
                                GTDebug.LogError("skip zip entry outside output dir: " + item.filename);
                                continue;
                            }
                            {
                                // Creates the parent folder so BeginUnCompress can create the
                                // file.
                                FileInfo fi = new FileInfo(output);
                                if (!fi.Directory.Exists)
                                {
                                    fi.Directory.Create();
                                }
                            }
                            if (BeginUnCompress(zip, output ) ) 
                            {
                                int extra = UnCompress(zip);
                                if (extra == -1)
                                {
                                    // nomore_memory makes the dialog button quit the application.
                                    // The endless yield below keeps this coroutine parked until
                                    // then.
                                    nomore_memory = true;
                                    m_dialog_label_title.gameObject.SetActive(false);
                                    m_dialog_label_size.gameObject.SetActive(false);
                                    m_dialog_label_netstate.gameObject.SetActive(false);
                                    m_dialog_label_one_text.text = "Run Out Of Memory. Cannot Unzip The File";
                                    m_dialog_label_one_text.gameObject.SetActive(true);
                                    m_dialog_label_button.text = "ok";
                                    m_dialog.SetActive(true);
                                    EndUnCompress(zip);
                                    while (true)
                                    {
                                        yield return 0;
                                    }
                                }
                                while( extra != 0 ) 
                                {
                                    if (extra > 0)
                                    {
                                        extraSize += (ulong)extra;
                                    }
                                    extra = UnCompress(zip);
                                    if (extra == -1)
                                    {
                                        nomore_memory = true;
                                        m_dialog_label_title.gameObject.SetActive(false);
                                        m_dialog_label_size.gameObject.SetActive(false);
                                        m_dialog_label_netstate.gameObject.SetActive(false);
                                        m_dialog_label_one_text.text = "Run Out Of Memory. Cannot Unzip The File";
                                        m_dialog_label_one_text.gameObject.SetActive(true);
                                        m_dialog_label_button.text = "ok";
                                        m_dialog.SetActive(true);
                                        EndUnCompress(zip);
                                        while (true)
                                        {
                                            yield return 0;
                                        }
                                    }

                                    // Progress is pushed and a frame yielded at most every
                                    // m_update_delay (0.3 s). In between, decompression runs
                                    // without yielding. For example, 50 MB written of 200 MB gives
                                    // 25.
                                    if ((Time.realtimeSinceStartup - updateTime) >= m_update_delay)
                                    {
                                        updateTime = Time.realtimeSinceStartup;
                                        UpdateProgress((int)((extraSize / (float)extraSizeAll) * 100f));
                                        yield return 0;
                                    }
                                    
                                    
                                }
                                EndUnCompress(zip);
                            }
                        }
                    }
                }

                CloseZipArchive(zip);
                FreeUnZipBuffer();

                Application.targetFrameRate = targetFrameRate;

                ExtractFilesTime = Time.realtimeSinceStartup - time;

                GTDebug.LogError("uncompress cost："+ ExtractFilesTime);
                // Recording the version marks extraction as done for the next launch.
                WriteResVersion(m_res_version);
            }

            yield return 0;

            // Hands control back to Update, which starts RequestVersion.
            m_to_request = true;
            UpdateProgress(100);
            UpdateLabel(string.Empty);


            ExtractFilesTime = Time.time - ExtractFilesTime;
            UserActionUploader.uploadAction(UserActionUploader.Action.ExtractEnd);

        }

        /// <summary>
        /// Same two-pass extraction as ExtractFilesFromAPK, but for every entry of the archive at
        /// path, written to &lt;ext&gt;/&lt;entry name&gt;. It leaves version bookkeeping and the
        /// next step to its callers.
        /// </summary>
        IEnumerator ExtractResFromCPlus(string path)
        {
            string output_dir = GTResourceManagerBase.GetExtPath();

            int unZipBufflen = 1024 * 1024 * 2;
            if (!MallocUnZipBuffer(unZipBufflen))
            {
                UnityEngine.Debug.LogError("can't malloc memery");
                yield break;
            }
            IntPtr zip = OpenZipArchive(path);
            if (zip == IntPtr.Zero)
            {
                UnityEngine.Debug.LogError(string.Format("open zip archive : {0} failed!", path));
                FreeUnZipBuffer();
                yield break;
            }

            if (!GotoFirstFileInZipArchive(zip))
            {
                UnityEngine.Debug.LogError("goto first file failed!");
                CloseZipArchive(zip);
                FreeUnZipBuffer();
                yield break;
            }

            UpdateLabel("Decompressing Data... Don't spend flow");

            int targetFrameRate = Application.targetFrameRate;
            Application.targetFrameRate = 120;

            ulong filenum = 0;
            ulong filepos = 0;
            ulong extraSize = 0;
            ulong extraSizeAll = 0;
            IntPtr filepath = IntPtr.Zero;


            List<ZipFileData> filelist = new List<ZipFileData>();
            int count = 0;

            {
                bool findnext = true;
                while (findnext)
                {
                    
                    {
                        if (GetCurrentFileInfoInZipArchive(zip, ref filepath, ref extraSize, ref filenum, ref filepos))
                        {
                            count++;
                            extraSizeAll += extraSize;
                            ZipFileData data = new ZipFileData();
                            data.filename = Marshal.PtrToStringAnsi(filepath);
                            data.filenum = (int)filenum;
                            data.filepos = (int)filepos;
                            filelist.Add(data);
                        }
                    }
                    findnext = GotoNextFileInZipArchive(zip);
                }
                extraSize = 0;
            }

            {
                float updateTime = Time.realtimeSinceStartup;
                foreach (var item in filelist)
                {
                    if (GotoFilePosInZipArchive(zip, item.filenum, item.filepos))
                    {
                        // Entries whose resolved path leaves the external folder are skipped and
                        // logged.
                        string output = string.Format("{0}/{1}", output_dir, item.filename);
                        if (!IsInsideFolder(output_dir, output))
                        {
                            GTDebug.LogError("skip zip entry outside output dir: " + item.filename);
                            continue;
                        }
                        Debug.LogError("output=" + output);
                        {
                            FileInfo fi = new FileInfo(output);
                            if (!fi.Directory.Exists)
                            {
                                fi.Directory.Create();
                            }
                        }
                        if (BeginUnCompress(zip, output))
                        {
                            int extra = UnCompress(zip);
                            if (extra == -1)
                            {
                                nomore_memory = true;
                                m_dialog_label_title.gameObject.SetActive(false);
                                m_dialog_label_size.gameObject.SetActive(false);
                                m_dialog_label_netstate.gameObject.SetActive(false);
                                m_dialog_label_one_text.text = "Run Out Of Memory. Cannot Unzip The File";
                                m_dialog_label_one_text.gameObject.SetActive(true);
                                m_dialog_label_button.text = "ok";
                                m_dialog.SetActive(true);
                                EndUnCompress(zip);
                                while (true)
                                {
                                    yield return 0;
                                }
                            }
                            while (extra != 0)
                            {
                                if (extra > 0)
                                {
                                    extraSize += (ulong)extra;
                                }
                                extra = UnCompress(zip);
                                if (extra == -1)
                                {
                                    nomore_memory = true;
                                    m_dialog_label_title.gameObject.SetActive(false);
                                    m_dialog_label_size.gameObject.SetActive(false);
                                    m_dialog_label_netstate.gameObject.SetActive(false);
                                    m_dialog_label_one_text.text = "Run Out Of Memory. Cannot Unzip The File";
                                    m_dialog_label_one_text.gameObject.SetActive(true);
                                    m_dialog_label_button.text = "ok";
                                    m_dialog.SetActive(true);
                                    EndUnCompress(zip);
                                    while (true)
                                    {
                                        yield return 0;
                                    }
                                }
                                if ((Time.realtimeSinceStartup - updateTime) >= m_update_delay)
                                {
                                    updateTime = Time.realtimeSinceStartup;
                                    UpdateProgress((int)((extraSize / (float)extraSizeAll) * 100f));
                                    yield return 0;
                                }
                            }
                            EndUnCompress(zip);
                        }
                    }
                }
            }

            CloseZipArchive(zip);
            FreeUnZipBuffer();

            Application.targetFrameRate = targetFrameRate;
        }
    
    

        /// <summary>
        /// Waits one frame, then runs the extraction to completion, so callers can yield on it.
        /// </summary>
        public IEnumerator ExtractResPackage(string path)
        {
            yield return 0;

           
                yield return StartCoroutine(ExtractResFromCPlus(path));
            
        }

        /// <summary>
        /// Blocking GET with a 2 second timeout. On success it returns the body and leaves error
        /// null; on any exception it returns an empty string with the exception text in error.
        /// </summary>
        public static string HttpGet(String Url, out string error)
        {
            string returnStr;
            error = null;
            try
            {
                System.Net.HttpWebRequest request = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(Url);
                request.Method = "GET";
                request.ContentType = "text/html;charset=UTF-8";
                request.Timeout = 2000;
                System.Net.HttpWebResponse response = (System.Net.HttpWebResponse)request.GetResponse();
                Stream myResponseStream = response.GetResponseStream();
                StreamReader myStreamReader = new StreamReader(myResponseStream, Encoding.GetEncoding("utf-8"));
                string retString = myStreamReader.ReadToEnd();
                myStreamReader.Close();
                myResponseStream.Close();
                returnStr = retString;
            }
            catch (Exception e)
            {
                returnStr = string.Empty;
                error = e.ToString();
            }

            return returnStr;
        }

        /// <summary>
        /// Asks the update server which packages lead from m_res_version to the latest version. It
        /// sets m_error on a request error or a nonzero result, and opens a retry dialog with
        /// m_RetryJson when the reply is not valid JSON. Otherwise it fills m_update,
        /// m_update_program, m_packages and m_size_total, then sets m_to_download.
        /// </summary>
        IEnumerator RequestVersion()
        {
            UserActionUploader.uploadAction(UserActionUploader.Action.UpdateCheckBegin);

            string actionSize = "NoUpdate";

            string updatefull;
            if (m_need_full_res)
            {
                updatefull = "1";
            }
            else
            {
                updatefull = "0";
            }
            string platform = "Android";
            string server = getUpdateServer();
            // The query carries the current resource version, the fixed platform, the channel, the
            // server identifier, the full-package flag ("1" or "0") and the game channel name.
            string url = "http://" + host + "/def/res_update.php?version=" + m_res_version + "&platform=" + platform + "&channel=" + channel + "&server=" + server + "&updatefull=" + updatefull+"&gamechannel="+ZSInterface.channelName;
            GTDebug.Log(url);
            WWW www = new WWW(url);
            yield return www;

            string error = www.error;
            string txt = www.text;

            if (!string.IsNullOrEmpty(error))
            {
                // Update turns this into the network retry dialog. Pressing Retry then sets
                // m_to_request again.
                m_error = true;
                GTDebug.LogError("res version request error:" + error);
                yield break;
            }

            GTDebug.Log(txt);

            LitJson.JsonData result = null;
            try
            {
                result = LitJson.JsonMapper.ToObject( txt );
            }
            catch (Exception e)
            {
                m_dialog_label_title.gameObject.SetActive(false);
                m_dialog_label_size.gameObject.SetActive(false);
                m_dialog_label_netstate.gameObject.SetActive(false);
                m_dialog_label_one_text.text = "[ffedd1]Update Check Error. Please Check Your Network And Try Again[-]";
                m_dialog_label_one_text.gameObject.SetActive(true);
                m_dialog_label_button.text = "Retry";
                m_dialog.SetActive(true);
                m_RetryJson = true;
                GTDebug.LogError("update json parse error!" + "json=" + txt + "\n url=" + url);
                GTDebug.LogError("RequestVersion parse json catch error message=" + e.Message);
                yield break;
            }

            int retcode = (int)result["result"];
            if (retcode != 0)
            {
                m_error = true;
                GTDebug.LogError("res version result error:" + (string)result["error"]);
                yield break;
            }

            if (!result.Keys.Contains("update_full"))
            {
                m_need_full_res = false;
            }
            else
            {
                // A full update first deletes every top-level pak. The packages are then
                // downloaded with their full fields.
                m_need_full_res = (bool)result["update_full"];
                if (m_need_full_res)
                {
                    deleteBigRes(false);
                }
            }
            // Nothing after this line yields, so m_update and m_size_total are set before Update
            // reads m_to_download on a later frame.
            m_to_download = true;

            m_update = (bool)result["update"];
            if (!m_update)
            {
                GTDebug.Log("it is the most new version");
                actionSize = "NoUpdate";
            }
            else
            {
                m_update_program = (bool)result["update_program"];
                if (m_update_program)
                {
                    GTDebug.Log("must update the program");
                    m_url_program = (string)result["url_program"];
                    actionSize = "UpdateProgram";
                }
                else
                {
                    LitJson.JsonData update_packages = result["update_packages"];

                    m_packages = new List<LitJson.JsonData>();
                    // Packages are gathered in the JSON key order and put in version order by
                    // ProcessPackages.
                    foreach (string v in update_packages.Keys)
                    {
                        LitJson.JsonData package = update_packages[v];
                        m_packages.Add(package);
                    }
                    ProcessPackages();
                    GTDebug.Log(string.Format("found {0} file package to be download.", m_packages.Count));

                    // Reports the size in MB; for example, 5242880 bytes gives "5M".
                    actionSize = (m_size_total * 1f / (1024 * 1024)) + "M";
                }
            }
            UserActionUploader.uploadAction(UserActionUploader.Action.UpdateCheckEnd, actionSize);
        }

        /// <summary>
        /// Child folders are deleted one by one, so one failure is logged and the rest are still
        /// removed. Errors are never rethrown.
        /// </summary>
        void DeleteDirectory(string path)
        {
            DirectoryInfo dir = new DirectoryInfo(path);
            if (dir.Exists)
            {
                DirectoryInfo[] childs = dir.GetDirectories();
                foreach (var child in childs)
                {
                    try
                    {
                        child.Delete(true);
                    }
                    catch (Exception e)
                    {
                        GTDebug.LogError("GTLogoAndUpdater::DeleteDirectory child error=" + e.ToString() + ",path=" + child.FullName);
                    }
                }
                try
                {
                    dir.Delete(true);
                }
                catch (Exception e)
                {
                    GTDebug.LogError("GTLogoAndUpdater::DeleteDirectory error=" + e.ToString() + ",path=" + path);
                }
            }
        }

        /// <summary>
        /// Always removes the top-level *.pak files under the external path. With allRes it also
        /// removes the s_ResDirs folders, the s_ResFiles files and the stored version key. It is
        /// called with false before a full update and with true before extracting the bundled
        /// resources.
        /// </summary>
        void deleteBigRes(bool allRes)
        {
            isFirstDownload = true;
            //delete big res
            string path = GTResourceManagerBase.GetExtPath();
            if (!Directory.Exists(path))
            {
                GTDebug.LogError("GTLogoAndUpdate::deleteBigRes error!pak path is not exist!!!path=" + path);
                return;
            }
            string[] paks = Directory.GetFiles(path, "*.pak");
            if (paks != null)
            {
                for (int i = 0; i != paks.Length; i++)
                {
                    string filePath = paks[i];
                    if (File.Exists(filePath))
                    {
                        try
                        {
                            File.Delete(filePath);
                        }
                        catch (Exception e)
                        {
                            GTDebug.LogError("GTLogoAndUpdate::deleteBigRes delete pak error:" + e.ToString() + ",path=" + filePath);
                        }
                    }
                }
            }
            //full res
            if (allRes)
            {
                for (int i = 0; i != s_ResDirs.Length; i++)
                {
                    string relPath = path + "/" + s_ResDirs[i] + "/";
                    DeleteDirectory(relPath);
                }
                for (int i = 0; i != s_ResFiles.Length; i++)
                {
                    string filePath = path + '/' + s_ResFiles[i];
                    if (File.Exists(filePath))
                    {
                        try
                        {
                            File.Delete(filePath);
                        }
                        catch (Exception e)
                        {
                            GTDebug.LogError("GTLogoAndUpdate::deleteBigRes delete file error:" + e.ToString() + ",path=" + filePath);
                        }
                    }
                }
                if ( PlayerPrefs.HasKey("res_versiontxt"))
                {
                    PlayerPrefs.DeleteKey("res_versiontxt");
                }
            }
        }

        void ProcessPackages()
        {
            // Sorts ascending by comparing the three version parts as numbers, so "1.7.2" comes
            // before "1.10.0" because 7 - 10 is negative. Every version needs at least three
            // numeric parts.
            m_packages.Sort((LitJson.JsonData a, LitJson.JsonData b) =>
            {
                string va = (string)a["version"];
                string vb = (string)b["version"];

                string[] vas = va.Split('.');
                string[] vbs = vb.Split('.');

                for (int i = 0; i < 3; i++)
                {
                    int ia = Convert.ToInt32(vas[i]);
                    int ib = Convert.ToInt32(vbs[i]);
                    if (ia != ib)
                    {
                        return ia - ib;
                    }
                }

                return 0;
            });

            int size = 0;
            // A full update counts only the newest package's size_full, while an incremental
            // update sums size_update over all packages. m_size_total is what the download
            // progress is measured against.
            if (m_need_full_res)
            {
                m_size_total = (int)m_packages[m_packages.Count - 1]["size_full"];
            }
            else
            {
                for (int i = 0; i < m_packages.Count; ++i)
                {
                    size += (int)m_packages[i]["size_update"];
                }
                m_size_total = size;
            }

            string version = (string)m_packages[m_packages.Count - 1]["version"];
            // Bytes are shown in MB with two decimals; for example, 3145728 gives "3.00".
            m_dialog_label_size.text = "[fecf89]Resource Version:[fdaa38]" + version + "[-]  Size:[fdaa38]"+string.Format("{0:f2}", m_size_total * 1f / (1024 * 1024) ) + "[-]MB[-]";
            m_label_ver_self.text = string.Format("Current Version:{0}", m_res_version);
            m_label_ver_server.text = string.Format("Latest Version:{0}", version);
        }

        /// <summary>
        /// Interval in seconds between progress refreshes during extraction, and alpha steps per
        /// call for the fades.
        /// </summary>
        private const float m_update_delay = 0.3f;
        private const float m_fadeout_speed = 0.05f;
        private const float m_fadein_speed = 0.05f;


        /// <summary>
        /// Each flag is set by one step and cleared by Update when it acts on it, which moves the
        /// work to the main thread on the next frame.
        /// </summary>
        bool m_to_logo_fade_out = false, m_to_update_fade_in = false, m_to_request = false;
        bool m_to_download = false, m_to_download_ok = false, m_to_load_level = false;

        void LogoFadeOut()
        {
            // After the first second of play time, the cover alpha rises by 0.05 per call, so it
            // reaches full opacity in about 20 calls. Then the resolution is applied.
            if (Time.time > 1)
            {
                m_logo_cover.alpha += m_fadeout_speed;
                if (m_logo_cover.alpha > 1.0f)
                {
                    m_to_logo_fade_out = false;
                    m_logo_cover.alpha = 1.0f;
                    m_BlackFrame = 0;
                    setScreenResolution();
                }
            }
        }
        /// <summary>
        /// Applies the resolution and scales the update panel by the factor it returns.
        /// </summary>
        private void setScreenResolution()
        {
            float changeSize = ScreenResolution.setResolution();
            m_panel_update.transform.localScale = new Vector3(changeSize, changeSize, changeSize);
        }

        void OnShowUpdate()
        {
            m_panel_logo.SetActive(false);
            m_panel_update.SetActive(true);

            m_to_update_fade_in = true;
        }

        /// <summary>
        /// Lowers the cover alpha by 0.05 per call. Once it drops below 0, it clamps the alpha and
        /// starts extraction or the version request.
        /// </summary>
        void UpdateFadeIn()
        {
            m_update_cover.alpha -= m_fadein_speed;
            if (m_update_cover.alpha < 0)
            {
                m_to_update_fade_in = false;
                m_update_cover.alpha = 0;
                OnUpdateFadeInDone();
            }
        }

        /// <summary>
        /// Either skips straight to the version request or wipes old resources and extracts the
        /// bundled ones. The extraction path hides the version labels and starts at 0%.
        /// </summary>
        void OnUpdateFadeInDone()
        {
            UserActionUploader.uploadAction(UserActionUploader.Action.ExtractBegin);
            m_update_time = Time.time;
            if (!m_need_extract_internal_res)
            {
                GTDebug.Log("do not need to extract internal res");
				m_to_request = true;
				UserActionUploader.uploadAction(UserActionUploader.Action.ExtractEnd);
			}
			else
			{
				deleteBigRes(true);



				m_progress.SetActive(true);
				m_panel_update.SetActive(true);
				m_label_ver_self.gameObject.SetActive(false);
				m_label_ver_server.gameObject.SetActive(false);
                UpdateLabel("Decompressing Data... Don't spend flow");
				UpdateProgress(0);
				StartCoroutine(ExtractFilesFromAPK());
			}
        }

		/// <summary>
		/// Takes a percentage from 0 to 100. With proWidth 400 and progress 25, the bar is 100 wide
		/// and its uvRect shows the left quarter of the texture. The label shows the value as
		/// passed, e.g. "37.5%".
		/// </summary>
		void UpdateProgress(float progress)
        {
			   m_progress_label.text = string.Format("{0}%",progress);
               m_progress_texture.width = (int)(proWidth*(progress/100));
               m_progress_texture.uvRect = new Rect(0f,0f,m_progress_texture.width/proWidth,1f);
		}

		/// <summary>
		/// Downloads run one after another: OnOneFileDone starts the next index once the previous
		/// archive has been extracted.
		/// </summary>
		void DownloadPackages()
        {
            m_label_ver_self.gameObject.SetActive(true);
            m_label_ver_server.gameObject.SetActive(true);
            UpdateProgress(0);
            m_progress.SetActive(true);
            UpdateLabel(string.Format("Update Speed: {0:f2}KB/s  \nUpdating Installation Package({1:f2}MB / {2:f2}MB)", 0f, 0f, m_size_total * 1f / (1024 * 1024)));
            m_downloading_index = 0;
            DownloadPackage(m_downloading_index);
        }

        const int m_TestFrame = 300;
        const int m_TestTotalSize = 10000000;

        /// <summary>
        /// Steps the progress over 300 frames, reaching 99 on the last step, then requests the
        /// scene load.
        /// </summary>
        IEnumerator TestDownloadPackages()
        {
            int per = -1;
            while (++per < m_TestFrame)
            {
                float cur_per = per / (float)m_TestFrame;
                UpdateProgress((int)(cur_per * 100));
                UpdateLabel(string.Format("[ffedd1]Update Check Error. Please Check Your Network And Try Again[-]", m_size_total * cur_per / (1048576.0f), 0f, m_size_total / 1048576.0f));

               
                yield return 0;
            }
            m_to_load_level = true;
        }

        /// <summary>
        /// Chooses the full or incremental URL, checksum and size for the package and saves it as
        /// &lt;ext&gt;/&lt;version&gt;.zip. A version that makes the path leave the external folder
        /// is reported as a download error instead.
        /// </summary>
        void DownloadPackage(int index)
        {
            var pack = m_packages[index];

            string version = (string)pack["version"];
            string url;
            string md5;
            if (m_need_full_res)
            {
                url = (string)pack["url_full"];
                md5 = (string)pack["md5_full"];
                m_downloading_size = (int)pack["size_full"];
            }
            else
            {
                url = (string)pack["url_update"];
                md5 = (string)pack["md5_update"];
                m_downloading_size = (int)pack["size_update"];
            }

            string path = GTResourceManagerBase.GetExtPath() + "/" + version + ".zip";
            if (!IsInsideFolder(GTResourceManagerBase.GetExtPath(), path))
            {
                OnFileDownloadError(null);
                return;
            }
            GTFileDownloader.DownloadFileToPath(url, path, m_downloading_size, md5, OnFileWrite, OnFileDownloadComplete, OnFileDownloadError);
        }

        /// <summary>
        /// May be called while UpdateFileSize reads the same fields, so both sides hold m_lock.
        /// </summary>
        private void OnFileWrite(GTFileDownloader.FileInfos info)
        {
            Monitor.Enter(m_lock);
            try
            {
                m_file_size_wrote = info.size_wrote;
                m_file_size = info.size;
            }
            finally
            {
                Monitor.Exit(m_lock);
            }
        }

        private bool m_one_file_done = false;
        /// <summary>
        /// Only sets a flag. Update then starts OnOneFileDone as a coroutine.
        /// </summary>
        private void OnFileDownloadComplete(GTFileDownloader.FileInfos info)
        {
            m_one_file_done = true;
        }

        /// <summary>
        /// Update shows the download retry dialog. Retry then runs RequestVersion again from the
        /// last extracted version.
        /// </summary>
        private void OnFileDownloadError(GTFileDownloader.FileInfos info)
        {
            GTDebug.LogError("OnFileDownloadError");
            m_error_download = true;
        }

        /// <summary>
        /// Extracts the finished archive and records its version before the next download. An
        /// interrupted update therefore resumes after the last fully applied package. The zip is
        /// deleted afterwards, and a failed delete is only logged.
        /// </summary>
        IEnumerator OnOneFileDone()
        {
            var package = m_packages[m_downloading_index];
            string version = (string)package["version"];
            string path = GTResourceManagerBase.GetExtPath() + "/" + version + ".zip";

            GTDebug.Log("OnOneFileDone:" + path);

          {
                yield return StartCoroutine(ExtractResPackage(path));
                m_res_version = version;
                WriteResVersion(version);
            }

            // delete used package
            if (File.Exists(path))
            {
                try
                {
                    File.Delete(path);
                }
                catch (Exception e)
                {
                    if (e != null)
                    {
                        GTDebug.LogError("delete used zip failed!path=" + path + ",error=" + e.ToString());
                    }
                }
            }

            m_downloading_index++;
            if (m_downloading_index >= m_packages.Count)
            {
                UserActionUploader.uploadAction(UserActionUploader.Action.UpdateEnd);
                UpdateLabel("You Have Downloaded The Latest Version Is Updated. Entering Game...");
                m_to_load_level = true;

                // Marks the resources as complete, the counterpart of the 0 that ReadResVersion
                // stores when extraction is needed.
                PlayerPrefs.SetInt("ResVersion", 1);
            }
            else
            {
                DownloadPackage(m_downloading_index);
            }
        }

        /// <summary>
        /// Runs every frame and does work only after a new write report. Overall progress is the
        /// size_update of the packages before m_downloading_index plus the bytes written for the
        /// current one. For example, two finished 1 MB packages plus 3 MB written, out of 10 MB,
        /// gives 50%.
        /// </summary>
        void UpdateFileSize()
        {
            if (m_lock == null)
            {
                return;
            }
            Monitor.Enter(m_lock);
            try
            {
                if (m_file_size >= 0 && m_file_size_wrote >= 0)
                {
                    if (m_file_begin_size < 0)
                    {
                        m_file_begin_size = m_file_size_wrote;
                        m_file_begin_time = Time.realtimeSinceStartup;
                    }

                    float curTime = Time.realtimeSinceStartup - m_file_begin_time;
                    // Speed is resampled only after more than a second, as bytes gained divided by
                    // elapsed seconds. Between samples the last speed stays on screen.
                    if (curTime > 1.0f)
                    {
                        m_file_speed = (m_file_size_wrote - m_file_begin_size) / curTime;
                        m_file_begin_size = m_file_size_wrote;
                        m_file_begin_time = Time.realtimeSinceStartup;
                    }

                    int count = 0;
                    for (int i = 0; i < m_packages.Count; ++i)
                    {
                        if (m_downloading_index > i)
                        {
                            count += (int)m_packages[i]["size_update"];
                        }
                        else
                        {
                            break;
                        }
                    }
                    count += m_file_size_wrote;

                    float progress = (float)count / (float)m_size_total;
                    float sizetotal = m_size_total / 1048576.0f;
                    float sizeDownloaded = count / 1048576.0f;
                    float retSpeed = m_file_speed / 1024.0f;
                  
                    if (retSpeed < 0) retSpeed = 0;
                    UpdateLabel(string.Format("Update Speed: {0:f2}KB/s  \nUpdating Installation Package({1:f2}MB / {2:f2}MB)", retSpeed, sizeDownloaded, sizetotal));
                    UpdateProgress(progress * 100);

                    m_file_size = -1;
                    m_file_size_wrote = -1;
                }
            }
            finally
            {
                Monitor.Exit(m_lock);
            }
        }

        /// <summary>
        /// Reads the static myActivity field of the native activity class through JNI on each call.
        /// </summary>
        public static AndroidJavaObject GetAndroidActivity()
        {
            AndroidJavaClass jc = new AndroidJavaClass("com.zero.defenders.UnityPlayerNativeActivity");
            return jc.GetStatic<AndroidJavaObject>("myActivity");
        }

        /// <summary>
        /// The order must match the integers returned by the activity's GetNetState: 0 None, 1
        /// Wifi, 2 Mobile.
        /// </summary>
        public enum NetState
        {
            None, Wifi, Mobile
        }

        public static NetState GetNetState()
        {
            return (NetState)GetAndroidActivity().Call<int>("GetNetState");
        }

        /// <summary>
        /// Exits only when the dialog's positive button (id -1 on Android) is pressed.
        /// </summary>
        public static void OnBackKeyDown()
        {
            GetAndroidActivity().Call("OpenDialog", "", "Are you sure you quit？_OK_CANCEL",  new ExitDialogClickListener());
        }

        class ExitDialogClickListener : AndroidJavaProxy
        {
            public ExitDialogClickListener() : base("android.content.DialogInterface$OnClickListener") {}
            public void onClick(AndroidJavaObject dialog, int id)
            {
                if (id == -1)
                {
                    GTLogoAndUpdater.GetAndroidActivity().Call("Exit");
                }
            }
        }
        /// <summary>
        /// The positive button opens the program download URL. The app exits after any button.
        /// </summary>
        class UpdateDialogClickListener : AndroidJavaProxy
        {
            public UpdateDialogClickListener() : base("android.content.DialogInterface$OnClickListener") {}
            public void onClick(AndroidJavaObject dialog, int id)
            {
                if (id == -1)
                {
                    Application.OpenURL(m_url_program);
                }
                GTLogoAndUpdater.GetAndroidActivity().Call("Exit");
            }
        }
        class PathErrorDialogClickListener : AndroidJavaProxy
        {
            public PathErrorDialogClickListener() : base("android.content.DialogInterface$OnClickListener") {}
            public void onClick(AndroidJavaObject dialog, int id)
            {
                    GTLogoAndUpdater.GetAndroidActivity().Call("Exit");
            }
        }

        UITexture m_dialog_button, m_progress_texture, m_progress_poly;
        GameObject m_dialog, m_progress;

        Texture2D[] m_poly_frames;
        int m_poly_frame;
        float
                m_poly_update_time,
                m_update_time;

        UILabel m_progress_label;
        UILabel m_label_ver_self;
        UILabel m_label_ver_server;

        /// <summary>
        /// Null until Start creates it, which is the signal UpdateFileSize checks.
        /// </summary>
        private System.Object m_lock = null;

        /// <summary>
        /// Static so that the nested dialog listener can read it.
        /// </summary>
        static string m_url_program;
        bool m_update = false, m_update_program = false, m_update_full = false;
        List<LitJson.JsonData> m_packages;

        bool m_ShowIad;
        float proWidth;
        bool isGoogle;
        int fram;
        int m_BlackFrame = -1;

        void OpenDialogUpdateProgram()
        {
        }

        /// <summary>
        /// Swaps the button texture to match the press state.
        /// </summary>
        private void OnPressButton(GTUIEventDispatcher.Event e)
        {
            if (e.press_is_down)
            {
                m_dialog_button.mainTexture = Resources.Load<Texture2D>("ui/update/button_press");
            }
            else
            {
                m_dialog_button.mainTexture = Resources.Load<Texture2D>("ui/update/button");
            }
        }

        /// <summary>
        /// One button serves several dialogs, and the flags are checked in priority order: out of
        /// memory quits, a JSON parse failure re-requests the version, a network error sets
        /// m_to_request, and otherwise the offered update is accepted.
        /// </summary>
        private void OnClickButton()
        {
            m_dialog.SetActive(false);
            
                if (nomore_memory)
                {
                    nomore_memory = false;
                   
                        Application.Quit();
                        return;
                    
                }

                if (m_RetryJson)
                {
                    m_RetryJson = false;
                    StartCoroutine(RequestVersion());
                    return;
                }

                if (m_retry)
                {
                    m_retry = false;
                    m_to_request = true;
                    return;
                }

                {
                    UserActionUploader.uploadAction(UserActionUploader.Action.UpdateBegin);
                    m_to_download_ok = true;
                    return;
                }
           
        }

        bool m_RetryJson = false;
        bool nomore_memory = false;
        bool m_error = false,m_error_download=false,m_retry=false;

        /// <summary>
        /// Reacts to the step flags once per frame in a fixed order: request, errors, download
        /// decision, download start, finished file, scene load. It then refreshes the download
        /// progress.
        /// </summary>
        void Update()
        {
            if (m_to_logo_fade_out)
            {
                
                    if (fram < 2)
                    {
                        fram++;
                    }
                    else
                    {
                        m_update_cover.gameObject.SetActive(false);
                        OnUpdateFadeInDone();
                        OnShowUpdate();
                        m_to_logo_fade_out = false;
                        fram = 0;
                    }

            }

            if (m_to_request)
            {
                m_to_request = false;
                StartCoroutine(RequestVersion());
            }

            if (m_error)
            {
                m_error = false;
                m_retry = true;
                m_dialog_label_title.gameObject.SetActive(false);
                m_dialog_label_size.gameObject.SetActive(false);
                m_dialog_label_netstate.gameObject.SetActive(false);
                m_dialog_label_one_text.text = "[ffedd1]Update Check Error. Please Check Your Network And Try Again[-]";
                m_dialog_label_one_text.gameObject.SetActive(true);
                m_dialog_label_button.text = "Retry";
                m_dialog.SetActive(true);
            }

            if (m_error_download)
            {
                m_error_download = false;
                m_retry = true;
                m_dialog_label_title.gameObject.SetActive(false);
                m_dialog_label_size.gameObject.SetActive(false);
                m_dialog_label_netstate.gameObject.SetActive(false);
                m_dialog_label_one_text.text = "[ffedd1]Downloading Error. Please Check Your Network And Try Again[-]";
                m_dialog_label_one_text.gameObject.SetActive(true);
                m_dialog_label_button.text = "Retry";
                m_dialog.SetActive(true);
            }

            if (m_to_download)
            {
                m_to_download = false;

                // A reply that marks an update but has no package size is treated as no update,
                // unless the program itself must be updated.
                if (m_size_total <= 0 && !m_update_program)
                {
                    m_update = false;
                }

                if (m_update)
                {
                    if (m_update_program)
                    {
                        m_dialog_label_title.gameObject.SetActive(false);
                        m_dialog_label_size.gameObject.SetActive(false);
                        m_dialog_label_netstate.gameObject.SetActive(false);
                        m_dialog_label_one_text.text = "[eb1010](You Are Playing With Traffic)[-]";
                        m_dialog_label_one_text.gameObject.SetActive(true);
                    }
                    else
                    {
                        m_dialog_label_title.gameObject.SetActive(true);
                        m_dialog_label_size.gameObject.SetActive(true);
                        switch (GetNetState())
                        {
                            case NetState.Wifi: m_dialog_label_netstate.text = "[90eb49](You Are Playing With WIFI)[-]"; break;
                            case NetState.Mobile: m_dialog_label_netstate.text = "[eb1010](You Are Playing With Traffic)[-]"; break;
                            case NetState.None: m_dialog_label_netstate.text = string.Empty; break;
                        }
                        m_dialog_label_netstate.gameObject.SetActive(true);
                        m_dialog_label_one_text.gameObject.SetActive(false);
                    }

                    m_dialog_label_button.text = "Update";
                    m_dialog.SetActive(true);
                }
                else
                {
                    // With no update there is no dialog, and the same frame goes on to load the
                    // scene.
                    m_to_download_ok = true;
                }
            }

            if (m_to_download_ok)
            {
                m_to_download_ok = false;
                if (m_update)
                {
                    // A program update only opens the URL and does not continue to the scene.
                    if (m_update_program)
                    {
                        Application.OpenURL(m_url_program);
                    }
                    else
                    {
                        DownloadPackages();
                    }
                }
                else
                {
                    UserActionUploader.uploadAction(UserActionUploader.Action.UpdateBegin);
                    UserActionUploader.uploadAction(UserActionUploader.Action.UpdateEnd);
                    UpdateLabel("Already The Latest Version. Entering Game...");
                    m_to_load_level = true;
                }
            }

            if (m_one_file_done)
            {
                m_one_file_done = false;
                StartCoroutine(OnOneFileDone());
            }

            if (m_to_load_level)
            {
                m_to_load_level = false;
                OnLoadLevel();
            }

            UpdateFileSize();
        }

        void OnLoadLevel()
        {
            // -1 returns the frame rate to the platform default before the main scene loads.
            Application.targetFrameRate = -1;
               Application.LoadLevel("defenders");
            
        }

        /// <summary>
        /// Stops any running download when this object is destroyed.
        /// </summary>
        void OnDestroy()
        {
            GTFileDownloader.Abort();
        }
        /// <summary>
        /// Set by ProcessPackages in bytes. Update treats a value of 0 or less as having nothing to
        /// download.
        /// </summary>
        int m_size_total; // total size of file
        float m_file_speed = 0; // bytes per second
}
