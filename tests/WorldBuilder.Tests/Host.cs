/*
 * Holds the base class and helpers for scene tests. Each test class derives from SceneTest, whose
 * constructor clears the engine and shallow-asset settings for every test, since xUnit makes a new
 * instance per test. Tests register assets and signals in the AssetDatabase and SignalsManager
 * singletons, describe components as JSON (Connector builds the signal parts), load them through
 * Load, and advance time with Engine.Step or Steps.
 */
using System;
using System.Collections;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using UnityEngine;
using WorldBuilder.AssetManagment;
using WorldBuilder.Core.Components;
using WorldBuilder.Signals;
using Xunit;

namespace WorldBuilder.Tests
{
    // Each test starts on an empty scene, in the editor (no shallow assets)
    public abstract class SceneTest
    {
        protected const float FRAME = 1f / 60f;

        // The app's serializer settings leave out the engine's own members
        protected static readonly JsonSerializerSettings AppSettings = new JsonSerializerSettings { ContractResolver = new AppContractResolver() };

        protected SceneTest()
        {
            Engine.Reset();
            // This is editor mode, with shallow assets off and their list cleared;
            // VisualObjectTests switch it on per object to act as the player.
            DataComponentBase.SetLoadShallowAssets(false);
            DataComponentBase.SetShallowAssets(null);
        }

        // Loads a saved component as the app does: its assets, then its JSON, then AfterDeserialization
        protected static T Load<T>(T component, string json) where T : DataComponentBase
        {
            // The JSON has to go in first, because the asset guids to load are read from the
            // populated component. A null list counts as empty, and strings that are not guids are
            // skipped.
            JsonConvert.PopulateObject(json, component);
            foreach (string guid in component.GetAssetReferences() ?? new System.Collections.Generic.List<string>())
            {
                if (Guid.TryParse(guid, out Guid id))
                {
                    // Guids that are not in the database are passed over by the null-conditional
                    // call.
                    AssetDatabase.Instance.Search(id)?.Load();
                }
            }
            component.AfterDeserialization();
            return component;
        }

        protected static T Load<T>(GameObject gameObject, string json) where T : DataComponentBase
        {
            return Load(gameObject.AddComponent<T>(), json);
        }

        protected static AssetMetaData MetaData(AssetTypes type, string wbbUrl = null, Guid? id = null)
        {
            // The anonymous object is serialized and read back, so its m_-prefixed names reach
            // AssetMetaData through its JSON mapping. Without an id a fresh guid is used, and the
            // name reads like "Audio asset".
            return JsonConvert.DeserializeObject<AssetMetaData>(JsonConvert.SerializeObject(new
            {
                m_IdString = (id ?? Guid.NewGuid()).ToString(),
                m_AssetType = type,
                m_Name = type + " asset",
                m_Origin = new { m_WbbUrl = wbbUrl }
            }));
        }

        // An asset that a plugin hands in already made, added to the database and loaded unless told not to
        protected static Guid AddAsset(AssetTypes type, object loadedObject, bool load = true)
        {
            AssetMetaData metaData = MetaData(type);
            // The handed process supplies the ready-made object instead of reading a file.
            Asset asset = new Asset(null, metaData, null, new HandedAssetProcess(metaData, loadedObject));
            AssetDatabase.Instance.Add(asset);
            if (load)
            {
                asset.Load();
            }
            return metaData.Id;
        }

        protected static T NewSignal<T>() where T : SignalBase
        {
            // Building the signal through JSON sets its Guid as a load would, and registering it
            // lets connectors find it.
            T signal = JsonConvert.DeserializeObject<T>("{\"Guid\":\"" + Guid.NewGuid() + "\"}");
            SignalsManager.Instance.Add(signal);
            return signal;
        }

        protected static string Connector(string direction, params SignalBase[] signals)
        {
            // For example, Connector("Incoming", a, b) gives
            // {"IncomingSignalGuids":["<a>","<b>"]}.
            return "{\"" + direction + "SignalGuids\":" + JsonConvert.SerializeObject(Array.ConvertAll(signals, s => s.Id.ToString())) + "}";
        }

        /// <summary>
        /// For example, Steps(3, 0.2f) advances 0.6 s in three frames.
        /// </summary>
        protected static void Steps(int count, float deltaTime = FRAME)
        {
            for (int i = 0; i < count; i++)
            {
                Engine.Step(deltaTime);
            }
        }

        protected static void AssertNear(Vector3 expected, Vector3 actual)
        {
            Assert.True((expected - actual).magnitude < 1e-4f, $"expected {expected}, got {actual}");
        }

        protected static Texture2D Texture(int width, int height)
        {
            return new Texture2D(width, height);
        }

        private class HandedAssetProcess : LoadAssetProcessBase
        {
            private object m_Object;

            public HandedAssetProcess(AssetMetaData metaData, object loadedObject) : base(metaData)
            {
                m_Object = loadedObject;
            }

            /// <summary>
            /// The iterator sets the loaded object and ends at its first MoveNext, so loading needs
            /// no frame.
            /// </summary>
            protected override IEnumerator ProcessFunc()
            {
                m_LoadedObject = m_Object;
                yield break;
            }
        }

        private class AppContractResolver : DefaultContractResolver
        {
            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty property = base.CreateProperty(member, memberSerialization);
                // Both checks must hold, so members declared by app components that derive from
                // engine types are still written.
                if (typeof(UnityEngine.Object).IsAssignableFrom(member.DeclaringType) && member.DeclaringType.Assembly == typeof(UnityEngine.Object).Assembly)
                {
                    property.Ignored = true;
                }
                return property;
            }
        }
    }
}
