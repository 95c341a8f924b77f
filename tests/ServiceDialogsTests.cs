/*
 * Exercises SystemChecker's version tiers and registry checks, and the marks RequirementsForm
 * shows, by writing registry keys under ClassesRoot and LocalMachine before each check. The
 * constructor and Dispose clear the same keys, so each test starts and ends without them.
 * SetVersions writes the four tier keys in TierKeys order, Tiers calls the four getters in the
 * matching order, and Mark reads a form's private PictureBox fields by name.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

/// <summary>
/// SystemChecker and RequirementsForm against Mono's registry; the keys are the test's own and
/// are removed afterwards.
/// </summary>
public class ServiceDialogsTests : IDisposable
{
    private const string FrameworkSetupKey = @"SOFTWARE\Microsoft\NET Framework Setup";
    private static readonly string[] TierKeys = { "WebMatrix.Server.1", "WebMatrix.Server.0", "WebMatrix.WebsiteManager.1", "WebMatrix.WebsiteManager.0" };
    private const string SdkKey = "VSSDK110Instance.asm";

    public ServiceDialogsTests()
    {
        // xUnit builds a new instance for each test and disposes it afterwards, so clearing here
        // as well removes keys left by a run that never reached Dispose.
        Dispose();
    }

    public void Dispose()
    {
        foreach (string key in TierKeys)
        {
            // The false argument makes a missing key no error, so clearing also works on a
            // registry that lacks these keys.
            Registry.ClassesRoot.DeleteSubKeyTree(key, false);
        }
        Registry.ClassesRoot.DeleteSubKeyTree(SdkKey, false);
        Registry.LocalMachine.DeleteSubKeyTree(FrameworkSetupKey, false);
    }

    /// <summary>
    /// Stores "1.0.[third part].0" as the default value of each tier key, or removes the key for
    /// null.
    /// </summary>
    private static void SetVersions(params int?[] thirdParts)
    {
        for (int i = 0; i < TierKeys.Length; i++)
        {
            // The key is removed first, so a null entry leaves it absent instead of holding an
            // earlier version.
            Registry.ClassesRoot.DeleteSubKeyTree(TierKeys[i], false);
            if (thirdParts[i].HasValue)
            {
                using (RegistryKey key = Registry.ClassesRoot.CreateSubKey(TierKeys[i]))
                {
                    key.SetValue("", "1.0." + thirdParts[i] + ".0");
                }
            }
        }
    }

    private static short[] Tiers()
    {
        SystemChecker checker = new SystemChecker();
        // The asserted arrays rely on this getter order lining up with the key written at the same
        // index of TierKeys.
        return new short[] { checker.GetFirstVersionTier(), checker.GetSecondVersionTier(), checker.GetThirdVersionTier(), checker.GetFourthVersionTier() };
    }

    [Fact]
    public void VersionTiersFollowTheStoredVersions()
    {
        SetVersions(null, null, null, null);
        Assert.Equal(new short[] { 0, 0, 0, 0 }, Tiers());

        SetVersions(7, 7, 7, 7);
        Assert.Equal(new short[] { 0, 0, 0, 0 }, Tiers());

        // 12 is a middle version for the first three checks, a recent one for the fourth.
        SetVersions(12, 12, 12, 10);
        // Only the fourth key differs: there 10 gives tier 1 and 12 gives tier 2, while for the
        // first three 12 gives tier 1 and 14 gives tier 2.
        Assert.Equal(new short[] { 1, 1, 1, 1 }, Tiers());
        SetVersions(12, 12, 12, 12);
        Assert.Equal(new short[] { 1, 1, 1, 2 }, Tiers());

        SetVersions(14, 14, 14, 14);
        Assert.Equal(new short[] { 2, 2, 2, 2 }, Tiers());
    }

    [Fact]
    public void ComponentAndKeyChecksFollowTheRegistry()
    {
        SystemChecker checker = new SystemChecker();
        Assert.False(checker.HasInstalledComponents());
        Assert.False(checker.IsKeyPresent());

        Registry.LocalMachine.CreateSubKey(FrameworkSetupKey + @"\NDP\v4\Full").Close();
        // The v4 Full key alone is not enough; the Servicing\NDP_Setup subkey beneath it is what
        // turns the check true.
        Assert.False(checker.HasInstalledComponents());
        Registry.LocalMachine.CreateSubKey(FrameworkSetupKey + @"\NDP\v4\Full\Servicing\NDP_Setup").Close();
        Assert.True(checker.HasInstalledComponents());

        Registry.ClassesRoot.CreateSubKey(SdkKey + @"\shell\Open\command").Close();
        Assert.True(checker.IsKeyPresent());
    }

    [Fact]
    public void RequirementsFormMarksFollowTheChecks()
    {
        SetVersions(14, 12, null, 9);
        Registry.ClassesRoot.CreateSubKey(SdkKey + @"\shell\Open\command").Close();

        using (RequirementsForm form = new RequirementsForm())
        {
            form.Show();
            // Processing pending messages lets any work the form does when shown finish before the
            // marks are read.
            Application.DoEvents();

            // Assert.Same compares references, so ImageResources.Green and Red must return the
            // same image instances that the form assigned.
            Assert.Same(ImageResources.Green, Mark(form, "picWin32"));
            Assert.Same(ImageResources.Green, Mark(form, "picDotnetEnterprise"));
            Assert.Same(ImageResources.Red, Mark(form, "picIsAdmin"));
            Assert.Same(ImageResources.Red, Mark(form, "picIisRunning"));
            Assert.Same(ImageResources.Green, Mark(form, "picMsDtcRunning"));
            Assert.Same(ImageResources.Red, Mark(form, "picSqlAccess"));
            Assert.Same(ImageResources.Red, Mark(form, "picMsaccessMdac"));
            Assert.Same(ImageResources.Green, Mark(form, "picKeyPresent"));
            Assert.NotNull(form.Icon);
            form.Close();
        }
    }

    private static object Mark(Form form, string name)
    {
        // If one of these private fields is renamed, GetField returns null and the test fails.
        return ((PictureBox)typeof(RequirementsForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form)).Image;
    }
}
