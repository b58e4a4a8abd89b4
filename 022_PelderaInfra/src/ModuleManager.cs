/*
 * Builds child modules through an Autofac container, starts them in order and stops them in
 * reverse, passing its own cancellation token to each.
 */
using Autofac;
using Autofac.Core;
using Autofac.Builder;

namespace Peldera.Infra;

[System.Obsolete("Only used by topaz should be deleted")]
public abstract class ModuleManager : Module
{
    private readonly List<Module> _modules;
    private readonly ContainerBuilder _containerBuilder;

    private IContainer _container;

    protected ModuleManager()
    {
        _modules = new List<Module>();
        _containerBuilder = new ContainerBuilder();
        // Lets modules take the manager's token as a constructor dependency.
        _containerBuilder.Register(_ => CancellationToken).As<CancellationToken>();
    }

    protected override async Task OnStartAsync()
    {
        foreach (Module module in _modules)
        {
            await module.StartAsync();
        }

        // Tasks start only after every module has finished OnStartAsync.
        foreach (Module module in _modules)
        {
            module.StartTasks();
        }
    }

    protected override async Task OnStopAsync()
    {
        // Cancelling first ends periodic tasks so each module's StopAsync can finish waiting for
        // them; failures of one module are swallowed so the rest still stop.
        CancellationTokenSource.Cancel();

        foreach (Module module in _modules.AsEnumerable().Reverse())
        {
            try
            {
                await module.StopAsync();
            }
            catch (Exception)
            {
            }
        }
    }
    
    protected void AddModules(params Type[] moduleTypes)
    {
        Ensure.NotNullOrEmpty(nameof(moduleTypes), moduleTypes);

        foreach (Type type in moduleTypes)
        {
            _containerBuilder.RegisterType(type)
                .AsSelf()
                .AsImplementedInterfaces()
                .SingleInstance()
                .PreserveExistingDefaults();
        }

        // Autofac allows a builder to be built only once, so LoadAutofacRegistrars must come
        // before this and AddModules can run only once.
        _container = _containerBuilder.Build();

        try
        {
            _modules.AddRange(moduleTypes.Select(type => (Module) _container.Resolve(type)));
        }
        catch (DependencyResolutionException dependencyResolutionException)
        {
            AutofacExtensions.HandleAndThrow(dependencyResolutionException);
        }

        foreach (Module module in _modules)
        {
            // Modules are still Creating right after resolution, which RegisterCancellationToken
            // requires.
            module.RegisterCancellationToken(CancellationToken);
        }
    }

    protected void LoadAutofacRegistrars(params Autofac.Module[] autofacRegistrars)
    {
        foreach (Autofac.Module module in autofacRegistrars)
        {
            _containerBuilder.RegisterModule(module);
        }
    }
}
