/*
 * Streams one URL into a file on a background thread, cancelling any earlier download first
 * through the shared static token source. Each chunk of up to 64 KiB adds to size_wrote and calls
 * onWrite. At the end the file's MD5 decides between onComplete and onError, and a cancelled
 * download calls neither.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading;

// Downloads one file at a time on a thread of its own, so the callbacks come on that thread.
public class GTFileDownloader
{
    public class FileInfos
    {
        /// <summary>
        /// Set by the caller and never checked against what arrives; size_wrote counts the bytes
        /// written so far, e.g. 65536, then 131072, until the body ends.
        /// </summary>
        public int size;
        public int size_wrote;
    }

    public delegate void FileCallback(FileInfos info);

    private static readonly HttpClient s_client = new HttpClient();
    private static CancellationTokenSource m_cancel;

    // The file is checked against md5 at the end; a mismatch is deleted and counts as an error.
    public static void DownloadFileToPath(string url, string path, int size, string md5, FileCallback onWrite, FileCallback onComplete, FileCallback onError)
    {
        Abort();
        CancellationTokenSource cancel = new CancellationTokenSource();
        // The thread keeps this local source, so replacing or clearing m_cancel later does not
        // lose its token.
        m_cancel = cancel;
        FileInfos info = new FileInfos();
        info.size = size;
        Thread thread = new Thread(() => Download(url, path, md5, info, cancel.Token, onWrite, onComplete, onError));
        thread.IsBackground = true;
        thread.Start();
    }

    private static void Download(string url, string path, string md5, FileInfos info, CancellationToken cancel, FileCallback onWrite, FileCallback onComplete, FileCallback onError)
    {
        bool ok = false;
        try
        {
            // Completing on the headers lets the body be read in chunks; a failure here or in
            // EnsureSuccessStatusCode leaves ok false, so onError follows unless cancelled.
            using (HttpResponseMessage response = s_client.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, cancel).Result)
            {
                response.EnsureSuccessStatusCode();
                using (Stream input = response.Content.ReadAsStream(cancel))
                using (FileStream output = File.Create(path))
                {
                    byte[] buffer = new byte[64 * 1024];
                    int read;
                    // After cancellation the loop stops at its next check; whatever happens next,
                    // the early return below skips every callback.
                    while ((read = input.Read(buffer, 0, buffer.Length)) > 0 && !cancel.IsCancellationRequested)
                    {
                        output.Write(buffer, 0, read);
                        info.size_wrote += read;
                        onWrite(info);
                    }
                }
            }
            ok = string.Equals(GTLogoAndUpdater.GetMD5(File.ReadAllBytes(path)), md5, StringComparison.OrdinalIgnoreCase);
            if (!ok)
            {
                GTDebug.LogError("GTFileDownloader md5 mismatch: " + url);
                File.Delete(path);
            }
        }
        catch (Exception e)
        {
            // GetBaseException unwraps the AggregateException that .Result throws, so the log
            // shows the underlying message.
            GTDebug.LogError("GTFileDownloader error: " + url + " " + e.GetBaseException().Message);
        }
        if (cancel.IsCancellationRequested)
        {
            return;
        }
        if (ok)
        {
            onComplete(info);
        }
        else
        {
            onError(info);
        }
    }

    // Stops the running download; it calls nothing back after this.
    public static void Abort()
    {
        if (m_cancel != null)
        {
            m_cancel.Cancel();
            m_cancel = null;
        }
    }
}
