/*
 * Drives the plug-in's lifecycle through the admin pages and services: install, uninstall,
 * reinstall and update, plus the admin menu, the plug-in list's configure link and the warnings
 * page. State reads four signs of an installed plug-in in one scope: the German menu text, whether
 * the enabled setting exists, whether the widget is active, and how many of its two message
 * templates exist. Each test builds its own Host, so changes made through the browser or the
 * services stay within that test.
 */
using MelveVo.Plugin.Referral.ReviewRewards;
using MelveVo.Plugin.Referral.ReviewRewards.Services;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Domain.Cms;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Messages;

namespace ReviewRewards.Tests;

public class LifecycleTests
{
    /// <summary>
    /// This key is looked up in language 2. The assertions show that once the resource is gone, the
    /// lookup returns the key itself.
    /// </summary>
    private const string MenuResource = "Review.Rewards.Menu.ReviewRewardsMenu";

    private static Task<(string Resource, bool Settings, bool Widget, int Templates)> State(Host host) => host.Run(async sp =>
    (
        await sp.GetRequiredService<ILocalizationService>().GetResourceAsync(MenuResource, 2),
        await sp.GetRequiredService<ISettingService>().GetSettingAsync("reviewrewardssettings.enabled") != null,
        (await sp.GetRequiredService<ISettingService>().LoadSettingAsync<WidgetSettings>()).ActiveWidgetSystemNames.Contains("MelveVo.ReferralReviewRewards"),
        (await sp.GetRequiredService<IMessageTemplateService>().GetMessageTemplatesByNameAsync(MessageTemplateAddPoints.SystemName)).Count +
        (await sp.GetRequiredService<IMessageTemplateService>().GetMessageTemplatesByNameAsync(MessageTemplateRemovePoints.SystemName)).Count
    ));

    [Fact]
    public async Task UninstallRemovesWhatInstallAdds()
    {
        using var host = new Host();
        var browser = host.Browser();
        await Host.Save(browser, ("Enabled", "true"), ("SolicitationMessage", "Review us"), ("CheckedWidgetZones", "home_page_bottom"), ("CheckedWidgetZones", "header_menu_before"));
        Assert.Contains("review-rewards-menu", await browser.GetStringAsync("/"));
        Assert.Equal(("Review rewards", true, true, 2), await State(host));

        // Uninstall answers with the plug-in list, where the plug-in now reads Not installed.
        Assert.Contains("Not installed", await (await browser.PostAsync("/Admin/Plugin/Uninstall/MelveVo.ReferralReviewRewards", null)).Content.ReadAsStringAsync());
        Assert.Equal((MenuResource, false, false, 0), await State(host));
        Assert.DoesNotContain("review-rewards", await browser.GetStringAsync("/"));
        Assert.DoesNotContain("MelveVo.ReferralReviewRewards", await browser.GetStringAsync("/Admin/Common/Warnings"));

        // Reinstalling brings back the defaults, not the values saved above. The licence warning
        // returns, and the home page shows the popup but not the menu that appeared after the
        // first save.
        await browser.PostAsync("/Admin/Plugin/Install/MelveVo.ReferralReviewRewards", null);
        Assert.Equal(("Review rewards", true, true, 2), await State(host));
        Assert.Contains("MelveVo.ReferralReviewRewards: the licence is not registered.", await browser.GetStringAsync("/Admin/Common/Warnings"));
        var home = await browser.GetStringAsync("/");
        Assert.Contains("review-rewards-popup", home);
        Assert.DoesNotContain("review-rewards-menu", home);
    }

    [Fact]
    public async Task UpdateAddsMissingResourcesAndKeepsChangedOnes()
    {
        using var host = new Host();
        var localization = host.Get<ILocalizationService>();
        await localization.DeleteLocaleResourcesAsync(new[] { MenuResource });
        await localization.AddOrUpdateLocaleResourceAsync(new Dictionary<string, string> { ["Review.Rewards.Menu.Configuration"] = "Einstellungen" }, 2);

        // ContinueWith turns the plain Task from UpdateAsync into the Task<int> that Run needs;
        // the 0 is thrown away.
        await host.Run(sp => sp.GetRequiredService<ReviewRewardsPlugin>().UpdateAsync("1.00", "1.01").ContinueWith(_ => 0));

        // The deleted resource comes back, while the German edit made above survives the update.
        Assert.Equal("Review rewards", await localization.GetResourceAsync(MenuResource, 2));
        Assert.Equal("Einstellungen", await localization.GetResourceAsync("Review.Rewards.Menu.Configuration", 2));
    }

    [Fact]
    public async Task MenuAndConfigureLinkReachTheirPages()
    {
        using var host = new Host();
        var browser = host.Browser();
        var admin = await browser.GetStringAsync("/Admin");

        Assert.Contains("<a href=\"/Admin/ProductReview/List\">Review history</a>", admin);
        Assert.Contains("<a href=\"/Admin/ReviewRewardsSettings/Configure\">Configuration</a>", admin);
        // The plug-in list's configure link is absolute and built on the host the browser used.
        Assert.Contains("class=\"configure\" href=\"http://localhost/Admin/ReviewRewardsSettings/Configure\"", admin);
        Assert.Contains("<h1>Product reviews</h1>", await browser.GetStringAsync("/Admin/ProductReview/List"));
        Assert.Contains("name=\"CheckedWidgetZones\"", await browser.GetStringAsync("http://localhost/Admin/ReviewRewardsSettings/Configure"));
    }

    [Fact]
    public async Task MenuIsHiddenFromACustomerWithoutThePermission()
    {
        using var host = new Host();

        // Customer 2 lacks the permission behind the menu, so its entries are left out of the
        // admin page.
        Assert.DoesNotContain("Review history", await host.Browser(customer: 2).GetStringAsync("/Admin"));
    }

    [Fact]
    public async Task WarningsPageShowsTheLicenceWarning()
    {
        using var host = new Host();

        Assert.Contains("MelveVo.ReferralReviewRewards: the licence is not registered.", await host.Browser().GetStringAsync("/Admin/Common/Warnings"));
    }
}
