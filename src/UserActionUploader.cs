using System;
using System.Net.Http;
using System.Threading.Tasks;

// Tells the background server what the user has reached, without holding up the frame; a failure is only logged.
public class UserActionUploader
{
    public enum Action
    {
        ExtractBegin,
        ExtractEnd,
        UpdateCheckBegin,
        UpdateCheckEnd,
        UpdateBegin,
        UpdateEnd
    }

    private static readonly HttpClient s_client = new HttpClient();
    private static Task s_sending = Task.CompletedTask;   // the actions are sent one after another, in order

    public static void uploadAction(Action action)
    {
        uploadAction(action, string.Empty);
    }

    public static void uploadAction(Action action, string param)
    {
        string url = String.Format("http://{0}/master/duoluotaitanGM/tmp_process/user_action.php?device_id={1}&action={2}&param={3}",
            Hosts.backGroundServer, Uri.EscapeDataString(GTLogoAndUpdater.GetDeviceID()), action, Uri.EscapeDataString(param));
        s_sending = s_sending.ContinueWith(previous =>
        {
            try
            {
                s_client.GetAsync(url).Result.Dispose();
            }
            catch (Exception e)
            {
                GTDebug.Log("uploadAction " + action + " failed: " + e.GetBaseException().Message);
            }
        });
    }
}
