// The example plays Unity's part on the stand-in in stubs/Unity, as the World Builder editor would run these
// scripts: it makes the objects, adds the components, loads their saved data, steps the frames and delivers
// the physics messages. A button's click travels through a bool signal to a light.
using System;
using Newtonsoft.Json;
using UnityEngine;
using WorldBuilder.Core;
using WorldBuilder.Core.Components;
using WorldBuilder.Core.Gizmos;
using WorldBuilder.Signals;

public static class Program
{
    private const float FRAME = 1f / 60f;

    public static void Main()
    {
        // The editor's scene and its one signal
        new GameObject("GizmoSpawner").AddComponent<GizmoSpawner>();
        string signalGuid = Guid.NewGuid().ToString();
        SignalsManager.Instance.Add(JsonConvert.DeserializeObject<BoolSignal>("{\"Name\":\"Clicked\",\"Guid\":\"" + signalGuid + "\"}"));

        GameObject lightObject = new GameObject();
        ObjectIdentifierData lightIdentifier = lightObject.AddComponent<ObjectIdentifierData>();
        LightData light = lightObject.AddComponent<LightData>();
        GameObject buttonObject = new GameObject();
        ObjectIdentifierData buttonIdentifier = buttonObject.AddComponent<ObjectIdentifierData>();
        ButtonData button = buttonObject.AddComponent<ButtonData>();

        // The saved data, loaded as the app loads it
        Load(light, "{\"Intensity\":0.2,\"IntensitySignalConnector\":{\"IncomingSignalGuids\":[\"" + signalGuid + "\"]}}");
        Load(lightIdentifier, "{\"GuidString\":\"" + Guid.NewGuid() + "\",\"ObjectName\":\"Lamp\"}");
        Load(button, "{\"Text\":\"Light\",\"ClickedSignalConnector\":{\"OutgoingSignalGuids\":[\"" + signalGuid + "\"]}}");
        Load(buttonIdentifier, "{\"GuidString\":\"" + Guid.NewGuid() + "\",\"ObjectName\":\"Switch\"}");

        // The object tree is printed on the first frame
        new GameObject("Hierarchy").AddComponent<ObjectIdentifierHierarchyGenerator>();
        Engine.Step(FRAME);

        // A fingertip presses through the button
        GameObject fingertip = GameObject.CreatePrimitive(PrimitiveType.Sphere);
        fingertip.transform.localScale = 0.01f * Vector3.one;
        fingertip.transform.position = new Vector3(0, 0, -0.1f);
        Collider fingertipCollider = fingertip.GetComponent<Collider>();
        GameObject buttonTrigger = button.GetComponentsInChildren<ButtonPhysics>()[0].gameObject;

        Debug.Log("Light intensity before the press: " + light.Intensity);
        buttonTrigger.SendMessage("OnTriggerEnter", fingertipCollider);
        foreach (float z in new[] { -0.06f, -0.02f, 0.02f, 0.06f })
        {
            Engine.Step(FRAME);
            fingertip.transform.position = new Vector3(0, 0, z);
            buttonTrigger.SendMessage("OnTriggerStay", fingertipCollider);
            Debug.Log($"Fingertip at z = {z:0.00}: light intensity {light.Intensity}");
        }
        Engine.Step(FRAME);
        Debug.Log("A frame after the click: light intensity " + light.Intensity);
        buttonTrigger.SendMessage("OnTriggerExit", fingertipCollider);
        Engine.Step(FRAME);
    }

    private static void Load(DataComponentBase component, string json)
    {
        JsonConvert.PopulateObject(json, component);
        component.AfterDeserialization();
    }
}
