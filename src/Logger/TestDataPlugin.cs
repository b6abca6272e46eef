/*
 * Runs a licence check for the current store's saved serial number and store location, and keeps
 * the answer as two flags along with the URL it sent. The constructor runs the check at once and
 * blocks until it returns.
 */
using System.Threading.Tasks;
using Nop.Core;
using Nop.Core.Infrastructure;
using Nop.Services.Configuration;
using Nop.Services.Licensing;

namespace MelveVo.Plugin.Referral.ReviewRewards.Logger;

/// <summary>
/// The licence check: the vendor's licence server answers for the saved serial number and this store's URL
/// </summary>
public class TestDataPlugin
{
    public TestDataPlugin()
    {
        RefreshRegister();
    }

    public bool IsExpired { get; private set; }

    public bool IsRegisted { get; private set; }

    public string StoreUrl { get; private set; }

    public void RefreshRegister()
    {
        RefreshRegisterAsync().GetAwaiter().GetResult();
    }

    public async Task RefreshRegisterAsync()
    {
        var store = await EngineContext.Current.Resolve<IStoreContext>().GetCurrentStoreAsync();
        // Settings are loaded for the current store's Id, so each store can hold its own serial
        // number.
        var settings = await EngineContext.Current.Resolve<ISettingService>().LoadSettingAsync<ReviewRewardsSettings>(store.Id);
        StoreUrl = EngineContext.Current.Resolve<IWebHelper>().GetStoreLocation();

        var answer = await LicenceServer.CheckAsync(settings.SerialNumber, StoreUrl);
        IsRegisted = answer.Registered;
        IsExpired = answer.Expired;
    }
}
