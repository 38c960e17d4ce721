/*
 * Adds the UI request authentication middleware to the ASP.NET Core request pipeline.
 */
using Microsoft.AspNetCore.Builder;

namespace Oblatix.ManicTime.Server.Ui;

public static class UiConfigurationExtensions
{
    /// <summary>
    /// The middleware runs only for requests that reach the pipeline after this call, so
    /// registration order matters.
    /// </summary>
    public static IApplicationBuilder UseUi(this IApplicationBuilder app)
    {
        return app.UseMiddleware<UiRequestAuthenticationMiddleware>();
    }
}
