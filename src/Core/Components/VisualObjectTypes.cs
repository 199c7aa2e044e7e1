/*
 * Serializable categories for a visual object: Solid, Ghost or Grabbable.
 */
using System;

namespace WorldBuilder.Core.Components
{
    [Serializable]
    public enum VisualObjectTypes
    {
        Solid,
        Ghost,
        Grabbable
    }
}
