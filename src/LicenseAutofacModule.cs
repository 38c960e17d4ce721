using Autofac;

class LicenseAutofacModule : Module
{
    protected override void Load(ContainerBuilder containerBuilder)
    {
        containerBuilder.RegisterType<FileLicenseProvider>().SingleInstance();
        containerBuilder.RegisterType<LicenseValidator2>().As<LicenseValidator>().SingleInstance();
        containerBuilder.RegisterType<LicenseResolver>().SingleInstance();
        containerBuilder.RegisterType<LicenseSettingsUpdater>().As<ILicenseWriter>();
    }
}
