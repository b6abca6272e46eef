/*
 * Covers approving and disapproving product reviews through the plug-in's admin endpoints, and the
 * reward points and emails that follow. Start builds a host and saves the settings through the
 * configure form. It hands back both host and browser, so each test disposes the host itself.
 * ChangeStatus posts the review's current approval state, and the endpoint switches it. In the
 * host's starting data, review 1 is unapproved and written by customer 2, review 2 is approved and
 * written by customer 3, and review 4 is a guest's.
 */
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Messages;
using Nop.Core.Domain.Orders;
using Nop.Data;
using Nop.Services.Configuration;
using Nop.Services.Messages;

namespace ReviewRewards.Tests;

public class ReviewTests
{
    private const string Approve = "/Admin/ReviewRewardsAdmin/ChangeReviewStatus";

    private static async Task<(Host, HttpClient)> Start(int points = 10, int? validity = null)
    {
        var host = new Host();
        var browser = host.Browser();
        // A null validity is posted as an empty field rather than left out.
        await Host.Save(browser, ("Enabled", "true"), ("Points", points.ToString()), ("PointsValidity", validity?.ToString() ?? ""));
        return (host, browser);
    }

    /// <summary>
    /// isApproved is the state before the click, just as the edit page's button passes it;
    /// bool.ToString sends True or False.
    /// </summary>
    private static Task<HttpResponseMessage> ChangeStatus(HttpClient browser, int reviewId, bool isApproved) =>
        browser.PostAsync(Approve, new FormUrlEncodedContent(new Dictionary<string, string> { ["productReviewId"] = reviewId.ToString(), ["isApproved"] = isApproved.ToString() }));

    private static IList<RewardPointsHistory> History(Host host, int customerId) =>
        host.Get<Repository<RewardPointsHistory>>().Table.Where(h => h.CustomerId == customerId).ToList();

    [Fact]
    public async Task DetailsButtonApprovesPaysPointsAndQueuesTheEmail()
    {
        var (host, browser) = await Start(points: 10, validity: 30);
        using var _ = host;
        var template = (await host.Get<IMessageTemplateService>().GetMessageTemplatesByNameAsync("FN.Referral.ReviewRewards.AddPoints"))[0];
        // The body is changed on the fetched template with no save call. The email body expected
        // below shows that the change was picked up.
        template.Body = "%Store.Name%|%Customer.Email%|%Product.Name%|%ProductReview.Title%|%ActivePointsValidity%";

        var page = await browser.GetStringAsync("/Admin/ProductReview/Edit/1");
        Assert.Contains(">Approve and reward</button>", page);
        Assert.Contains("{ productReviewId: 1, isApproved: false }", page);
        Assert.Equal("{\"Result\":true,\"Text\":\"\"}", await (await ChangeStatus(browser, 1, false)).Content.ReadAsStringAsync());

        Assert.True(host.Get<Repository<ProductReview>>().GetById(1).IsApproved);
        // Approving updates the product's approved review count and rating sum. The count reaching
        // 2 shows one approved review was already counted.
        Assert.Equal((2, 9), (host.Get<Repository<Product>>().GetById(1).ApprovedTotalReviews, host.Get<Repository<Product>>().GetById(1).ApprovedRatingSum));
        var entry = Assert.Single(History(host, 2));
        Assert.Equal((10, 10, "Reward points for your review of Blaues Hemd"), (entry.Points, entry.PointsBalance, entry.Message));
        // The 30-day validity from Start sets the expiry. The window allows for the time that
        // passes between the approval and this check.
        Assert.InRange(entry.EndDateUtc.Value, DateTime.UtcNow.AddDays(29.9), DateTime.UtcNow.AddDays(30));
        var email = Assert.Single(host.Get<Repository<QueuedEmail>>().Table);
        Assert.Equal(("john@example.com", "Your store|john@example.com|Blaues Hemd|Fits well|10"), (email.To, email.Body));
        Assert.Contains("<div class=\"email\"><b>john@example.com</b>", await browser.GetStringAsync("/Admin/QueuedEmail/List"));
        Assert.Contains(">Revert the approval</button>", await browser.GetStringAsync("/Admin/ProductReview/Edit/1"));
    }

