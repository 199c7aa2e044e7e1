/*
 * Tests trigger zones and snap fields with a held item and a rotated zone built by the helpers
 * below. The zones' OnTriggerEnter and OnTriggerExit handlers are called directly with SendMessage
 * and the item's mesh collider, without physics running. A snap is detected by the item's
 * Rigidbody turning kinematic. The cases cover the outgoing triggered and object signals, the
 * release and placement of a snapped item, the tag rules, asset and object matching, and the
 * hologram child a snap field builds.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.XR.Interaction.Toolkit;
using WorldBuilder.AssetManagment;
using WorldBuilder.Core.Components;
using WorldBuilder.Signals;
using Xunit;
using SnapFieldTypes = WorldBuilder.Core.Components.SnapFieldData.SnapFieldTypes;

namespace WorldBuilder.Tests
{
    public class SnapFieldTests : SceneTest
    {
        /// <summary>
        /// A 90° turn about the y axis, given to every zone so that a snapped item's copied
        /// rotation differs from the identity.
        /// </summary>
        private static readonly Quaternion QuarterTurn = new Quaternion(0, 0.7071068f, 0, 0.7071068f);

        /// <summary>
        /// An interactor with no behaviour of its own, needed only so the item can be selected
        /// through the XRInteractionManager.
        /// </summary>
        private class Hand : IXRSelectInteractor
        {
        }

        // A grabbable item whose mesh sits off its pivot, held by a hand; gives the collider that enters
        private static Collider Item(string tags, out ObjectIdentifierData item)
        {
            GameObject root = new GameObject("Item");
            root.transform.position = new Vector3(5, 5, 5);
            // The cube sits 0.5 above the root's pivot, so the snap tests can check that the field
            // places the mesh centre, not the pivot, on the zone.
            GameObject mesh = GameObject.CreatePrimitive(PrimitiveType.Cube);
            mesh.transform.SetParent(root.transform);
            mesh.transform.localPosition = new Vector3(0, 0.5f, 0);
            // A non-zero velocity lets the tests see that snapping clears it.
            root.AddComponent<Rigidbody>().velocity = Vector3.one;
            root.AddComponent<TransformData>();
            // Selecting the grab interactable puts the item in a hand, so a snap has to release it
            // first.
            new GameObject("Rig").AddComponent<XRInteractionManager>().SelectEnter(new Hand(), root.AddComponent<XRGrabInteractable>());
            item = Load<ObjectIdentifierData>(root, "{\"GuidString\":\"" + Guid.NewGuid() + "\",\"Tags\":" + tags + "}");
            // The zone receives the child cube's collider, not the root, and must still report the
            // root's ObjectIdentifierData.
            return mesh.GetComponent<Collider>();
        }

        private static T Zone<T>(string json) where T : TriggerZoneData
        {
            GameObject zone = new GameObject("Zone");
            zone.AddComponent<TransformData>();
            // Every zone sits at (2, 1, 0), the point later asserted as a snapped item's centre.
            zone.transform.position = new Vector3(2, 1, 0);
            zone.transform.rotation = QuarterTurn;
            return Load<T>(zone, json);
        }

        private static bool Snapped(ObjectIdentifierData item)
        {
            // Snapping makes the Rigidbody kinematic, so this flag serves as the tests' sign that
            // the item was snapped.
            return item.GetComponent<Rigidbody>().isKinematic;
        }

        [Fact]
        public void AnObjectEnteringATriggerZoneSetsItsStateAndObjectSignal()
        {
            BoolSignal isTriggered = NewSignal<BoolSignal>();
            ObjectSignal entered = NewSignal<ObjectSignal>();
            TriggerZoneData zone = Zone<TriggerZoneData>("{\"Color\":{\"r\":0,\"g\":0,\"b\":1,\"a\":0.5},\"IsTriggeredSignalConnector\":" + Connector("Outgoing", isTriggered)
                + ",\"ObjectSignalConnector\":" + Connector("Outgoing", entered) + "}");
            Collider collider = Item("[]", out ObjectIdentifierData item);
            // The zone's visual cube is its first child; the half-transparent colour goes with
            // render queue 3000, Unity's transparent queue.
            Material cube = zone.transform.GetChild(0).GetComponent<MeshRenderer>().material;
            Assert.Equal((new Color(0, 0, 1, 0.5f), 3000), (cube.color, cube.renderQueue));
            Assert.True(zone.GetComponent<BoxCollider>().isTrigger);

            // Entering sets the triggered signal and reports the item; exiting clears the signal.
            zone.gameObject.SendMessage("OnTriggerEnter", collider);
            Assert.Equal((true, item), (isTriggered.Value, entered.Value));
            zone.gameObject.SendMessage("OnTriggerExit", collider);
            Assert.False(isTriggered.Value);

            // Once the component is disabled, an entering collider is ignored; the plain trigger
            // zone did not snap the item at any point.
            zone.enabled = false;
            zone.gameObject.SendMessage("OnTriggerEnter", collider);
            Assert.False(isTriggered.Value);
            Assert.False(Snapped(item));
        }

        [Fact]
        public void AnAcceptedObjectIsReleasedAndSnappedIntoTheField()
        {
            BoolSignal isTriggered = NewSignal<BoolSignal>();
            ObjectSignal snapped = NewSignal<ObjectSignal>();
            SnapFieldData field = Zone<SnapFieldData>("{\"IsTriggeredSignalConnector\":" + Connector("Outgoing", isTriggered) + ",\"ObjectSignalConnector\":" + Connector("Outgoing", snapped) + "}");
            Collider collider = Item("[]", out ObjectIdentifierData item);

            field.gameObject.SendMessage("OnTriggerEnter", collider);

            Rigidbody rigidbody = item.GetComponent<Rigidbody>();
            // A snap releases the hand's selection, copies the zone's rotation and moves the item
            // so its mesh centre, not its pivot, lands on (2, 1, 0).
            Assert.Null(item.GetComponent<XRGrabInteractable>().firstInteractorSelecting);
            Assert.Equal(QuarterTurn, item.transform.rotation);
            AssertNear(new Vector3(2, 1, 0), item.GetComponent<TransformData>().Center);
            // The body is frozen in place: gravity off, kinematic, and both velocities zeroed.
            Assert.Equal((false, true, Vector3.zero, Vector3.zero), (rigidbody.useGravity, rigidbody.isKinematic, rigidbody.velocity, rigidbody.angularVelocity));
            Assert.Equal((true, item), (isTriggered.Value, snapped.Value));
        }

        [Theory]
        [InlineData("All", "[\"a\"]", "[]", true)]
        [InlineData("TagsEqual", "[\"a\",\"b\"]", "[\"b\",\"a\"]", true)]
        [InlineData("TagsEqual", "[\"a\",\"b\"]", "[\"a\"]", false)]
        [InlineData("TagsAny", "[\"a\",\"b\"]", "[\"b\",\"c\"]", true)]
        [InlineData("TagsAny", "[\"a\"]", "[\"c\"]", false)]
        [InlineData("TagsContainedIn", "[\"a\",\"b\"]", "[\"a\"]", true)]
        [InlineData("TagsContainedIn", "[\"a\"]", "[\"a\",\"c\"]", false)]
        public void TheTagRuleDecidesWhichObjectsAZoneSnaps(string rule, string fieldTags, string itemTags, bool accepted)
        {
            // Item tags are matched against field tags. All accepts any item, even one with no
            // tags. TagsEqual compares them as sets, ignoring order. TagsAny needs one shared tag.
            // TagsContainedIn needs every item tag to be among the field's.
            SnapFieldData field = Zone<SnapFieldData>("{\"SnapBehavior\":\"" + rule + "\",\"Tags\":" + fieldTags + "}");
            Collider collider = Item(itemTags, out ObjectIdentifierData item);

            field.gameObject.SendMessage("OnTriggerEnter", collider);

            Assert.Equal(accepted, Snapped(item));
            // A rejected item is neither snapped nor released from the hand.
            Assert.Equal(!accepted, item.GetComponent<XRGrabInteractable>().firstInteractorSelecting != null);
        }

        [Fact]
        public void AnAssetFieldTakesItsAssetAndAnObjectFieldItsObject()
        {
            GameObject model = GameObject.CreatePrimitive(PrimitiveType.Cube);
            model.name = "Vase";
            Guid vase = AddAsset(AssetTypes.Model3d, model, load: false);
            // With ShowHologram false, the hologram keeps a trigger collider but has no renderer,
            // and its name takes the model's name as a suffix.
            SnapFieldData assetField = Zone<SnapFieldData>("{\"SnapFieldType\":\"Asset\",\"AssetGuid\":\"" + vase + "\",\"ShowHologram\":false}");
            Collider other = Item("[]", out ObjectIdentifierData otherItem);
            // Both items get a VisualObjectData, but only the second carries the vase's asset
            // Guid, so only it is snapped by the asset field.
            otherItem.gameObject.AddComponent<VisualObjectData>().SetGuid(Guid.NewGuid());
            Collider collider = Item("[]", out ObjectIdentifierData item);
            item.gameObject.AddComponent<VisualObjectData>().SetGuid(vase);

            GameObject hologram = assetField.transform.GetChild(0).gameObject;
            Assert.Equal("TriggerZoneVisual_Vase", hologram.name);
            Assert.True(hologram.GetComponent<Collider>().isTrigger);
            Assert.Null(hologram.GetComponent<Renderer>());
            assetField.gameObject.SendMessage("OnTriggerEnter", other);
            assetField.gameObject.SendMessage("OnTriggerEnter", collider);
            Assert.Equal((false, true), (Snapped(otherItem), Snapped(item)));

            // An object field whose Guid matches no object builds no hologram. Pointing it at
            // otherItem's Guid builds one named after that item, and the hologram's first child
            // sits on the zone at (2, 1, 0).
            SnapFieldData objectField = Zone<SnapFieldData>("{\"SnapFieldType\":\"Object\",\"ObjectGuid\":\"" + Guid.NewGuid() + "\"}");
            Assert.Equal(0, objectField.transform.childCount);
            objectField.ChangeObjectGuid(otherItem.Guid);
            Assert.Equal("TriggerZoneVisual_Item", objectField.transform.GetChild(0).name);
            AssertNear(new Vector3(2, 1, 0), objectField.transform.GetChild(0).GetChild(0).position);
            // otherItem, rejected by the asset field and so still held, is now accepted and
            // centred on the zone.
            objectField.gameObject.SendMessage("OnTriggerEnter", other);
            Assert.True(Snapped(otherItem));
            AssertNear(new Vector3(2, 1, 0), otherItem.GetComponent<TransformData>().Center);
        }

        [Fact]
        public void TheHologramIsRemadeWithTheFieldAndRecoloured()
        {
            // With empty JSON the field builds a plain hologram child named TriggerZoneVisual.
            SnapFieldData field = Zone<SnapFieldData>("{}");
            Assert.Equal("TriggerZoneVisual", field.transform.GetChild(0).name);

            field.ChangeZoneColor(Color.green);
            Assert.Equal(Color.green, field.transform.GetChild(0).GetComponent<MeshRenderer>().material.color);

            // Switching to Asset with no asset yet removes the hologram; setting an asset rebuilds
            // it as a single mesh at the zone's position.
            field.ChangeSnapFieldType(SnapFieldTypes.Asset);
            Assert.Equal(0, field.transform.childCount);
            field.ChangeAssetGuid(AddAsset(AssetTypes.Model3d, GameObject.CreatePrimitive(PrimitiveType.Cube)));
            Assert.Single(field.GetComponentsInChildren<MeshFilter>());
            AssertNear(new Vector3(2, 1, 0), field.transform.GetChild(0).position);
        }
    }
}
