/*
 * Checks signals and SignalConnector. A signal deserialised from JSON and registered with
 * SignalsManager drives a connected LightData. One outgoing connector converts a value into
 * signals of four types. Unknown Guids are dropped during Setup, and an ObjectSignal carries an
 * ObjectIdentifierData. Connectors built here are deserialised from JSON and have Setup called
 * before they are written to.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using WorldBuilder.Core.Components;
using WorldBuilder.Signals;
using Xunit;

namespace WorldBuilder.Tests
{
    public class SignalTests : SceneTest
    {
        [Fact]
        public void ALoadedSignalKeepsItsGuidAndItsChangeReachesTheConnectedComponent()
        {
            Guid guid = Guid.NewGuid();
            FloatSignal range = JsonConvert.DeserializeObject<FloatSignal>("{\"Name\":\"Range\",\"Guid\":\"" + guid + "\",\"Value\":2.0}");
            SignalsManager.Instance.Add(range);
            // The LightData's incoming range connector is bound to the registered signal during
            // Load, so a later ChangeValue(7.5) reaches both the component's Range and the Light's
            // range.
            LightData light = Load<LightData>(new GameObject("Lamp"), "{\"RangeSignalConnector\":" + Connector("Incoming", range) + "}");

            range.ChangeValue(7.5f);

            Assert.Equal(guid, range.Id);
            Assert.Same(range, SignalsManager.Instance.GetValueByGuid(guid));
            Assert.Equal(7.5f, light.Range);
            Assert.Equal(7.5f, light.GetComponent<Light>().range);
        }

        [Fact]
        public void SetWritesTheOutgoingSignalsOfEachTypeConverted()
        {
            BoolSignal boolSignal = NewSignal<BoolSignal>();
            IntSignal intSignal = NewSignal<IntSignal>();
            FloatSignal floatSignal = NewSignal<FloatSignal>();
            StringSignal stringSignal = NewSignal<StringSignal>();
            SignalConnector connector = JsonConvert.DeserializeObject<SignalConnector>(Connector("Outgoing", boolSignal, intSignal, floatSignal, stringSignal));
            connector.Setup();

            // Each Set call converts the value to every outgoing signal's type. A float of 2.5
            // becomes int 2 and string "2.5" while the bool stays false. A bool of true becomes 1,
            // 1f and "True". A string of "7" becomes 7 and 7f while the bool keeps true.
            connector.SetFloat(2.5f);
            Assert.Equal((false, 2, 2.5f, "2.5"), (boolSignal.Value, intSignal.Value, floatSignal.Value, stringSignal.Value));

            connector.SetBool(true);
            Assert.Equal((true, 1, 1f, "True"), (boolSignal.Value, intSignal.Value, floatSignal.Value, stringSignal.Value));

            connector.SetString("7");
            Assert.Equal((true, 7, 7f, "7"), (boolSignal.Value, intSignal.Value, floatSignal.Value, stringSignal.Value));

            // With false as the second argument, only the IntSignal is written; the float and
            // string keep 7 and the bool keeps true.
            connector.SetInt(0, false);
            Assert.Equal((true, 0, 7f, "7"), (boolSignal.Value, intSignal.Value, floatSignal.Value, stringSignal.Value));
        }

        [Fact]
        public void AGuidThatNamesNoSignalIsSkipped()
        {
            IntSignal known = NewSignal<IntSignal>();
            // Each list starts with a Guid that no signal has, followed by the known signal's
            // Guid.
            SignalConnector connector = JsonConvert.DeserializeObject<SignalConnector>(
                "{\"IncomingSignalGuids\":[\"" + Guid.NewGuid() + "\",\"" + known.Id + "\"],\"OutgoingSignalGuids\":[\"" + Guid.NewGuid() + "\",\"" + known.Id + "\"]}");
            List<int> received = new List<int>();
            connector.IncomingIntActions += (oldValue, newValue) => received.Add(newValue);

            // Setup skips the unknown Guids without failing. Writing 3 then sets the known signal,
            // and because that signal is also incoming, the action fires exactly once with 3.
            connector.Setup();
            connector.SetInt(3);

            Assert.Equal(3, known.Value);
            Assert.Equal(new List<int> { 3 }, received);
        }

        [Fact]
        public void AnObjectSignalFindsItsObjectThroughTheObjectManager()
        {
            ObjectSignal objectSignal = NewSignal<ObjectSignal>();
            SignalConnector connector = JsonConvert.DeserializeObject<SignalConnector>(Connector("Outgoing", objectSignal));
            connector.Setup();
            ObjectIdentifierData box = Load<ObjectIdentifierData>(new GameObject("Box"), "{\"GuidString\":\"" + Guid.NewGuid() + "\"}");
            ObjectIdentifierData changed = null;
            objectSignal.OnValueChanged += (oldValue, newValue) => changed = newValue;

            Assert.Null(objectSignal.Value);
            // SetObject stores the very instance passed and raises OnValueChanged with it.
            connector.SetObject(box);

            Assert.Same(box, objectSignal.Value);
            Assert.Same(box, changed);
        }
    }
}
