/*
 * Build on the controller finds every DungeonTileElementBuilder on this object and its active
 * children and calls each one's Build; subclasses do the actual building.
 */
using UnityEngine;

namespace Visual.DungeonTileVisual
{
    public class DungeonTileElementBuilderController : MonoBehaviour
    {
        public void Build()
        {
            var elements = GetComponentsInChildren<DungeonTileElementBuilder>();

            foreach (var element in elements)
                element.Build();
        }
    }

    public abstract class DungeonTileElementBuilder : MonoBehaviour
    {
        public abstract void Build();
    }
}
