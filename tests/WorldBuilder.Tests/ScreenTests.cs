/*
 * Exercises the screen components in a test scene: the base ScreenData with its quad, collider and
 * three sizing modes, plus the image, image-collection and video screens. Each test adds a
 * component to a new GameObject or rebuilds it from JSON with Load. It then drives the component
 * through its Change methods and Engine.Step calls. Finally it checks the mesh, material,
 * collider, VideoPlayer or connected signals. A single FRAME step comes before assertions that
 * need a frame to pass after the call.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Video;
using WorldBuilder.AssetManagment;
using WorldBuilder.Core.Components;
using WorldBuilder.Signals;
using Xunit;
using ScreenTypes = WorldBuilder.Core.Components.ScreenData.ScreenTypes;

namespace WorldBuilder.Tests
{
    public class ScreenTests : SceneTest
    {
        /// <summary>
        /// Shorthand for the screen's generated quad, read through MeshFilter.mesh.
        /// </summary>
        private static Mesh Quad(Component screen) => screen.GetComponent<MeshFilter>().mesh;

        [Fact]
        public void AScreensQuadAndColliderFollowItsSize()
        {
            // A fresh screen is a four-vertex quad of two triangles (six indices) using the URP
            // Simple Lit shader; its default size, shown by the next test, is 1.6 by 0.9.
            ScreenData screen = new GameObject("Screen").AddComponent<ScreenData>();
            Assert.Equal("Universal Render Pipeline/Simple Lit", screen.GetComponent<MeshRenderer>().material.shader.name);
            Assert.Equal((4, 6, 4, 4), (Quad(screen).vertices.Length, Quad(screen).triangles.Length, Quad(screen).normals.Length, Quad(screen).uv.Length));

            // In the default mode the width drives the height at 16:9: 3.2 * 9 / 16 = 1.8.
            screen.ChangeWidth(3.2f);

            Assert.Equal(1.8f, screen.Height, 4);
            // Vertex 3 is the top-right corner, so the quad runs from its local origin at the
            // bottom-left to (width, height).
            AssertNear(new Vector3(3.2f, 1.8f, 0), Quad(screen).vertices[3]);
            BoxCollider collider = screen.GetComponent<BoxCollider>();
            // The collider matches the quad with a depth of 1 and is centred at half the size,
            // because the quad starts at the origin rather than being centred on it.
            AssertNear(new Vector3(3.2f, 1.8f, 1), collider.size);
            AssertNear(new Vector3(1.6f, 0.9f, 0), collider.center);
        }

        [Fact]
        public void EachScreenTypeHasItsOwnWidthAndHeightRules()
        {
            ScreenData screen = new GameObject("Screen").AddComponent<ScreenData>();
            // The default mode ignores height changes and rejects zero or negative widths, so all
            // three calls leave the 1.6 by 0.9 default.
            screen.ChangeHeight(2f);
            screen.ChangeWidth(0f);
            screen.ChangeWidth(-1f);
            Assert.Equal((1.6f, 0.9f), (screen.Width, screen.Height));

            screen.ChangeScreenType(ScreenTypes.FixedHeight);
            // FixedHeight reverses the rule: the width call is ignored, height 1.8 gives width 1.8
            // * 16 / 9 = 3.2, and height 0 is rejected.
            screen.ChangeWidth(5f);
            screen.ChangeHeight(1.8f);
            screen.ChangeHeight(0f);
            Assert.Equal((3.2f, 1.8f), (screen.Width, screen.Height));

            screen.ChangeScreenType(ScreenTypes.FixedWidthAndFixedHeight);
            // With both sides fixed, the width is set alone, giving a 1.8 square. The texture is
            // then stretched vertically by 16/9 ≈ 1.778 with an offset of -(1.778 - 1) / 2 ≈
            // -0.389, so a 16:9 image covers the middle of the square.
            screen.ChangeWidth(1.8f);
            Material material = screen.GetComponent<MeshRenderer>().material;
            Assert.Equal((1.8f, 1.8f), (screen.Width, screen.Height));
            Assert.Equal(16f / 9f, material.mainTextureScale.y, 4);
            Assert.Equal(-(16f / 9f - 1f) / 2f, material.mainTextureOffset.y, 4);

            // Returning to FixedWidth resets the texture scale and offset and recomputes the
            // height from the kept width: 1.8 / (16/9) = 1.0125.
            screen.ChangeScreenType(ScreenTypes.FixedWidth);
            Assert.Equal((1f, 0f), (material.mainTextureScale.y, material.mainTextureOffset.y));
            Assert.Equal(1.8f / (16f / 9f), screen.Height, 4);
        }

        [Fact]
        public void ASavedScreenIsRebuiltFromItsValues()
        {
            // ScreenType 2 in JSON is FixedWidthAndFixedHeight, so the saved 2 by 1 size survives
            // instead of being recomputed from the width.
            ScreenData saved = Load<ScreenData>(new GameObject("Saved"), "{\"Width\":2.0,\"Height\":1.0,\"ScreenType\":2}");
            saved.ChangeHasShadow(false);
            // The second screen is loaded from the first one's serialised state, so the shadow
            // flag set after the first load has to travel through the JSON to end up as
            // ShadowCastingMode.Off.
            ScreenData screen = Load<ScreenData>(new GameObject("Screen"), JsonConvert.SerializeObject(saved, AppSettings));
            screen.ChangeIsDoubleSided(true);

            Assert.Equal(ScreenTypes.FixedWidthAndFixedHeight, screen.ScreenType);
            Assert.Equal(ShadowCastingMode.Off, screen.GetComponent<MeshRenderer>().shadowCastingMode);
            AssertNear(new Vector3(2f, 1f, 0), Quad(screen).vertices[3]);
            Assert.True(screen.IsDoubleSided);
        }

        [Fact]
        public void AnImageScreenShowsItsImageAndTakesItsRatio()
        {
            ImageScreenData screen = new GameObject("Picture").AddComponent<ImageScreenData>();
            Texture2D image = Texture(200, 100);
            // A null image is accepted before the real one is set.
            screen.SetImage(null);
            screen.SetImage(image);
            Engine.Step(FRAME);

            Material material = screen.GetComponent<MeshRenderer>().material;
            Assert.Same(image, material.mainTexture);
            Assert.Equal(TextureWrapMode.Clamp, image.wrapMode);
            // The image's 200:100 ratio replaces 16:9, giving a height of 1.6 / 2 = 0.8; the
            // texture's wrap mode is also switched to Clamp.
            Assert.Equal(0.8f, screen.Height, 4);
        }

        /// <summary>
        /// Registers the textures, in order, as one ImageSequence asset of TextureFrame entries and
        /// returns its Guid.
        /// </summary>
        private static Guid AddCollection(params Texture2D[] textures)
        {
            return AddAsset(AssetTypes.ImageSequence, new List<TextureFrame>(Array.ConvertAll(textures, t => new TextureFrame { Texture = t })));
        }

        [Fact]
        public void AnImageCollectionShowsItsFramesInTurn()
        {
            Texture2D first = Texture(100, 100), second = Texture(200, 100), third = Texture(300, 100);
            Guid collection = AddCollection(first, second, third);
            ImageCollectionScreenData screen = new GameObject("Slideshow").AddComponent<ImageCollectionScreenData>();
            Material material = screen.GetComponent<MeshRenderer>().material;

            // Starting at index 1 shows the second frame, whose 200:100 ratio gives a height of
            // 0.8.
            screen.ChangeImageCollectionAsset(collection, 1);
            Engine.Step(FRAME);
            Assert.Same(second, material.mainTexture);
            Assert.Equal(0.8f, screen.Height, 4);

            // The third frame is 300:100, so the height becomes 1.6 / 3 ≈ 0.533. One more
            // NextImage wraps to the first frame, while PreviousImage on the first frame stays
            // there.
            screen.NextImage();
            Assert.Same(third, material.mainTexture);
            Assert.Equal(1.6f / 3f, screen.Height, 4);
            screen.NextImage();
            Assert.Same(first, material.mainTexture);
            screen.PreviousImage();
            Assert.Same(first, material.mainTexture);

            // With a one-second interval and a restart at index 0, the first frame still shows
            // after 0.5 s and gives way to the second once 1.1 s have passed.
            screen.ChangeDisplayInterval(1f);
            screen.ChangeImageCollectionAsset(collection, 0);
            Engine.Step(0.5f);
            Assert.Same(first, material.mainTexture);
            Engine.Step(0.6f);
            Assert.Same(second, material.mainTexture);
        }

        [Fact]
        public void ACollectionThatDoesNotLoopStaysOnItsLastFrame()
        {
            Texture2D first = Texture(100, 100), second = Texture(100, 100);
            // Loaded through AssetGuidAsString, the collection shows its first frame straight
            // after Load, with no frame step.
            ImageCollectionScreenData screen = Load<ImageCollectionScreenData>(new GameObject("Slideshow"),
                "{\"AssetGuidAsString\":\"" + AddCollection(first, second) + "\",\"IsLooping\":false}");
            Material material = screen.GetComponent<MeshRenderer>().material;
            Assert.Same(first, material.mainTexture);

            // With IsLooping false, the second NextImage on the last frame is ignored rather than
            // wrapping.
            screen.NextImage();
            screen.NextImage();

            Assert.Same(second, material.mainTexture);
        }

        [Fact]
        public void SetDataKeepsTheScreenValuesBesideTheCollection()
        {
            ImageCollectionScreenData screen = new GameObject("Slideshow").AddComponent<ImageCollectionScreenData>();
            Guid collection = AddCollection(Texture(100, 100));

            // The arguments go in as guid, height 2, width 4, double-sided, type and shadow;
            // FixedWidthAndFixedHeight keeps the 4 by 2 size despite the square texture.
            screen.SetData(collection, 2f, 4f, true, ScreenTypes.FixedWidthAndFixedHeight, false);
            Engine.Step(FRAME);

            Assert.Equal((collection, 2f, 4f, true, ScreenTypes.FixedWidthAndFixedHeight, false),
                (screen.AssetGuid, screen.Height, screen.Width, screen.IsDoubleSided, screen.ScreenType, screen.HasShadow));
        }

        private static VideoScreenData NewVideoScreen()
        {
            // The prefab's control bar, made before the component as instantiating the prefab would
            GameObject screenObject = new GameObject("Video");
            new GameObject("Timeline").transform.SetParent(screenObject.transform);
            new GameObject("TimeIndicator").transform.SetParent(screenObject.transform);
            // The tests read these children back as GetChild(0) for the timeline and GetChild(1)
            // for the indicator, so their order matters.
            return screenObject.AddComponent<VideoScreenData>();
        }

        [Fact]
        public void AVideoScreenPlaysItsClipWithAControlBar()
        {
            BoolSignal isPlaying = NewSignal<BoolSignal>();
            // The clip is 100 frames at 10 fps, so it is 10 s long, with a 2:1 ratio.
            VideoClip clip = new VideoClip { width = 200, height = 100, frameCount = 100, frameRate = 10 };
            Guid video = AddAsset(AssetTypes.Video, clip);
            VideoScreenData screen = NewVideoScreen();
            // VideoScreenType 1 with a clip asset makes the player use VideoSource.VideoClip.
            // PlayOnStart starts playback, and the outgoing connector mirrors the playing state
            // into isPlaying.
            Load(screen, "{\"AssetGuid\":\"" + video + "\",\"VideoScreenType\":1,\"PlayOnStart\":true,\"IsPlayingSignalConnector\":" + Connector("Outgoing", isPlaying) + "}");
            VideoPlayer player = screen.GetComponent<VideoPlayer>();
            Transform timeline = screen.transform.GetChild(0), indicator = screen.transform.GetChild(1);

            Engine.Step(5f);
            Engine.Step(FRAME);

            Assert.Equal((VideoSource.VideoClip, true), (player.source, screen.IsPlaying));
            // The height comes from the clip's 2:1 ratio: 1.6 / 2 = 0.8.
            Assert.Equal(0.8f, screen.Height, 4);
            // The timeline is a 1.6 by 0.08 quad placed 0.08 below the screen and offset 0.001
            // along z. The indicator travels between insets of 0.016 at each end, so 5 s into the
            // 10 s clip its x is 0.016 + 0.5 * (1.6 - 0.032) = 0.8.
            AssertNear(new Vector3(1.6f, 0.08f, 0), timeline.GetComponent<MeshFilter>().mesh.vertices[3]);
            AssertNear(new Vector3(0, -0.08f, 0.001f), timeline.position);
            AssertNear(new Vector3(0.016f + 0.5f * (1.6f - 0.032f), -0.08f, 0), indicator.position);
            // The collider extends to take in the control bar, so its height exceeds the screen's
            // by more than 0.05.
            Assert.True(screen.GetComponent<BoxCollider>().size.y > screen.Height + 0.05f);

            screen.Pause();
            // Seeking while paused sets the player time to 2 s, and after a frame the signal
            // reports not playing.
            screen.ChangeTime(2f);
            Engine.Step(FRAME);
            Assert.Equal((false, 2.0), (isPlaying.Value, player.time));

            // Shadow and width changes reach the control bar: it stops casting shadows and widens
            // to 3.2 while staying 0.08 tall.
            screen.ChangeHasShadow(false);
            screen.ChangeWidth(3.2f);
            Assert.Equal(ShadowCastingMode.Off, timeline.GetComponent<MeshRenderer>().shadowCastingMode);
            AssertNear(new Vector3(3.2f, 0.08f, 0), timeline.GetComponent<MeshFilter>().mesh.vertices[3]);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void AtTheVideosEndItWrapsWhenLoopingElseStops(bool isLooping)
        {
            BoolSignal isPlaying = NewSignal<BoolSignal>();
            VideoScreenData screen = NewVideoScreen();
            // The clip is 10 frames at 10 fps, one second long; without PlayOnStart, playback
            // starts with PlayPause.
            Load(screen, "{\"AssetGuid\":\"" + AddAsset(AssetTypes.Video, new VideoClip { width = 100, height = 100, frameCount = 10, frameRate = 10 })
                + "\",\"VideoScreenType\":1,\"IsPlayingSignalConnector\":" + Connector("Outgoing", isPlaying) + "}");
            screen.ChangeIsLooping(isLooping);
            screen.PlayPause();
            Engine.Step(FRAME);
            Assert.True(isPlaying.Value);

            // The two 0.6 s steps carry playback past the 1 s end: a looping clip keeps playing,
            // while a non-looping one turns the signal false.
            Steps(2, 0.6f);
            Engine.Step(FRAME);

            Assert.Equal(isLooping, isPlaying.Value);
        }

        [Fact]
        public void AClipScreenWhoseAssetIsGoneStillLoads()
        {
            VideoScreenData screen = NewVideoScreen();
            // The Guid names no registered asset, yet Load completes, leaves VideoUrl null and
            // still applies IsLooping to the player.
            Load(screen, "{\"AssetGuid\":\"" + Guid.NewGuid() + "\",\"VideoScreenType\":1,\"IsLooping\":true}");

            Assert.Equal((null, true), (screen.VideoUrl, screen.GetComponent<VideoPlayer>().isLooping));
        }

        [Fact]
        public void AUrlScreenPlaysItsUrlAndKeepsItsSize()
        {
            VideoScreenData screen = NewVideoScreen();
            // A string path registered as the video asset switches the player to VideoSource.Url
            // even though the JSON names type 1, and VideoUrl reports the path as a file URL.
            Load(screen, "{\"AssetGuid\":\"" + AddAsset(AssetTypes.Video, "/tmp/movie.mp4") + "\",\"VideoScreenType\":1}");
            VideoPlayer player = screen.GetComponent<VideoPlayer>();
            Assert.Equal((VideoSource.Url, "/tmp/movie.mp4", "file:///tmp/movie.mp4"), (player.source, player.url, screen.VideoUrl));

            // Setting a URL changes VideoScreenType to Url along with the player's url, while the
            // height stays at exactly the default 0.9.
            screen.ChangeVideoUrl("https://example.com/clip.mp4");
            screen.Play();
            Engine.Step(FRAME);

            Assert.Equal((VideoScreenData.VideoScreenTypes.Url, "https://example.com/clip.mp4", true), (screen.VideoScreenType, player.url, screen.IsPlaying));
            Assert.Equal(0.9f, screen.Height);
            // Stop clears IsPlaying at once, without a frame step.
            screen.Stop();
            Assert.False(screen.IsPlaying);
        }
    }
}
