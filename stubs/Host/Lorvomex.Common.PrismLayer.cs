// Stand-in for the ERP host's types (the host is not on these machines).
using System;
using Prism.Ioc;
using Prism.Modularity;
using Unity;
using Unity.Lifetime;

namespace Lorvomex.Common.PrismLayer;

public abstract class PrismBaseModule : IModule
{
    protected readonly IUnityContainer unityContainer;

    protected PrismBaseModule(IUnityContainer container)
    {
        this.unityContainer = container;
    }

    public virtual void RegisterTypes(IContainerRegistry containerRegistry) { }

    public abstract void OnInitialized(IContainerProvider containerProvider);
}

public interface IPostInitializableModule
{
    void PostInitialize();
}

public interface IModulesContainer
{
    void Register(PrismBaseModule module);
}

public class ModuleInitializeScope : IDisposable
{
    public ModuleInitializeScope(PrismBaseModule module)
    {
        this.Module = module;
    }

    public PrismBaseModule Module { get; }

    public void Dispose() { }
}

public static class CommonRegistration
{
    private static readonly object sync = new object();

    public static void RegisterTypeWithOurPolicy<TFrom, TTo>(IUnityContainer container) where TTo : TFrom =>
        RegisterTypeWithOurPolicy<TFrom, TTo>(container, null, null);

    public static void RegisterTypeWithOurPolicy<TFrom, TTo>(IUnityContainer container, ITypeLifetimeManager lifetimeManager) where TTo : TFrom =>
        RegisterTypeWithOurPolicy<TFrom, TTo>(container, null, lifetimeManager);

    public static void RegisterTypeWithOurPolicy<TFrom, TTo>(IUnityContainer container, string name, ITypeLifetimeManager lifetimeManager) where TTo : TFrom
    {
        lock (sync)
        {
            container.RegisterType<TFrom, TTo>(name, lifetimeManager);
        }
    }

    public static bool ThreadSafeIsRegistered<T>(IUnityContainer container)
    {
        lock (sync)
        {
            return container.IsRegistered<T>();
        }
    }
}
