/*
 * Smoke test: a fresh host serves the storefront home page and an admin page that lists the
 * plug-in as installed at version 1.00.
 */
namespace ReviewRewards.Tests;

public class FoundationTests
{
    [Fact]
    public async Task HostStartsWithThePluginInstalled()
    {
        using var host = new Host();
        var browser = host.Browser();

        Assert.Contains("Welcome to our store", await browser.GetStringAsync("/"));
        Assert.Contains("Review rewards 1.00: <span class=\"state\">Installed</span>", await browser.GetStringAsync("/Admin"));
    }
}
