/*
 * Checks the storefront widgets that the plugin settings drive: the solicitation message in ticked
 * zones, its per-language and per-store overrides, the pop-up and its cookie, and the header menu
 * link. Start builds a host and browser and saves the given fields with Enabled=true put first. It
 * returns the host undisposed, so each caller takes ownership with a using declaration.
 */
using MelveVo.Plugin.Referral.ReviewRewards;

namespace ReviewRewards.Tests;

public class WidgetTests
{
    /// <summary>
    /// This is the cookie the pop-up sets, and the pop-up test picks the Set-Cookie header that
    /// starts with this name followed by "=true".
    /// </summary>
    private const string Cookie = "melvevo.reviewrewards.popupwindow";

    private static async Task<(Host, HttpClient)> Start(params (string, string)[] fields)
    {
        var host = new Host();
        var browser = host.Browser();
        // Prepend puts Enabled first, so every test that goes through Start runs with the plugin
        // switched on.
        await Host.Save(browser, fields.Prepend(("Enabled", "true")).ToArray());
        return (host, browser);
    }

    [Fact]
    public async Task SolicitationMessageShowsInTheTickedZoneInTheWorkingLanguage()
    {
        var (host, browser) = await Start(("SolicitationMessage", "Review us"), ("CheckedWidgetZones", "productdetails_bottom"),
            ("Locales[0].LanguageId", "2"), ("Locales[0].SolicitationMessage", "Bewerten Sie uns"));
        using var _ = host;

        var page = await browser.GetStringAsync("/product/1");
        // ReplaceLineEndings makes the expected CRLF match whatever line endings the rendered view
        // uses.
        Assert.Contains("<h1>Blue shirt</h1>\r\n<div class=\"review-rewards-solicitation\">Review us</div>", page.ReplaceLineEndings("\r\n"));
        Assert.DoesNotContain("review-rewards-solicitation", await browser.GetStringAsync("/"));
        // The admin shipment zone resolves to the admin view component and not the storefront one.
        Assert.Equal("ReviewRewardsAdmin", host.Get<ReviewRewardsPlugin>().GetWidgetViewComponentName("admin_order_shipment_details_block"));

        // Switching the working language to 2 selects the Locales[0] text saved for that language.
        await browser.GetAsync("/changelanguage/2");
        Assert.Contains(">Bewerten Sie uns</div>", await browser.GetStringAsync("/product/1"));
    }

    [Fact]
    public async Task EachStoreShowsItsOwnMessage()
    {
        var (host, browser) = await Start(("SolicitationMessage", "Review us"), ("CheckedWidgetZones", "home_page_bottom"));
        using var _ = host;
        // Choosing store scope 2 makes the next save apply to that store alone, while the override
        // flag keeps store 1 on "Review us".
        await browser.GetAsync("/Admin/Setting/ChangeStoreScopeConfiguration/2");
        await Host.Save(browser, ("ActiveStoreScopeConfiguration", "2"), ("Enabled", "true"), ("SolicitationMessage", "Review the second store"), ("SolicitationMessage_OverrideForStore", "true"));

        Assert.Contains(">Review the second store</div>", await host.Browser(host: "store2.local").GetStringAsync("/"));
        Assert.Contains(">Review us</div>", await browser.GetStringAsync("/"));
    }

    [Fact]
    public async Task NothingShowsWhenThePluginIsDisabled()
    {
        using var host = new Host();
        var browser = host.Browser();
        // Host.Save is called directly without Enabled, so the plugin stays off even with a
        // message and a zone set.
        await Host.Save(browser, ("SolicitationMessage", "Review us"), ("EnablePopUpPageMessage", "true"), ("CheckedWidgetZones", "home_page_bottom"));

        Assert.DoesNotContain("review-rewards", await browser.GetStringAsync("/"));
    }

    [Fact]
    public async Task PopUpShowsOnEveryPageOnceUntilItsCookieExpires()
    {
        var (host, browser) = await Start(("EnablePopUpPageMessage", "true"), ("SolicitationMessagePopUp", "Earn points"), ("TimeExpiredForCookiePopUpPage", "3"));
        using var _ = host;

        var response = await browser.GetAsync("/product/2");
        Assert.Contains("id=\"review-rewards-popup\"", await response.Content.ReadAsStringAsync());
        var cookie = response.Headers.GetValues("Set-Cookie").Single(c => c.StartsWith(Cookie + "=true"));
        // The expiry should be today plus TimeExpiredForCookiePopUpPage days; with 3, the header
        // must contain the date three days ahead in invariant "dd MMM yyyy" form.
        Assert.Contains(DateTime.UtcNow.AddDays(3).ToString("dd MMM yyyy", System.Globalization.CultureInfo.InvariantCulture), cookie);

        // The same browser is expected to send the cookie back, so the pop-up is not rendered a
        // second time.
        Assert.DoesNotContain("review-rewards-popup", await browser.GetStringAsync("/"));
    }

    [Fact]
    public async Task PopUpOnlyOnTheHomePage()
    {
        var (host, browser) = await Start(("EnablePopUpPageMessage", "true"), ("EnablePopUpPageMessageOnlyOnMainPage", "true"), ("SolicitationMessagePopUp", "Earn points"));
        using var _ = host;

        Assert.DoesNotContain("review-rewards-popup", await browser.GetStringAsync("/product/1"));
        Assert.Contains("<p>Earn points</p>", await browser.GetStringAsync("/"));
    }

    [Fact]
    public async Task NoPopUpWhenItIsDisabled()
    {
        // EnablePopUpPageMessage is left unset, so the pop-up stays off even though a message is
        // saved.
        var (host, browser) = await Start(("SolicitationMessagePopUp", "Earn points"));
        using var _ = host;

        Assert.DoesNotContain("review-rewards-popup", await browser.GetStringAsync("/"));
    }

    [Fact]
    public async Task HeaderMenuWidgetLinksToTheRewardPoints()
    {
        var (host, browser) = await Start(("SolicitationMessage", "Review us"), ("CheckedWidgetZones", "header_menu_before"));
        using var _ = host;

        Assert.Contains("<a class=\"review-rewards-menu\" href=\"/rewardpoints/history\">Reward points for reviews</a>", await browser.GetStringAsync("/"));
        // The page the menu links to shows a balance of 0 for the browsing customer.
        Assert.Contains("Balance: <span class=\"balance\">0</span>", await browser.GetStringAsync("/rewardpoints/history"));
    }
}
