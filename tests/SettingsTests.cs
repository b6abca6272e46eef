/*
 * Exercises the configure page: what it shows, how a save changes ReviewRewardsSettings, per-store
 * overrides, access control and the debug log. Load reads the settings in a fresh scope, where
 * store 0 means the values shared by all stores. Saves go through Host.Save, so a field left out,
 * such as a checkbox, counts as unticked. Each test starts from its own Host, with the plug-in
 * enabled, 0 points and a cookie time of 1825.
 */
using MelveVo.Plugin.Referral.ReviewRewards;
using Microsoft.Extensions.DependencyInjection;
using Nop.Services.Configuration;
using Nop.Services.Localization;

namespace ReviewRewards.Tests;

public class SettingsTests
{
    private const string Page = "/Admin/ReviewRewardsSettings/Configure";

    private static Task<ReviewRewardsSettings> Load(Host host, int storeId = 0) =>
        host.Run(sp => sp.GetRequiredService<ISettingService>().LoadSettingAsync<ReviewRewardsSettings>(storeId));

    [Fact]
    public async Task ConfigurePageShowsTheSettings()
    {
        using var host = new Host();
        var page = await host.Browser().GetStringAsync(Page);

        Assert.Contains("id=\"TimeExpiredForCookiePopUpPage\" name=\"TimeExpiredForCookiePopUpPage\" type=\"text\" value=\"1825\"", page);
        // admin_customer_details_block is rendered as checked, while home_page_bottom has no
        // checked attribute, so it starts unticked.
        Assert.Contains("value=\"admin_customer_details_block\" checked=\"checked\"", page);
        Assert.Contains("value=\"home_page_bottom\" /> home_page_bottom", page);
        Assert.Contains("name=\"Locales[1].LanguageId\" type=\"hidden\" value=\"2\"", page);
        Assert.Contains("href=\"/Admin/MessageTemplate/Edit/1\"", page);
        Assert.Contains("href=\"/Admin/MessageTemplate/Edit/2\"", page);
        Assert.Contains("alert-error\">The review rewards plug-in is not registered", page);
        // No override checkboxes appear while the scope is all stores.
        Assert.DoesNotContain("Enabled_OverrideForStore", page);
    }

    [Fact]
    public async Task SaveAppliesItsRules()
    {
        using var host = new Host();
        // Each value tests one rule: negative points become 0, a cookie time of 0 falls back to
        // 1825, zones are joined in posted order with a trailing comma, and the serial number is
        // trimmed.
        var page = await Host.Save(host.Browser(), ("Enabled", "true"), ("Points", "-5"), ("TimeExpiredForCookiePopUpPage", "0"),
            ("CheckedWidgetZones", "home_page_bottom"), ("CheckedWidgetZones", "header_menu_before"), ("SerialNumber", "  AB-12  "),
            ("Locales[0].LanguageId", "1"), ("Locales[0].SolicitationMessage", "Review us"), ("Locales[1].LanguageId", "2"), ("Locales[1].SolicitationMessage", "Bewerten Sie uns"));

        var settings = await Load(host);
        Assert.Equal((0, 1825, "home_page_bottom,header_menu_before,", "AB-12"), (settings.Points, settings.TimeExpiredForCookiePopUpPage, settings.WidgetZones, settings.SerialNumber));
        // The German text is read as the setting's localized value for language 2 and store 0,
        // with no fallback to the default value.
        Assert.Equal("Bewerten Sie uns", await host.Get<ILocalizationService>().GetLocalizedSettingAsync(settings, s => s.SolicitationMessage, 2, 0, false));
        Assert.Contains("alert-success\">The settings have been saved.", page);
        Assert.Contains("id=\"Points\" name=\"Points\" type=\"text\" value=\"0\"", page);
        Assert.Contains("Bewerten Sie uns</textarea>", page);
    }

