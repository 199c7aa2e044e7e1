/*
 * Exposes the loaded location's LogicPath string to other code.
 */
namespace WorldBuilder.Core
{
    public interface ILocation 
    { 
        string LogicPath { get; }
    }
}
