/*
 * Checks the updater's start when no update server answers. It covers localization, the shared
 * fonts, the logo and update panels, the retry dialog and its button, the back key, a device
 * without storage, and the public static helpers. Each test runs frames through Run until it
 * reaches the state it checks.
 */
using System.Text;
using UnityEngine;
using Xunit;

public class StartTests
{
    [Fact]
    public void StartLoadsTheTableTakesTheFontsAndChecksTheVersion()
    {
        Run run = new Run("1.7.1");
        run.Until(() => run.DialogShown);

        Assert.Equal(Language.languageName, Localization.language);
        // The fonts are expected in this order: normal, then beauty.
        Assert.Equal(new[] { "normal", "beauty" }, System.Array.ConvertAll(GTLogoAndUpdater.m_ShareFonts, font => font.name));
        Assert.False(run.scene.Find("Camera/logo").activeSelf);
        Assert.True(run.scene.Find("Camera/update").activeSelf);
        Assert.Contains("Update Check Error", run.scene.Text("Camera/update/dialog/label_3"));
        Assert.Equal("Retry", run.scene.Text("Camera/update/dialog/label_button_beauty"));
    }

    [Fact]
    public void TheDialogButtonSwapsItsTextureAndItsClickChecksAgain()
    {
        Run run = new Run("1.7.1");
        run.Until(() => run.DialogShown);
        GameObject button = run.scene.Find("Camera/update/dialog/button");

        // Pressing and releasing swap the button between its two textures.
        button.SendMessage("OnPress", true);
        Assert.Equal("button_press", button.GetComponent<UITexture>().mainTexture.name);
        button.SendMessage("OnPress", false);
        Assert.Equal("button", button.GetComponent<UITexture>().mainTexture.name);
        // A click closes the dialog at once; the check that follows fails again, so waiting
        // reopens it.
        button.SendMessage("OnClick");
        Assert.False(run.DialogShown);
        run.Until(() => run.DialogShown);
    }

    [Fact]
    public void TheBackKeyAsksAndOnlyOkExits()
    {
        Run run = new Run("1.7.1");
        // One frame lets the updater start before the back key arrives.
        Player.Frame();

        GTLogoAndUpdater.OnBackKeyDown();
        // Declining the confirmation leaves the game running; only the OK answer ends it with
        // Exit.
        Assert.True(UnityPlayerActivity.myActivity.AnswerDialog(false));
        Assert.Null(Player.ended);
        GTLogoAndUpdater.OnBackKeyDown();
        Assert.True(UnityPlayerActivity.myActivity.AnswerDialog(true));
        Assert.Equal("Exit", Player.ended);
    }

    [Fact]
    public void WithoutStorageTheNativeDialogExits()
    {
        Run run = new Run("1.7.1", false);
        Player.Frame();

        // With an empty persistentDataPath, the update panel stays hidden and only the native
        // dialog is shown.
        Assert.False(run.scene.Find("Camera/update").activeSelf);
        Assert.False(UnityPlayerActivity.myActivity.AnswerDialog(false));
        Assert.True(UnityPlayerActivity.myActivity.AnswerDialog(true));
        Assert.Equal("Exit", Player.ended);
    }

    [Fact]
    public void ThePublicCallsAnswer()
    {
        Run run = new Run("1.7.2");
        // Net state 2 is expected to read back as NetState.Mobile.
        UnityPlayerActivity.myActivity.netState = 2;
        Player.Frame();

        // Versions map to major*1000000 + minor*1000 + patch, so 1.7.2 gives 1007002. The program
        // version stays 1.7.1 whatever res_version.txt holds.
        Assert.Equal(1007002, GTLogoAndUpdater.GetResVersion());
        Assert.Equal("1.7.2", GTLogoAndUpdater.GetResVersionString());
        Assert.Equal(1007001, GTLogoAndUpdater.GetProgramVersion());
        // This is the well-known MD5 of "abc", in lowercase hex.
        Assert.Equal("900150983cd24fb0d6963f7d28e17f72", GTLogoAndUpdater.GetMD5(Encoding.UTF8.GetBytes("abc")));
        Assert.Equal(UnityPlayerActivity.myActivity.deviceId, GTLogoAndUpdater.GetDeviceID());
        Assert.Equal(GTLogoAndUpdater.NetState.Mobile, GTLogoAndUpdater.GetNetState());
        string error;
        // Nothing listens on port 1, so HttpGet gives an empty string and sets the error.
        Assert.Equal(string.Empty, GTLogoAndUpdater.HttpGet("http://localhost:1/", out error));
        Assert.NotNull(error);
    }
}
