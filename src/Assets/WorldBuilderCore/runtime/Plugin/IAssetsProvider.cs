namespace WorldBuilder.Plugins
{
    // Implemented by the plugins that provide assets
    public interface IAssetsProvider
    {
    }
}
