using MelveVo.Plugin.Payments.SezzleHostedCheckout.Services;
using MelveVo.Plugin.Payments.SezzleHostedCheckout;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Infrastructure;
using Nop.Web.Framework.Infrastructure.Extensions;

namespace MelveVo.Plugin.Payments.SezzleHostedCheckout.Infrastructure;

/// <summary>
/// Represents object for the configuring services on application startup
/// </summary>
public class NopStartup : INopStartup
{
    #region Methods

    public void ConfigureServices(IServiceCollection services, IConfiguration configuration)
    {
        services.AddHttpClient<SezzleHttpClient>().WithProxy();
        services.AddScoped<TestDataPlugin>();
        services.AddScoped<ZENDATRALogger>(serviceProvider => new ZENDATRALogger(isActivated: true));
    }

    public void Configure(IApplicationBuilder application)
    {
       
    }

    /// <summary>
    /// Gets order of this startup configuration implementation
    /// </summary>
    public int Order => 101;
    #endregion
}
