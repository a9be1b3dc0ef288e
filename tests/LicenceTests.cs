/*
 * Runs the trial and registration checks of Protection and CADImage against a fake install stamp
 * written to the registry. The stamp is reloaded before each check, and the earlier registry value
 * is put back afterwards.
 */
using System;
using CADImport;
using Microsoft.Win32;
using Xunit;

public class LicenceTests
{
    private static void WithInstallStamp(DateTime installed, Action check)
    {
        object old = Registry.GetValue(Protection.InstallStampKey, "Attributes", null);
        try
        {
            // The stamp is the hex text of the date's binary form shifted left two bits.
            // LoadInstallDate is called right after the write so that Protection holds the new
            // date before check runs.
            Registry.SetValue(Protection.InstallStampKey, "Attributes", (installed.ToBinary() << 2).ToString("X"));
            Protection.LoadInstallDate();
            check();
        }
        finally
        {
            // Puts back the earlier value, or an empty string if there was none, and reloads it so
            // that later tests don't keep the fake date.
            Registry.SetValue(Protection.InstallStampKey, "Attributes", old ?? string.Empty);
            Protection.LoadInstallDate();
        }
    }

    [Fact]
    public void MadeUpKeyIsRefused()
    {
        Assert.False(Protection.Register("John Smith", "john@example.com", "0123456789ABCDEF|FEDCBA9876543210", false));
        Assert.False(Protection.Registered);
        Assert.Equal("trial", Protection.RegData);
    }

    [Fact]
    public void FreshStampGivesTheWholeTrial()
    {
        WithInstallStamp(DateTime.Now, delegate
        {
            // A stamp of now means 0 days have passed, so the days left equal TrialDays, which
            // must be 45.
            Assert.Equal(45, Protection.TrialDays - (DateTime.Now - Protection.InstallDate).Days);
            Assert.False(CADImage.ExpiratedLicense());
        });
    }

    [Fact]
    public void StampOlderThanTheTrialExpiresIt()
    {
        // 46 days back is one day past a 45-day trial.
        WithInstallStamp(DateTime.Now.AddDays(-46), delegate
        {
            Assert.True(Protection.IsTrialExpired(Protection.ExpiryDate));
            Assert.True(CADImage.ExpiratedLicense());
        });
    }
}
