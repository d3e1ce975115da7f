/*
 * Tests for the offline licence: LicenseCrypto builds and checks date-bearing keys, and
 * LicenseManager stores the key in a file and reports the machine code. All the tests share one
 * key file in a temporary folder, so parallel runs are disabled for the assembly. The
 * LicensingTests constructor deletes that file before each test.
 */
using System;
using System.IO;
using ValdaDor.Licensing;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ValdaDor.Tests;

/// <summary>Keeps the licence key file out of the real home: set before ValdaDor.Licensing first reads the folder.</summary>
static class KeyFile
{
    /// <summary>
    /// On Unix, .NET resolves ApplicationData from XDG_CONFIG_HOME, so Location below falls under
    /// the temp folder.
    /// </summary>
    static KeyFile() => Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Path.GetTempPath(), "valdaDor-tests"));

    /// <summary>
    /// The path the tests expect LicenseManager to write the key to.
    /// </summary>
    public static string Location => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "valdaDor", "license.key");

    public static void Delete()
    {
        if (File.Exists(Location)) File.Delete(Location);
    }
}

public class LicensingTests
{
    // Not hexadecimal, so never this machine's code: no key made here can pass IsLicenseValid().
    const string OtherMachine = "ZZZZ-ZZZZ";

    public LicensingTests() => KeyFile.Delete();

    [Fact]
    public void KeyValidatesToItsDateOnlyForItsMachineCode()
    {
        var date = new DateTime(2031, 5, 17);
        string key = LicenseCrypto.GenerateKey(OtherMachine, date);

        // The first six characters are the date as yyMMdd, so 17 May 2031 gives "310517", followed
        // by a dash and eight upper-case hex digits.
        Assert.Matches("^310517-[0-9A-F]{8}$", key);
        Assert.Equal(date, LicenseCrypto.ValidateKey(OtherMachine, key));
        Assert.Equal(date, LicenseCrypto.ValidateKey(OtherMachine, key.ToLower()));
        // A key made with no date validates to DateTime.MaxValue, a key without expiry.
        Assert.Equal(DateTime.MaxValue, LicenseCrypto.ValidateKey(OtherMachine, LicenseCrypto.GenerateKey(OtherMachine, null)));

        Assert.Null(LicenseCrypto.ValidateKey("ZZZZ-ZZZY", key));
        // The key is 15 characters long, so index 14 is the last hex digit; changing it must break
        // validation.
        Assert.Null(LicenseCrypto.ValidateKey(OtherMachine, key.Substring(0, 14) + (key[14] == '0' ? '1' : '0')));
        // Removing the dash gives a key in the wrong layout, which must be refused.
        Assert.Null(LicenseCrypto.ValidateKey(OtherMachine, "310517" + key.Substring(7)));
        Assert.Null(LicenseCrypto.ValidateKey(OtherMachine, ""));
    }

    [Fact]
    public void MachineCodeHasFormXXXX_XXXXAndStaysTheSame()
    {
        string code = LicenseManager.GetCurrentMachineId();
        Assert.Matches("^[0-9A-F]{4}-[0-9A-F]{4}$", code);
        Assert.Equal(code, MachineIdGenerator.GetMachineId());
    }

    [Fact]
    public void SavedKeyLoadsBackTrimmed()
    {
        // Surrounding spaces and the trailing CRLF must be stripped on load.
        LicenseManager.SaveLicenseKey("  310517-ABCDEF12\r\n");
        Assert.Equal("310517-ABCDEF12", LicenseManager.LoadLicenseKey());
    }

    [Fact]
    public void LicenceIsNotValidWithoutKeyFileOrWithAKeyThatDoesNotValidate()
    {
        // With no key file, loading gives an empty string, not null or an exception.
        Assert.Equal("", LicenseManager.LoadLicenseKey());
        Assert.False(LicenseManager.IsLicenseValid());

        LicenseManager.SaveLicenseKey("999999-00000000");
        Assert.False(LicenseManager.IsLicenseValid());
    }
}
