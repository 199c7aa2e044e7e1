/*
 * Checks the object-level components. These are ObjectIdentifierData registration, naming, saving
 * and exposed child paths; parent rebuilding and the printed hierarchy; TransformData saving and
 * mesh centre; and VisualObjectData set up in editor and player modes. An exposed path is an index
 * list whose first 0 is the object itself, with each later index picking a child, so {0, 1, 0} on
 * the Tree helper reaches Inner. Saved JSON uses the app's serializer settings and is loaded into
 * fresh trees to see what the identifiers keep.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.XR.Interaction.Toolkit;
using WorldBuilder.AssetManagment;
using WorldBuilder.Core;
using WorldBuilder.Core.Components;
using Xunit;

namespace WorldBuilder.Tests
{
    public class ObjectIdentityTests : SceneTest
    {
        // A parent with two children, the second with a child of its own
        private static GameObject Tree(string name)
        {
            // First is child 0, Second is child 1, and Inner is child 0 under Second.
            GameObject root = new GameObject(name);
            new GameObject("First").transform.SetParent(root.transform);
            GameObject second = new GameObject("Second");
            second.transform.SetParent(root.transform);
            new GameObject("Inner").transform.SetParent(second.transform);
            return root;
        }

        [Fact]
        public void AnObjectIsRegisteredNamedSavedAndExposesItsChildren()
        {
            string guid = Guid.NewGuid().ToString();
            // Loading renames the object from Unnamed to the saved ObjectName and registers it
            // under the saved guid.
            ObjectIdentifierData table = Load<ObjectIdentifierData>(Tree("Unnamed"), "{\"GuidString\":\"" + guid + "\",\"ObjectName\":\"Table\"}");
            Assert.Same(table, ObjectManager.Instance.GetObjectIdentifierData(guid));
            Assert.Equal("Table", table.gameObject.name);

            table.AddExposedChildPath(new List<int> { 0, 1, 0 });
            // Adding the same path twice still gives a single exposed child.
            table.AddExposedChildPath(new List<int> { 0, 1, 0 });
            ObjectIdentifierData inner = table.transform.GetChild(1).GetChild(0).GetComponent<ObjectIdentifierData>();
            Assert.Equal(new[] { inner }, table.GetExposedChildrenObjectIdentifiers());
            // The exposed child gets its own identifier that points back to the parent's guid, its
            // own registration, and VisibilityData and TransformData.
            Assert.Equal((guid, true), (inner.ParentGuidAsString, inner.IsExposedChildren));
            Assert.Same(inner, ObjectManager.Instance.GetObjectIdentifierData(inner.GuidString));
            Assert.NotNull(inner.GetComponent<VisibilityData>());
            Assert.NotNull(inner.GetComponent<TransformData>());

            // An empty name does not replace Table, so the saved JSON still holds it.
            table.ChangeName("");
            string saved = JsonConvert.SerializeObject(table, AppSettings);
            Assert.Contains("\"GuidString\":\"" + guid + "\"", saved);
            Assert.Contains("\"ObjectName\":\"Table\"", saved);

            // The copy's inner child already has an identifier, which takes the saved guid
            GameObject copy = Tree("Copy");
            ObjectIdentifierData existing = copy.transform.GetChild(1).GetChild(0).gameObject.AddComponent<ObjectIdentifierData>();
            // Only the root guid is swapped. The load must reuse the existing identifier and add
            // no second identifier or VisibilityData.
            Load<ObjectIdentifierData>(copy, saved.Replace(guid, Guid.NewGuid().ToString()));
            Assert.Single(existing.GetComponentsInChildren<ObjectIdentifierData>());
            Assert.Single(existing.GetComponentsInChildren<VisibilityData>());
            Assert.Same(existing, ObjectManager.Instance.GetObjectIdentifierData(inner.GuidString));

            // Destroying the object removes its guid from ObjectManager.
            UnityEngine.Object.Destroy(table.gameObject);
            Assert.Null(ObjectManager.Instance.GetObjectIdentifierData(guid));
        }

        [Fact]
        public void RemovedAndClearedPathsTakeTheirGuidsAlong()
        {
            ObjectIdentifierData table = Load<ObjectIdentifierData>(Tree("Table"), "{\"GuidString\":\"" + Guid.NewGuid() + "\"}");
            // Saves the table, loads the JSON into a fresh tree, and returns the guid of the
            // copy's first exposed child.
            string Reloaded() => Load<ObjectIdentifierData>(Tree("Copy"), JsonConvert.SerializeObject(table, AppSettings)).GetExposedChildrenObjectIdentifiers()[0].GuidString;
            table.AddExposedChildPath(new List<int> { 0, 0 });
            table.AddExposedChildPath(new List<int> { 0, 1, 0 });
            string inner = table.GetExposedChildrenObjectIdentifiers()[1].GuidString;

            // Removing the First path drops its guid as well, so the copy's first exposed child
            // carries Inner's guid.
            table.RemoveExposedChildPath(table.ExposedChildPaths[0]);
            Assert.Equal(inner, Reloaded());

            // After clearing, {0, 1} exposes Second anew, and the copy takes that new guid.
            table.ClearExposedChildPaths();
            table.AddExposedChildPath(new List<int> { 0, 1 });
            Assert.Equal(table.GetExposedChildrenObjectIdentifiers()[0].GuidString, Reloaded());
        }

        [Fact]
        public void APathOutOfRangeGivesAWarningAndNoChild()
        {
            ObjectIdentifierData table = new GameObject("Table").AddComponent<ObjectIdentifierData>();
            new GameObject("Leg").transform.SetParent(table.transform);
            TextWriter console = Console.Out;
            StringWriter log = new StringWriter();
            Console.SetOut(log);
            try
            {
                // Index 3 asks for the fourth child when Table has only Leg, so a warning names
                // the index and the object, and nothing is attached or exposed.
                table.AddExposedChildPath(new List<int> { 0, 3 });
            }
            finally
            {
                Console.SetOut(console);
            }

            Assert.Contains("Invalid path index 3 for object Table", log.ToString());
            Assert.Null(table.transform.GetChild(0).GetComponent<ObjectIdentifierData>());
            Assert.Empty(table.GetExposedChildrenObjectIdentifiers());
        }

        [Fact]
        public void ParentsAreRebuiltFromTheirGuids()
        {
            ObjectIdentifierData room = Load<ObjectIdentifierData>(new GameObject("Room"), "{\"GuidString\":\"" + Guid.NewGuid() + "\"}");
            room.transform.position = new Vector3(1, 0, 0);
            // ParentGuid only records the parent; the transform is moved under it when
            // ReconstructParents runs.
            ObjectIdentifierData chair = Load<ObjectIdentifierData>(new GameObject("Chair"), "{\"GuidString\":\"" + Guid.NewGuid() + "\",\"ParentGuid\":\"" + room.GuidString + "\"}");

            chair.ReconstructParents();
            Assert.Same(room.transform, chair.transform.parent);
            // World position is kept: a chair at the origin under a room at (1, 0, 0) ends at
            // local (-1, 0, 0).
            AssertNear(new Vector3(-1, 0, 0), chair.transform.localPosition);

            // Clearing the parent clears both the transform parent and the saved guid.
            chair.SetParent(null);
            Assert.Equal((null, null), (chair.transform.parent, chair.ParentGuidAsString));
        }

        [Fact]
        public void TheObjectTreeIsPrintedOnTheFirstFrame()
        {
            ObjectIdentifierData table = Load<ObjectIdentifierData>(Tree("Table"), "{\"GuidString\":\"" + Guid.NewGuid() + "\"}");
            table.AddExposedChildPath(new List<int> { 0, 0 });
            // The lamp's shade is made before the lamp, so the scene lists it first
            GameObject shade = new GameObject("Shade");
            ObjectIdentifierData lamp = Load<ObjectIdentifierData>(new GameObject("Lamp"), "{\"GuidString\":\"" + Guid.NewGuid() + "\"}");
            shade.transform.SetParent(lamp.transform);
            lamp.AddExposedChildPath(new List<int> { 0, 0 });
            new GameObject("Hierarchy").AddComponent<ObjectIdentifierHierarchyGenerator>();
            string first = table.GetExposedChildrenObjectIdentifiers()[0].GuidString;
            TextWriter console = Console.Out;
            StringWriter log = new StringWriter();
            Console.SetOut(log);
            try
            {
                // Two frames are stepped, and the exact line list below shows that the tree is
                // printed only once.
                Steps(2);
            }
            finally
            {
                Console.SetOut(console);
            }

            // Each depth adds two dashes. Exposed children print nothing between the dashes and
            // the guid, and Table's unexposed Second subtree is not listed.
            Assert.Equal(new[] { "Root", "--Table (GUID: " + table.GuidString + ")", "---- (GUID: " + first + ")", "--Lamp (GUID: " + lamp.GuidString + ")",
                "---- (GUID: " + shade.GetComponent<ObjectIdentifierData>().GuidString + ")" },
                log.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries));
        }

        [Fact]
        public void ATransformIsSavedAndItsCentreFollowsItsMeshes()
        {
            GameObject box = new GameObject("Box");
            TransformData transformData = box.AddComponent<TransformData>();
            box.transform.localPosition = new Vector3(1, 2, 3);
            // This quaternion turns 90 degrees about y, so forward (0, 0, 1) becomes (1, 0, 0).
            box.transform.localRotation = new Quaternion(0, 0.7071068f, 0, 0.7071068f);
            box.transform.localScale = new Vector3(2, 2, 2);
            GameObject mesh = GameObject.CreatePrimitive(PrimitiveType.Cube);
            mesh.transform.SetParent(box.transform);
            mesh.transform.localPosition = new Vector3(0.5f, 0, 0);

            TransformData copy = Load<TransformData>(new GameObject("Copy"), JsonConvert.SerializeObject(transformData, AppSettings));
            AssertNear(new Vector3(1, 2, 3), copy.transform.localPosition);
            AssertNear(new Vector3(1, 0, 0), copy.transform.forward);
            AssertNear(new Vector3(2, 2, 2), copy.transform.localScale);
            // The copy has no meshes, so its centre is its own position.
            AssertNear(copy.transform.position, copy.Center);

            // The cube's (0.5, 0, 0), turned 90° about y, is (0, 0, -0.5); scaled by 2 it is (0,
            // 0, -1), and adding the position (1, 2, 3) gives (1, 2, 2).
            AssertNear(new Vector3(1, 2, 2), transformData.Center);
            // Afterwards Center reads zero and CenterOffset reads (0, 0, 1), the reverse of the
            // (0, 0, -1) shift from position to centre.
            transformData.ChangeCenterPosition(Vector3.zero);
            AssertNear(Vector3.zero, transformData.Center);
            AssertNear(new Vector3(0, 0, 1), transformData.CenterOffset);
        }
    }

    public class VisualObjectTests : SceneTest
    {
        /// <summary>
        /// Builds a model with an empty mesh, a cube child given a MeshCollider, and Rigidbody,
        /// grab and teleport components, then loads the type. Passing true turns shallow-asset
        /// loading on, which these tests treat as the player.
        /// </summary>
        private static VisualObjectData Visual(string type, bool inPlayer)
        {
            DataComponentBase.SetLoadShallowAssets(inPlayer);
            GameObject model = new GameObject("Model");
            VisualObjectData visual = model.AddComponent<VisualObjectData>();
            // The MeshFilter is expected to be on the object as soon as VisualObjectData is added.
            visual.GetComponent<MeshFilter>().sharedMesh = new Mesh();
            GameObject part = GameObject.CreatePrimitive(PrimitiveType.Cube);
            part.AddComponent<MeshCollider>();
            part.transform.SetParent(model.transform);
            model.AddComponent<Rigidbody>();
            model.AddComponent<XRGrabInteractable>();
            model.AddComponent<TeleportationArea>();
            return Load(visual, "{\"VisualObjectType\":\"" + type + "\"}");
        }

        [Fact]
        public void TheEditorStripsPhysicsTeleportAndGrabAndMaterialsReachEveryRenderer()
        {
            Material wood = new Material(Shader.Find("Universal Render Pipeline/Lit"));
            VisualObjectData visual = Visual("Grabbable", false);
            // The root gains a MeshCollider of its own, while the Rigidbody, grab and teleport
            // components are removed.
            Assert.NotNull(visual.GetComponent<MeshCollider>());
            Assert.Null(visual.GetComponent<Rigidbody>());
            Assert.Null(visual.GetComponent<XRGrabInteractable>());
            Assert.Null(visual.GetComponent<TeleportationArea>());

            visual.ChangeMaterial(AddAsset(AssetTypes.Material, wood));
            Assert.All(visual.GetComponentsInChildren<Renderer>(), r => Assert.Same(wood, r.material));
            // There are two references while a material is set, and setting Guid.Empty removes one
            // of them.
            Assert.Equal(2, visual.GetAssetReferences().Count);

            string saved = JsonConvert.SerializeObject(visual, AppSettings);
            Assert.Contains("\"VisualObjectType\":\"Grabbable\"", saved);
            visual.ChangeMaterial(Guid.Empty);
            Assert.Single(visual.GetAssetReferences());
        }

        [Fact]
        public void ThePlayerMakesGrabbableGhostAndSolidObjects()
        {
            VisualObjectData grabbable = Visual("Grabbable", true);
            XRGrabInteractable grab = grabbable.GetComponent<XRGrabInteractable>();
            Assert.NotNull(grabbable.GetComponent<Rigidbody>());
            // Every child mesh collider becomes convex and every transform moves to the
            // interactable layer. The interaction mask is that single bit, 1 << layer.
            Assert.All(grabbable.GetComponentsInChildren<MeshCollider>(), c => Assert.True(c.convex));
            Assert.All(grabbable.GetComponentsInChildren<Transform>(), t => Assert.Equal(DataComponentBase.INTERACTABLE_LAYER, t.gameObject.layer));
            Assert.Equal((1 << DataComponentBase.INTERACTABLE_LAYER, true, true, true, true, true), (grab.interactionLayers.value, grab.useDynamicAttach, grab.matchAttachPosition,
                grab.matchAttachRotation, grab.snapToColliderVolume, grab.reinitializeDynamicAttachEverySingleGrab));

            VisualObjectData ghost = Visual("Ghost", true);
            // A ghost keeps neither the Rigidbody nor a MeshCollider on its root.
            Assert.Null(ghost.GetComponent<Rigidbody>());
            Assert.Null(ghost.GetComponent<MeshCollider>());

            VisualObjectData solid = Visual("Solid", true);
            // A solid object goes on the teleport layer, and its TeleportationArea mask holds only
            // that layer's bit.
            Assert.Equal((DataComponentBase.TELEPORT_LAYER, 1 << DataComponentBase.TELEPORT_LAYER), (solid.gameObject.layer, solid.GetComponent<TeleportationArea>().interactionLayers.value));
        }

        [Fact]
        public void ExposedChildPathsAreHandedToTheObjectIdentifier()
        {
            GameObject model = new GameObject("Model");
            new GameObject("Door").transform.SetParent(model.transform);
            ObjectIdentifierData identifier = model.AddComponent<ObjectIdentifierData>();

            // Path {0, 0} reaches Door through the identifier already on the model.
            model.AddComponent<VisualObjectData>().SetExposedChildrenIndexPaths(new List<int[]> { new[] { 0, 0 } });

            Assert.Single(identifier.GetExposedChildrenObjectIdentifiers());
        }
    }
}