    [Fact]
    public async Task StoreOverrideIsSavedOnlyWhenTicked()
    {
        using var host = new Host();
        var browser = host.Browser();
        // This GET switches the active store scope to store 2 for the saves that follow, which
        // also post that scope.
        await browser.GetAsync("/Admin/Setting/ChangeStoreScopeConfiguration/2");

        var page = await Host.Save(browser, ("ActiveStoreScopeConfiguration", "2"), ("Enabled", "true"), ("Points", "7"), ("Points_OverrideForStore", "true"));
        Assert.Equal((7, 0), ((await Load(host, 2)).Points, (await Load(host, 1)).Points));
        Assert.Contains("id=\"Points_OverrideForStore\" name=\"Points_OverrideForStore\" type=\"checkbox\" value=\"true\"", page);

        // Saving without the override ticked deletes store 2's own value instead of writing 9, so
        // loading store 2 falls back to the shared 0.
        await Host.Save(browser, ("ActiveStoreScopeConfiguration", "2"), ("Enabled", "true"), ("Points", "9"));
        Assert.Equal(0, (await Load(host, 2)).Points);
        Assert.False(await host.Get<ISettingService>().SettingExistsAsync(new ReviewRewardsSettings(), s => s.Points, 2));
    }

    [Fact]
    public async Task InvalidInputLeavesTheSettingsUnchanged()
    {
        using var host = new Host();
        // "many" cannot bind to the integer Points, so the whole save is refused, including
        // Enabled false, and the form is shown again.
        var page = await Host.Save(host.Browser(), ("Enabled", "false"), ("Points", "many"));

        Assert.True((await Load(host)).Enabled);
        Assert.DoesNotContain("alert-success", page);
        Assert.Contains("name=\"CheckedWidgetZones\"", page);
    }

    [Fact]
    public async Task SavedZonesReachTheShopAtOnce()
    {
        using var host = new Host();
        var browser = host.Browser();
        Assert.DoesNotContain("review-rewards-solicitation", await browser.GetStringAsync("/"));

        await Host.Save(browser, ("Enabled", "true"), ("SolicitationMessage", "Review us"), ("CheckedWidgetZones", "home_page_bottom"));

        var page = await browser.GetStringAsync("/");
        // Cutting the page at the welcome heading checks that the message renders below it, in
        // home_page_bottom.
        Assert.Contains("<div class=\"review-rewards-solicitation\">Review us</div>", page[page.IndexOf("<h1>Welcome")..]);
    }

    [Fact]
    public async Task CustomerWithoutThePermissionIsDenied()
    {
        using var host = new Host();
        var browser = host.Browser(customer: 2);

        Assert.Contains("<h1>Access denied</h1>", await browser.GetStringAsync(Page));
        Assert.Contains("<h1>Access denied</h1>", await Host.Save(browser, ("Enabled", "false")));
        Assert.True((await Load(host)).Enabled);
    }

    [Fact]
    public async Task DebugLogIsWrittenDownloadedAndCleared()
    {
        using var host = new Host();
        var browser = host.Browser();
        var logFile = Path.Combine(host.Get<Nop.Core.Infrastructure.INopFileProvider>().MapPath("~/App_Data/Logs"), "MelveVo.ReferralReviewRewards.log");
        // Deleting any old log first makes the next call find no file. Its RequestUri shows where
        // the redirect handler ended up, here the configure page.
        if (File.Exists(logFile))
            File.Delete(logFile);
        Assert.EndsWith(Page, (await browser.GetAsync("/Admin/ReviewRewardsSettings/GetLogFile")).RequestMessage.RequestUri.AbsolutePath);

        await Host.Save(browser, ("Enabled", "true"), ("showDebugInfo", "true"), ("SolicitationMessage", "Review us"), ("CheckedWidgetZones", "home_page_bottom"));
        await browser.GetStringAsync("/");
        // With debug info on, rendering the home page's zone writes a line naming that zone to the
        // log.
        Assert.Contains("widget zone 'home_page_bottom'", await browser.GetStringAsync("/Admin/ReviewRewardsSettings/GetLogFile"));

        Assert.EndsWith(Page, (await browser.GetAsync("/Admin/ReviewRewardsSettings/ClearLogFile")).RequestMessage.RequestUri.AbsolutePath);
        Assert.Equal("", await browser.GetStringAsync("/Admin/ReviewRewardsSettings/GetLogFile"));
    }
}
