/*
 * Exercises the admin tab that lists reviews for one product or customer, sending HTTP requests
 * through a fresh Host per test. List posts a form-encoded search to the content-list endpoint and
 * parses the JSON reply. Ids then reads one integer property from each row of that reply's Data
 * array. The tests cover the button markup on edit pages, the script inside the tab content,
 * paging, the uninstalled plugin, entity id zero and a user without the permission.
 */
using System.Net;
using System.Text.Json;

namespace ReviewRewards.Tests;

public class TabStripTests
{
    /// <summary>
    /// Start and Length are the paging window, and Draw is fixed at "4" so that ListIsPaged can
    /// check it is echoed back unchanged.
    /// </summary>
    private static async Task<JsonElement> List(HttpClient browser, string group, int id, int start = 0, int length = 15)
    {
        var search = new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["EntityGroup"] = group, ["EntityId"] = id.ToString(), ["Start"] = start.ToString(), ["Length"] = length.ToString(), ["Draw"] = "4"
        });
        // The status code is never checked, so an error page would fail here as a JSON parse
        // exception rather than as an assertion.
        return JsonDocument.Parse(await (await browser.PostAsync("/Admin/ReviewRewardsAdmin/AdminTabStripContentList", search)).Content.ReadAsStringAsync()).RootElement;
    }

    private static IEnumerable<int> Ids(JsonElement list, string property) => list.GetProperty("Data").EnumerateArray().Select(r => r.GetProperty(property).GetInt32());

    [Fact]
    public async Task ProductPageButtonShowsThatProductsReviews()
    {
        using var host = new Host();
        var browser = host.Browser();
        var page = WebUtility.HtmlDecode(await browser.GetStringAsync("/Admin/Product/Edit/1"));

        // The page was HTML-decoded above, so the attribute is matched with plain quotes; the
        // customer test matches the encoded form instead.
        Assert.Contains("onclick=\"sendReviewRewardBtnAction(\"melvevo-Plugin-Referral-ReviewRewards\", {\"EntityId\": 1, \"EntityGroup\" : \"Products\"})\"", page);
        Assert.Contains("function sendReviewRewardBtnAction(formId, entity)", page);
        var content = await browser.GetStringAsync("/Admin/ReviewRewardsAdmin/AdminTabStripContent?entitygroup=Products&entityid=1");
        Assert.Contains("var search = { EntityGroup: \"Products\", EntityId: 1, Start: start, Length: length, Draw: 1 };", content);
        // Both returned rows carry ProductId 1, which shows the list is filtered to the requested
        // product.
        Assert.Equal(new[] { 1, 1 }, Ids(await List(browser, "Products", 1), "ProductId"));
    }

    [Fact]
    public async Task CustomerPageShowsThatCustomersReviews()
    {
        using var host = new Host();
        var browser = host.Browser();

        Assert.Contains("{&quot;EntityId&quot;: 2, &quot;EntityGroup&quot; : &quot;Customers&quot;}", await browser.GetStringAsync("/Admin/Customer/Edit/2"));
        Assert.Equal(new[] { 3, 1 }, Ids(await List(browser, "Customers", 2), "Id"));
    }

    [Fact]
    public async Task ListIsPaged()
    {
        using var host = new Host();
        var list = await List(host.Browser(), "Products", 2, start: 1, length: 1);

        // Draw 4 is echoed from List, and RecordsTotal 2 counts every review for product 2 even
        // though start 1 and length 1 return a single row.
        Assert.Equal((4, 2), (list.GetProperty("Draw").GetInt32(), list.GetProperty("RecordsTotal").GetInt32()));
        Assert.Equal(new[] { 3 }, Ids(list, "Id"));
    }

    [Fact]
    public async Task NothingIsAddedWhenThePluginIsUninstalled()
    {
        using var host = new Host();
        var browser = host.Browser();
        await browser.PostAsync("/Admin/Plugin/Uninstall/MelveVo.ReferralReviewRewards", null);

        Assert.DoesNotContain("sendReviewRewardBtnAction", await browser.GetStringAsync("/Admin/Product/Edit/1"));
    }

    [Fact]
    public async Task EntityIdZeroAndMissingPermissionGiveNoReviews()
    {
        using var host = new Host();

        // With entity id zero the tab content comes back as an empty body rather than a script.
        Assert.Equal("", await host.Browser().GetStringAsync("/Admin/ReviewRewardsAdmin/AdminTabStripContent?entitygroup=Products&entityid=0"));
        Assert.Empty(Ids(await List(host.Browser(), "Products", 0), "Id"));
        // The browser for customer 2 is refused by the permission check.
        Assert.Contains("<h1>Access denied</h1>", await host.Browser(customer: 2).GetStringAsync("/Admin/ReviewRewardsAdmin/AdminTabStripContent?entitygroup=Products&entityid=1"));
    }
}
