// Stand-in for the plug-in vendor's licence server (not part of nopCommerce): it cannot be had here, so it refuses every serial number.
namespace Nop.Services.Licensing
{
    public record LicenceAnswer(bool Registered, bool Expired);

    public static class LicenceServer
    {
        /// <summary>Asks about a serial number for a store's URL: never registered, never expired.</summary>
        public static Task<LicenceAnswer> CheckAsync(string serialNumber, string storeUrl) => Task.FromResult(new LicenceAnswer(false, false));
    }
}
