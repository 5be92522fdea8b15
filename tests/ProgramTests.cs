/*
 * Runs the btutil program's entry point in-process with BT_DEVICES pointing at a device file, or
 * unset, and compares the console text it writes with the expected text for the scan, info and
 * pair commands.
 */
using System;
using System.IO;
using System.Reflection;
using Xunit;

public class ProgramTests
{
    /// <summary>
    /// BT_DEVICES is set before each run because the stub reads it anew on every call. Console
    /// output goes to a fresh StringWriter, so each result holds only that run's text. The
    /// arguments are split on spaces, so "pair X 0000" reaches the program as three arguments.
    /// </summary>
    static string Run(string args, string devices = "devices.txt")
    {
        Environment.SetEnvironmentVariable("BT_DEVICES", devices);
        var output = new StringWriter();
        Console.SetOut(output);
        Assembly.Load("btutil").EntryPoint.Invoke(null, new object[] { args.Split(' ') });
        return output.ToString();
    }

    [Fact]
    public void ScanListsTheDevicesInRange()
    {
        string output = Run("scan");
        Assert.StartsWith("Cuffia - 0099880D0001\nAuricolare - 0099880E0002\n", output);
        // Empty entries are dropped, so the trailing newline adds no line to the count of eight.
        Assert.Equal(8, output.Split('\n', StringSplitOptions.RemoveEmptyEntries).Length);
    }

    [Fact]
    public void InfoShowsTheLocalRadioOrNothing()
    {
        Assert.Equal("Local device: 00A0C9112233\nLocal device name: PC di prova\n", Run("info"));
        // With BT_DEVICES unset the stub has no radio, so PrimaryRadio is null and the program is
        // expected to print nothing.
        Assert.Equal("", Run("info", null));
    }

    [Theory]
    [InlineData("pair 00:99:88:0D:00:01 0000", "Legacy Authentication\nRicevuta richiesta di autenticazione da: 0099880D0001\nDevice Accoppiato: True\n")]
    [InlineData("pair 00997788A1B2 0000", "Legacy Authentication\nRicevuta richiesta di autenticazione da: 00997788A1B2\nDevice Accoppiato: True\n")]
    [InlineData("pair 001A7DDA7117 0000", "Passkey\nPasskey\nDevice Accoppiato: False\n")]
    [InlineData("pair 001A7DDA7113 0000", "Show User Numeric Comparison: 482915\nDevice Accoppiato: True\n")]
    [InlineData("pair 001A7DDA7114 0000", "Just Works Numeric Comparison\nDevice Accoppiato: True\n")]
    [InlineData("pair AABBCCDDEEFF 0000", "Device Accoppiato: False\n")]
    [InlineData("pair 0099880D0001", "No valid argument\n")]
    public void PairAnswersThroughTheHandler(string args, string expected)
    {
        Assert.Equal(expected, Run(args));
    }
}
