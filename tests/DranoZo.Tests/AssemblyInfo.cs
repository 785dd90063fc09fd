using Xunit;

// Forms state (Application.Current, Device.PlatformServices, DependencyService) is global.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
