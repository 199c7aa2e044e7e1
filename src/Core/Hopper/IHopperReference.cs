/*
 * Changes location using the given VrmlFilePath argument.
 */
namespace WorldBuilder.Hopper
{
    public interface IHopperReference
    {
        void ChangeLocation(string VrmlFilePath);
    }
}
