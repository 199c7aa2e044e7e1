using System;
namespace WorldBuilder.Plugins
{
    public abstract class PluginBase
    {
        // ---------- Listing ----------
        // Display the name in plugin lists
        public virtual String Name()
        {
            // The default is the full type name, including the namespace.
            return this.GetType().ToString();
        }
    }
}
