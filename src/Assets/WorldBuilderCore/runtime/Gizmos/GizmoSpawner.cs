/*
 * A scene-wide singleton that gives a data component an empty child object, named after the
 * component's type plus "Gizmo" and placed at that component's own origin, and returns it to the
 * caller.
 */
using UnityEngine;
using WorldBuilder.Core.Components;

namespace WorldBuilder.Core.Gizmos
{
    // Lives in the editor's scene only; in the player Instance stays null
    public class GizmoSpawner : MonoBehaviour
    {
        private static GizmoSpawner s_Instance;

        public static GizmoSpawner Instance { get { return s_Instance; } }

        private void Awake()
        {
            s_Instance = this;
        }

        private void OnDestroy()
        {
            // Clearing only its own entry keeps a newer spawner reachable when an older one is
            // destroyed.
            if (s_Instance == this)
            {
                s_Instance = null;
            }
        }

        public GameObject SpawnGizmo(DataComponentBase dataComponent)
        {
            GameObject gizmo = new GameObject(dataComponent.GetType().Name + "Gizmo");
            gizmo.transform.SetParent(dataComponent.transform);
            gizmo.transform.localPosition = Vector3.zero;
            return gizmo;
        }
    }
}
