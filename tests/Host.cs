using System.Net;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.Mvc.Testing.Handlers;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Infrastructure;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ReviewRewards.Tests;

/// <summary>The stand-in shop with the plug-in installed, fresh for each test.</summary>
public class Host : WebApplicationFactory<Program>
{
    /// <summary>A browser of the shop: the admin (customer 1) unless another customer is named, cookies kept.</summary>
    public HttpClient Browser(int customer = 1, string host = "localhost")
    {
        var cookies = new CookieContainer();
        cookies.Add(new Uri($"http://{host}"), new Cookie("Nop.customer", customer.ToString()));
        var client = CreateDefaultClient(new Uri($"http://{host}"), new RedirectHandler(), new CookieContainerHandler(cookies));
        return client;
    }

    /// <summary>Runs code against the host's services, as a request would.</summary>
    public async Task<T> Run<T>(Func<IServiceProvider, Task<T>> work)
    {
        using var scope = Services.CreateScope();
        EngineContext.Scope.Value = scope.ServiceProvider;
        try { return await work(scope.ServiceProvider); }
        finally { EngineContext.Scope.Value = null; }
    }

    public T Get<T>() where T : class => Run(sp => Task.FromResult(sp.GetRequiredService<T>())).Result;

    /// <summary>Posts the configure page's form with these fields (a checkbox left out is off) and returns the page shown.</summary>
    public static async Task<string> Save(HttpClient browser, params (string Name, string Value)[] fields)
    {
        var form = new FormUrlEncodedContent(fields.Select(f => new KeyValuePair<string, string>(f.Name, f.Value)));
        return await (await browser.PostAsync("/Admin/ReviewRewardsSettings/Configure", form)).Content.ReadAsStringAsync();
    }
}