    [Fact]
    public async Task RevertTakesThePointsBack()
    {
        var (host, browser) = await Start(points: 10, validity: 30);
        using var _ = host;
        await ChangeStatus(browser, 1, false);

        await ChangeStatus(browser, 1, true);

        Assert.False(host.Get<Repository<ProductReview>>().GetById(1).IsApproved);
        var entry = History(host, 2).Last();
        // The removal entry has no expiry and brings the balance from 10 back to 0.
        Assert.Equal((-10, 0, null), (entry.Points, entry.PointsBalance, entry.EndDateUtc));
        Assert.StartsWith("Your store Points removed", host.Get<Repository<QueuedEmail>>().Table.Last().Subject);
        Assert.Contains("| -10 | 0 | Reward points taken back for your review of Blaues Hemd", await browser.GetStringAsync("/Admin/Customer/Edit/2"));
    }

    [Fact]
    public async Task ListButtonDisapprovesOnlyTheSelectedApprovedReviews()
    {
        var (host, browser) = await Start(points: 5);
        using var _ = host;
        var page = await browser.GetStringAsync("/Admin/ProductReview/List");
        Assert.Contains(">Disapprove selected (points taken back)</button>", page);
        Assert.Contains("class=\"checkboxGroups\" value=\"2\"", page);

        await browser.PostAsync("/Admin/ReviewRewardsAdmin/DisapproveSelected", new StringContent("selectedIds=1&selectedIds=2", null, "application/x-www-form-urlencoded"));

        var reviews = host.Get<Repository<ProductReview>>();
        Assert.Equal((false, false, true), (reviews.GetById(1).IsApproved, reviews.GetById(2).IsApproved, reviews.GetById(3).IsApproved));
        // Customer 2 gets no entry, because review 1 was never approved. Customer 3 gets a single
        // -5 entry, even though no award for review 2 was recorded in this host.
        Assert.Empty(History(host, 2));
        Assert.Equal(-5, Assert.Single(History(host, 3)).Points);
        Assert.Equal("jane@example.com", Assert.Single(host.Get<Repository<QueuedEmail>>().Table).To);
    }

    [Fact]
    public async Task NoPointsWhenPointsAreZeroOrTheShopsRewardPointsAreOff()
    {
        var (host, browser) = await Start(points: 0);
        using var _ = host;
        await ChangeStatus(browser, 1, false);
        Assert.Empty(History(host, 2));

        // Points go back to 10, so the check below isolates the shop-wide reward points switch.
        await Host.Save(browser, ("Enabled", "true"), ("Points", "10"));
        await host.Get<ISettingService>().SaveSettingAsync(new RewardPointsSettings { Enabled = false });
        // The earlier zero-point call approved the review, so true here disapproves it. With the
        // shop's reward points off, nothing is taken back and no email is queued.
        await ChangeStatus(browser, 1, true);
        Assert.Empty(History(host, 2));
        Assert.Empty(host.Get<Repository<QueuedEmail>>().Table);
    }

    [Fact]
    public async Task GuestReviewIsApprovedWithoutPoints()
    {
        var (host, browser) = await Start();
        using var _ = host;

        // Review 4 is a guest's, so the approval goes through without any reward points entry.
        await ChangeStatus(browser, 4, false);

        Assert.True(host.Get<Repository<ProductReview>>().GetById(4).IsApproved);
        Assert.Empty(host.Get<Repository<RewardPointsHistory>>().Table);
    }

    [Fact]
    public async Task UnknownReviewAndMissingPermissionAreRefused()
    {
        var (host, browser) = await Start();
        using var _ = host;

        Assert.Contains("\"Result\":false,\"Text\":\"No product review found with the specified id", await (await ChangeStatus(browser, 99, false)).Content.ReadAsStringAsync());
        // Customer 2 is redirected to the access-denied page, which the browser follows, and
        // review 1 stays unapproved.
        Assert.Contains("<h1>Access denied</h1>", await (await ChangeStatus(host.Browser(customer: 2), 1, false)).Content.ReadAsStringAsync());
        Assert.False(host.Get<Repository<ProductReview>>().GetById(1).IsApproved);
    }
}
