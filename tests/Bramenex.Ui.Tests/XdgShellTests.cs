/*
 * Builds XdgShell with a delegate that records each start request and an existence check that
 * fails for paths containing "gone". Rejected paths must start nothing; accepted ones start
 * xdg-open.
 */
using System.Diagnostics;
using Bramenex.Client.Platform;

namespace Bramenex.Ui.Tests;

/// <summary>The portable file shell hands xdg-open only a plain, existing file of a kind that opens.</summary>
public sealed class XdgShellTests
{
    [Fact]
    public void Only_a_plain_existing_file_of_an_opening_kind_reaches_xdg_open()
    {
        var started = new List<ProcessStartInfo>();
        IFileShell shell = new Bramenex.App.Program.XdgShell(started.Add, path => !path.Contains("gone"));

        // A ".." segment, a relative path, a script and a missing file are each refused.
        Assert.False(shell.Open("/home/a/../b/notiz.txt"));
        Assert.False(shell.Open("notiz.txt"));
        Assert.False(shell.Open("/home/a/run.sh"));
        Assert.False(shell.Open("/home/a/gone.txt"));
        shell.ShowInFolder("/home/a/../b/notiz.txt");
        shell.ShowInFolder("/home/a/gone.txt");
        // ShowInFolder on refused paths starts nothing either.
        Assert.Empty(started);

        Assert.True(shell.Open("/home/a/notiz.txt"));
        shell.ShowInFolder("/home/a/notiz.txt");
        // Opening passes the file itself, while ShowInFolder passes its folder "/home/a".
        Assert.Equal(["xdg-open /home/a/notiz.txt", "xdg-open /home/a"], started.Select(s => $"{s.FileName} {s.ArgumentList.Single()}"));
    }
}
