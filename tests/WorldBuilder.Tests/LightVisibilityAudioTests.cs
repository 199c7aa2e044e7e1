/*
 * Checks the light, visibility and audio components. Each is added or loaded from JSON, edited
 * through its Change methods or driven by incoming signals, and read back from the engine part it
 * controls: the Light, the object's active flag or the AudioSource. The audio tests also step
 * engine time, since the outgoing IsPlaying signal follows playback only after a frame.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using WorldBuilder.AssetManagment;
using WorldBuilder.Core.Components;
using WorldBuilder.Core.Gizmos;
using WorldBuilder.Signals;
using Xunit;

namespace WorldBuilder.Tests
{
    public class LightTests : SceneTest
    {
        [Fact]
        public void ALightTakesItsValuesAndEditsAndGetsAGizmoInTheEditor()
        {
            // With a GizmoSpawner in the scene, the new light gets a gizmo child; the next test
            // has no spawner, and its light gets no child.
            new GameObject("Editor").AddComponent<GizmoSpawner>();
            LightData lightData = new GameObject("Lamp").AddComponent<LightData>();
            Light light = lightData.GetComponent<Light>();
            Assert.Equal((Color.white, 10f, 1f, LightShadows.Soft), (light.color, light.range, light.intensity, light.shadows));
            Assert.Equal("LightDataGizmo", lightData.transform.GetChild(0).name);

            lightData.ChangeColor(Color.red);
            lightData.ChangeRange(4f);
            lightData.ChangeIntensity(0.5f);
            lightData.ChangeIsShadowEnabled(false);

            Assert.Equal((Color.red, 4f, 0.5f, LightShadows.None), (light.color, light.range, light.intensity, light.shadows));
        }

        [Fact]
        public void ConnectedSignalsDriveRangeAndIntensityAndThePlayerHasNoGizmo()
        {
            IntSignal rangeSignal = NewSignal<IntSignal>();
            IntSignal intensitySignal = NewSignal<IntSignal>();
            BoolSignal switchSignal = NewSignal<BoolSignal>();
            // Intensity takes two incoming signals. The int signal sets it directly, and the bool
            // switch sets 1 for true and 0 for false.
            LightData lightData = Load<LightData>(new GameObject("Lamp"), "{\"Intensity\":0.3,\"RangeSignalConnector\":" + Connector("Incoming", rangeSignal)
                + ",\"IntensitySignalConnector\":" + Connector("Incoming", intensitySignal, switchSignal) + "}");
            Light light = lightData.GetComponent<Light>();
            Assert.Equal(0.3f, light.intensity);
            Assert.Equal(0, lightData.transform.childCount);

            // Each signal change overwrites the light's value, so intensity 2 from the int signal
            // is later replaced by the switch's 1 and then 0.
            rangeSignal.ChangeValue(3);
            intensitySignal.ChangeValue(2);
            Assert.Equal((3f, 2f), (light.range, light.intensity));

            switchSignal.ChangeValue(true);
            Assert.Equal(1f, light.intensity);
            switchSignal.ChangeValue(false);
            Assert.Equal(0f, light.intensity);
        }
    }

    public class VisibilityTests : SceneTest
    {
        [Fact]
        public void AnObjectIsShownAndHiddenAlsoByASignal()
        {
            BoolSignal visible = NewSignal<BoolSignal>();
            GameObject box = new GameObject("Box");
            // Because IsVisible is false in the saved JSON, the object is inactive as soon as it
            // is loaded.
            VisibilityData visibility = Load<VisibilityData>(box, "{\"IsVisible\":false,\"IsVisibleSignalConnector\":" + Connector("Incoming", visible) + "}");
            Assert.False(box.activeSelf);

            visible.ChangeValue(true);
            Assert.True(box.activeSelf);

            // Hiding through the method updates IsVisible as well as the active flag.
            visibility.ChangeVisibility(false);
            Assert.False(box.activeSelf);
            Assert.False(visibility.IsVisible);
        }
    }

    public class AudioTests : SceneTest
    {
        private static Guid AddClip(float seconds)
        {
            // At 1000 samples per second on one channel, the sample count is seconds × 1000, so
            // 0.5 s gives 500 samples.
            return AddAsset(AssetTypes.Audio, AudioClip.Create("Bell", (int)(seconds * 1000), 1, 1000, false));
        }

        [Fact]
        public void AnAudioAssetPlaysAndItsPlayingStateReachesTheSignals()
        {
            new GameObject("Editor").AddComponent<GizmoSpawner>();
            Guid clip = AddClip(1f);
            BoolSignal isPlaying = NewSignal<BoolSignal>();
            FloatSignal volume = NewSignal<FloatSignal>();
            AudioData audio = Load<AudioData>(new GameObject("Speaker"), "{\"AssetGuid\":\"" + clip + "\",\"Volume\":0.5,\"PlayOnStart\":true,"
                + "\"IsPlayingSignalConnector\":" + Connector("Outgoing", isPlaying) + ",\"VolumeSignalConnector\":" + Connector("Incoming", volume) + "}");
            AudioSource source = audio.GetComponent<AudioSource>();
            Assert.Equal("AudioDataGizmo", audio.transform.GetChild(0).name);
            Assert.Equal(("Bell", 0.5f), (source.clip.name, source.volume));
            // PlayOnStart starts playback during loading, before any frame has run.
            Assert.True(audio.IsPlaying);

            volume.ChangeValue(0.8f);
            Assert.Equal(0.8f, source.volume);

            audio.Pause();
            // Seeking while paused stays paused, and the outgoing signal only turns false after
            // the next frame.
            audio.ChangeTime(0.25f);
            Assert.Equal((false, 0.25f), (audio.IsPlaying, source.time));
            Engine.Step(FRAME);
            Assert.False(isPlaying.Value);

            audio.Play();
            // Half a second of playback from 0.25 puts the clip at 0.75.
            Engine.Step(0.5f);
            Assert.Equal(0.75f, source.time, 4);
            Assert.True(isPlaying.Value);

            audio.Stop();
            Engine.Step(FRAME);
            Assert.False(isPlaying.Value);
        }

        [Fact]
        public void AnAudioWithoutAnAssetStillTakesItsVolumeSignal()
        {
            FloatSignal volume = NewSignal<FloatSignal>();
            // There is no AssetGuid, yet the incoming volume signal is still connected.
            AudioData audio = Load<AudioData>(new GameObject("Speaker"), "{\"VolumeSignalConnector\":" + Connector("Incoming", volume) + "}");

            volume.ChangeValue(0.4f);

            Assert.Equal(0.4f, audio.GetComponent<AudioSource>().volume);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void AtTheClipsEndPlayingStopsUnlessItLoops(bool isLooping)
        {
            BoolSignal isPlaying = NewSignal<BoolSignal>();
            AudioData audio = Load<AudioData>(new GameObject("Speaker"), "{\"AssetGuid\":\"" + AddClip(0.5f) + "\",\"IsPlayingSignalConnector\":" + Connector("Outgoing", isPlaying) + "}");
            audio.ChangeIsLooping(isLooping);
            audio.ChangePlayOnStart(true);
            // Turning PlayOnStart on after loading still starts playback within one frame.
            Engine.Step(FRAME);
            Assert.True(isPlaying.Value);

            // Three 0.2 s steps run 0.6 s against a 0.5 s clip, and the extra frame lets the
            // outgoing signal catch up, so only a looping clip still plays.
            Steps(3, 0.2f);
            Engine.Step(FRAME);

            Assert.Equal(isLooping, isPlaying.Value);
            Assert.Equal(isLooping, audio.IsPlaying);
        }
    }
}
