using Autofac;
using Oblatix.ManicTime.Server.Ui;

namespace Oblatix.ManicTime.Server.Authentication.ManicTime;

/// <summary>
/// Registers the sign-in of ManicTime users and the store of their data protection keys.
/// </summary>
public class ManicTimeAuthenticationModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterType<UiRequestAuthenticationMiddleware>();
        builder.RegisterType<FileXmlRepository>().SingleInstance();
    }
}
