using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Scripts.Serialization;
using UnityEngine;
using UnityEngine.Video;
using WorldBuilder.AssetManagment;
using WorldBuilder.Core;
using WorldBuilder.Core.Components;
using WorldBuilder.Hopper;
using WorldBuilder.Plugins;
using WorldBuilder.Plugins.Serialization;
using Xunit;
using ProcessStatus = Daltavio.Processes.Process.ProcessStatus;

namespace WorldBuilder.Tests
{
    /// <summary>
    /// xUnit builds a new instance per test, so each test gets a fresh folder; Dispose puts the
    /// working directory back before deleting the folder the test may have made current.
    /// </summary>
    public class AssetTests : SceneTest, IDisposable
    {
        private readonly string m_Folder = Directory.CreateTempSubdirectory("worldbuilder").FullName;
        private readonly string m_WorkingDirectory = Directory.GetCurrentDirectory();

        public void Dispose()
        {
            Directory.SetCurrentDirectory(m_WorkingDirectory);
            Directory.Delete(m_Folder, true);
        }

        /// <summary>
        /// A blank texture's PNG; only its width and height matter to the tests.
        /// </summary>
        private static byte[] Png(int width, int height)
        {
            return new Texture2D(width, height).EncodeToPNG();
        }

        /// <summary>
        /// Writes under the folder's Resources, making any subfolders of the path first.
        /// </summary>
        private void WriteResource(string path, byte[] data)
        {
            string file = Path.Combine(m_Folder, "Resources", path);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllBytes(file, data);
        }

        [Fact]
        public void ABuiltInAssetLoadsFromResourcesAndComponentsFindIt()
        {
            WriteResource("Icons/star.png", Png(6, 3));
            Directory.SetCurrentDirectory(m_Folder);
            // The path names the resource without its extension, while the file on disk is
            // star.png.
            AssetMetaData metaData = MetaData(AssetTypes.Image, "Icons/star");
            Asset asset = new Asset(null, metaData, null, new LoadBuiltInAssetProcess(metaData));
            int loaded = 0;
            asset.OnAssetLoaded += a => loaded++;
            AssetDatabase.Instance.Add(asset);

            asset.Load();
            // The second Load adds nothing: the assertion below expects one OnAssetLoaded call.
            asset.Load();
            ButtonData button = new GameObject("Button").AddComponent<ButtonData>();
            // SetImage is given the asset's id, and ImageAssetGuid must equal its string form.
            button.SetImage(metaData.Id);

            Assert.Equal((true, 1), (asset.IsLoaded, loaded));
            Assert.Equal((6, 3), (((Texture2D)asset.GetObject()).width, ((Texture2D)asset.GetObject()).height));
            Assert.Equal(metaData.Id.ToString(), button.ImageAssetGuid);
        }

        [Theory]
        [InlineData(AssetTypes.Audio, typeof(AudioClip))]
        [InlineData(AssetTypes.Prototype, typeof(GameObject))]
        [InlineData(AssetTypes.SkyBox, typeof(Material))]
        [InlineData(AssetTypes.Video, typeof(VideoClip))]
        [InlineData(AssetTypes.Script, typeof(string))]
        public void EachBuiltInTypeLoadsItsKindOfObject(AssetTypes type, Type expected)
        {
            // One file, read as each type in turn; its contents only matter for the Script case.
            WriteResource("Builtin/thing.dat", Encoding.UTF8.GetBytes("print('hi')"));
            Directory.SetCurrentDirectory(m_Folder);
            AssetMetaData metaData = MetaData(type, "Builtin/thing");
            Asset asset = new Asset(null, metaData, null, new LoadBuiltInAssetProcess(metaData));

            asset.Load();

            Assert.IsType(expected, asset.GetObject());
            // A loaded engine object must be named after the file, thing, without folder or
            // extension; a script yields the file's text itself.
            Assert.Equal(expected == typeof(string) ? "print('hi')" : "thing", asset.GetObject() is UnityEngine.Object o ? o.name : asset.GetObject());
        }

        // The app's importer and provider, as World Builder hands them in
        private class Importer : IAssetImporter
        {
            /// <summary>
            /// Guid of the texture a material should use; null gives Guid.Empty.
            /// </summary>
            public string TextureGuid;

            public IEnumerator ImportAudioFromMemoryStream(MemoryStream ms, Action<AudioClip> callback, string filename)
            {
                // Waits one frame before handing over the clip, so audio only arrives on a later
                // frame; the clip's length is the byte count at 1000 Hz, 500 bytes giving 0.5 s.
                yield return null;
                callback(AudioClip.Create(filename, (int)ms.Length, 1, 1000, false));
            }

            public List<TextureFrame> ImportImage(Stream stream, string path)
            {
                Texture2D texture = new Texture2D(2, 2);
                // LoadImage replaces the 2 by 2 size with the decoded image's.
                texture.LoadImage(LoadAssetFromMemoryStreamProcess.ReadFully(stream));
                return new List<TextureFrame> { new TextureFrame { Texture = texture } };
            }

            public string ImportVideoFileUrl(string path) => "file://" + path;
            public GameObject ImportModel(Stream stream, string path) => new GameObject(path);
            public string ImportText(Stream stream) => new StreamReader(stream).ReadToEnd();
            public Material ImportCubemapMaterial(Stream stream, string path) => new Material(Shader.Find("Skybox/Cubemap"));
            public WBMaterial ImportMaterial(Stream stream, string path) => new WBMaterial(new Material(Shader.Find("Lit")), TextureGuid == null ? Guid.Empty : Guid.Parse(TextureGuid));
        }

        private class Provider : IReferenceProvider
        {
            /// <summary>
            /// The same singleton the tests add assets to, so the material process can find the
            /// texture assets the tests add.
            /// </summary>
            public IAssetDatabase AssetDatabase => WorldBuilder.AssetManagment.AssetDatabase.Instance;
            public IAssetImporter AssetImporter { get; } = new Importer();
            public ILocation LoadedLocation => null;
            /// <summary>
            /// Loaded models are expected to be parented here, as the model check below asserts.
            /// </summary>
            public Transform HiddenVisualObjectsParent { get; } = new GameObject("Hidden").transform;
            public IHopperReference HopperReference => null;
        }

        private static (ProcessStatus, object) Run(AssetTypes type, Provider provider, string localAssetPath, string extractionFolder, bool fromStream, params (string, byte[])[] entries)
        {
            // Each entry becomes a stream keyed by its file name.
            var streams = entries.ToDictionary(e => e.Item1, e => new MemoryStream(e.Item2));
            var process = new LoadAssetFromMemoryStreamProcess(streams, type, provider, localAssetPath, extractionFolder, fromStream);
            ProcessStatus result = ProcessStatus.Running;
            // onFinished gives the outcome, Success or Failure, while Status itself must read
            // Finished after three frames.
            process.onFinished += status => result = status;
            process.Start();
            Steps(3);
            Assert.Equal(ProcessStatus.Finished, process.Status);
            return (result, process.LoadedObject);
        }

        [Fact]
        public void TheMemoryStreamProcessLoadsEachTypeThroughTheImporter()
        {
            Provider provider = new Provider();
            Assert.Equal("sound.ogg", ((AudioClip)Run(AssetTypes.Audio, provider, null, null, false, ("sound.ogg", new byte[500])).Item2).name);
            // A model comes back as a GameObject placed under the provider's hidden parent.
            Assert.Same(provider.HiddenVisualObjectsParent, ((GameObject)Run(AssetTypes.Model3d, provider, null, null, false, ("chair.glb", new byte[1])).Item2).transform.parent);
            Assert.Equal(4, ((TextureFrame)Run(AssetTypes.Image, provider, null, null, false, ("a.png", Png(4, 4))).Item2).Texture.width);
            Assert.Equal("Hello", Run(AssetTypes.Text, provider, null, null, false, ("t.txt", Encoding.UTF8.GetBytes("Hello"))).Item2);
            Assert.Equal("Skybox/Cubemap", ((Material)Run(AssetTypes.SkyBox, provider, null, null, false, ("sky.png", new byte[1])).Item2).shader.name);

            // The material importer names a texture already added as an asset, and the loaded
            // material must hold that very Texture2D.
            Texture2D wood = new Texture2D(2, 2);
            ((Importer)provider.AssetImporter).TextureGuid = AddAsset(AssetTypes.Texture, new TextureFrame { Texture = wood }).ToString();
            Assert.Same(wood, ((Material)Run(AssetTypes.Material, provider, null, null, false, ("m.mat", new byte[1])).Item2).mainTexture);

            // With an extraction folder and fromStream set, the video's bytes are written to that
            // folder under the entry name and the result is a file url to that copy.
            var (status, url) = Run(AssetTypes.Video, provider, null, m_Folder, true, ("clip.mp4", new byte[] { 1, 2, 3 }));
            Assert.Equal((ProcessStatus.Success, "file://" + Path.Combine(m_Folder, "clip.mp4")), (status, url));
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(m_Folder, "clip.mp4")));
        }

        [Fact]
        public void AMaterialTakesItsTextureWhenTheTextureLoadsLater()
        {
            WriteResource("wood.png", Png(3, 3));
            Directory.SetCurrentDirectory(m_Folder);
            AssetMetaData metaData = MetaData(AssetTypes.Texture, "wood");
            // The texture asset is only added, not loaded, yet the material loaded below ends up
            // with its 3 by 3 texture.
            AssetDatabase.Instance.Add(new Asset(null, metaData, null, new LoadBuiltInAssetProcess(metaData)));
            Provider provider = new Provider();
            ((Importer)provider.AssetImporter).TextureGuid = metaData.Id.ToString();

            Material material = (Material)Run(AssetTypes.Material, provider, null, null, false, ("m.mat", new byte[1])).Item2;

            Assert.Equal(3, material.mainTexture.width);
        }

        [Fact]
        public void AnImageSequenceAddsUpTheFramesOfItsImageEntries()
        {
            // Only the image entries count: one.png and two.JPG are kept, the upper-case extension
            // included, while the pdf and txt entries are dropped; each texture is named after its
            // entry.
            var (_, frames) = Run(AssetTypes.ImageSequence, new Provider(), null, null, false,
                ("one.png", Png(1, 1)), ("two.JPG", Png(2, 2)), ("doc.pdf", new byte[1]), ("notes.txt", new byte[1]));

            Assert.Equal(new[] { "one.png", "two.JPG" }, ((List<TextureFrame>)frames).Select(f => f.Texture.name));
        }

        [Fact]
        public void AVideoEntryWhosePathLeavesTheFolderIsRefused()
        {
            string extraction = Directory.CreateDirectory(Path.Combine(m_Folder, "videos")).FullName;

            // The entry name climbs out of the videos folder, so the process fails, returns no url
            // and writes nothing beside it.
            var (status, url) = Run(AssetTypes.Video, new Provider(), null, extraction, true, ("../escape.mp4", new byte[1]));

            Assert.Equal((ProcessStatus.Failure, null), (status, url));
            Assert.False(File.Exists(Path.Combine(m_Folder, "escape.mp4")));
        }

        [Fact]
        public void AssetFilesAreReadFromZipArchives()
        {
            string wbb = Path.Combine(m_Folder, "movie.wbb");
            using (ZipArchive zip = ZipFile.Open(wbb, ZipArchiveMode.Create))
            {
                using (Stream entry = zip.CreateEntry("clip.mp4").Open())
                {
                    entry.Write(Encoding.UTF8.GetBytes("frames"));
                }
            }

            // The local asset path is the zip itself, so the clip is read from its entry, not from
            // the empty stream, and extracted beside the zip as the archive's name, an underscore
            // and the entry name: movie_clip.mp4.
            var (status, url) = Run(AssetTypes.Video, new Provider(), wbb, null, false, ("clip.mp4", new byte[0]));

            Assert.Equal((ProcessStatus.Success, "file://" + Path.Combine(m_Folder, "movie_clip.mp4")), (status, url));
            Assert.Equal("frames", AssetFileHandler.DecodeString(AssetFileHandler.GetDataFromZipFile(wbb, "clip.mp4")));
            Assert.Null(AssetFileHandler.GetDataFromZipFile(wbb, "missing.mp4"));
        }

        [Fact]
        public void MetadataSurvivesSavingAndLoading()
        {
            Guid id = Guid.NewGuid();
            // Built with the metadata's stored field names as keys, then saved and loaded twice,
            // so each field must survive a full round trip.
            string json = JsonConvert.SerializeObject(new
            {
                m_IdString = id.ToString(),
                m_AssetType = AssetTypes.Video,
                m_Name = "Trailer",
                m_Origin = new { m_SourceType = AssetSourceTypes.Remote, m_WbbUrl = "https://example.com/trailer.wbb" },
                m_IconRaw = Png(5, 7),
                m_ThumbnailsSerialized = new[] { Png(3, 2), Encoding.ASCII.GetBytes("thumb.png"), Encoding.ASCII.GetBytes("thumb.mp4"), null },
                m_ThumbnailTypesSerialized = new[] { Thumbnail.ThumbnailType.Texture, Thumbnail.ThumbnailType.ImageFilePath, Thumbnail.ThumbnailType.VideoFilePath, Thumbnail.ThumbnailType.Invalid }
            });

            string saved = JsonConvert.SerializeObject(JsonConvert.DeserializeObject<AssetMetaData>(json));
            AssetMetaData metaData = JsonConvert.DeserializeObject<AssetMetaData>(saved);

            Assert.Equal((id, AssetTypes.Video, "Trailer", "https://example.com/trailer.wbb"), (metaData.Id, metaData.AssetType, metaData.Name, metaData.Origin.WbbUrl));
            JObject savedAgain = JObject.Parse(JsonConvert.SerializeObject(metaData));
            Texture2D icon = new Texture2D(1, 1);
            // The icon's PNG bytes must decode back to its 5 by 7 size.
            icon.LoadImage(savedAgain["m_IconRaw"].ToObject<byte[]>());
            Assert.Equal((5, 7), (icon.width, icon.height));
            // The thumbnail types are stored as numbers: Texture 1, ImageFilePath 2, VideoFilePath
            // 3 and Invalid 0, kept in the order given.
            Assert.Equal(new[] { 1, 2, 3, 0 }, savedAgain["m_ThumbnailTypesSerialized"].Select(t => (int)t));
            byte[][] thumbnails = savedAgain["m_ThumbnailsSerialized"].ToObject<byte[][]>();
            // File path thumbnails keep their path as ASCII bytes, and an Invalid one keeps null.
            Assert.Equal(("thumb.png", "thumb.mp4", null), (Encoding.ASCII.GetString(thumbnails[1]), Encoding.ASCII.GetString(thumbnails[2]), thumbnails[3]));
            // A thumbnail whose content does not fit its type, a texture given as a path or a path
            // given as a texture, becomes Invalid.
            Assert.Equal(Thumbnail.ThumbnailType.Invalid, new Thumbnail(Thumbnail.ThumbnailType.ImageFilePath, new Texture2D(1, 1)).Type);
            Assert.Equal(Thumbnail.ThumbnailType.Invalid, new Thumbnail(Thumbnail.ThumbnailType.Texture, "thumb.png").Type);
        }
    }

    public class TextAndMaterialTests : SceneTest
    {
        /// <summary>
        /// Switches the UI culture only for the lookup and restores it in finally, even if GetText
        /// throws.
        /// </summary>
        private static string GetText(TextData textData, string key, string culture)
        {
            CultureInfo before = CultureInfo.CurrentUICulture;
            CultureInfo.CurrentUICulture = new CultureInfo(culture);
            try
            {
                return textData.GetText(key);
            }
            finally
            {
                CultureInfo.CurrentUICulture = before;
            }
        }

        [Fact]
        public void ATableGivesEachKeysTextInTheSystemLanguageWithFallbacks()
        {
            TextData textData = new TextData();
            // The header row names the languages. Traced: greeting in German gives Hallo; farewell
            // has an empty German cell and falls back to English, Bye; only has no text at all and
            // falls back to its key.
            textData.AssignValue("key,English,German\ngreeting,Hello,Hallo\nfarewell,Bye,\nonly,,\n");

            Assert.Equal("Hallo", GetText(textData, "greeting", "de-DE"));
            Assert.Equal("Hello", GetText(textData, "greeting", "en-GB"));
            Assert.Equal("Bye", GetText(textData, "farewell", "de-DE"));
            Assert.Equal("only", GetText(textData, "only", "de-DE"));

            // A notes column before the languages; the system language has no column
            textData.AssignValue("key,Notes,English,German\ngreeting,informal,Hello,Hallo\n");
            Assert.Equal("Hallo", GetText(textData, "greeting", "de-DE"));
            // French has no column, so the English text is given.
            Assert.Equal("Hello", GetText(textData, "greeting", "fr-FR"));
        }

        [Fact]
        public void APlainTextIsKeptWhole()
        {
            TextData textData = new TextData();
            // This text is given back whole for any key, its comma and line break included, rather
            // than split as a table.
            textData.AssignValue("Welcome to the museum,\nplease enjoy your visit.");

            Assert.Equal("Welcome to the museum,\nplease enjoy your visit.", GetText(textData, "anything", "de-DE"));
        }

        [Fact]
        public void AMaterialIsSwitchedBetweenOpaqueAndTransparent()
        {
            Material material = new Material(Shader.Find("Universal Render Pipeline/Lit"));

            MaterialSurfaceType.SetSurfaceType(material, MaterialSurfaceType.SurfaceType.Transparent);
            Assert.Equal((3000, 1f, 0f, 5f, 10f, true), (material.renderQueue, material.GetFloat("_Surface"), material.GetFloat("_ZWrite"),
                material.GetFloat("_SrcBlend"), material.GetFloat("_DstBlend"), material.IsKeywordEnabled("_SURFACE_TYPE_TRANSPARENT")));

            // Switching back must undo each value: queue 2000, _Surface 0, depth writing on,
            // blending One (1) with Zero (0) and the keyword off.
            MaterialSurfaceType.SetSurfaceType(material, MaterialSurfaceType.SurfaceType.Opaque);
            Assert.Equal((2000, 0f, 1f, 1f, 0f, false), (material.renderQueue, material.GetFloat("_Surface"), material.GetFloat("_ZWrite"),
                material.GetFloat("_SrcBlend"), material.GetFloat("_DstBlend"), material.IsKeywordEnabled("_SURFACE_TYPE_TRANSPARENT")));
        }
    }

    public class PluginTests : SceneTest
    {
        /// <summary>
        /// An empty plugin, used only for its name.
        /// </summary>
        private class GalleryPlugin : PluginBase
        {
        }

        [Fact]
        public void APluginIsNamedAndItsExportListSurvivesSavingAndLoading()
        {
            AssetExportList exports = new AssetExportList();
            exports.Assets.Add(new AssetExport { Guid = Guid.NewGuid().ToString(), AssetFilename = "vase.wbb", AssetType = AssetTypes.Model3d });

            AssetExportList loaded = JsonConvert.DeserializeObject<AssetExportList>(JsonConvert.SerializeObject(exports));

            // The name has the form of the type's full name, the nested class after a plus.
            Assert.Equal("WorldBuilder.Tests.PluginTests+GalleryPlugin", new GalleryPlugin().Name());
            Assert.Equal((exports.Assets[0].Guid, "vase.wbb", AssetTypes.Model3d), (loaded.Assets[0].Guid, loaded.Assets[0].AssetFilename, loaded.Assets[0].AssetType));
        }

        [Fact]
        public void InThePlayerComponentsTakeTheirObjectsFromTheShallowAssets()
        {
            string guid = Guid.NewGuid().ToString();
            AudioClip clip = AudioClip.Create("Wind", 1000, 1, 1000, false);
            // Static settings on DataComponentBase, which outlive this test: with shallow loading
            // on, AudioData takes its clip from this dictionary by its guid.
            DataComponentBase.SetLoadShallowAssets(true);
            DataComponentBase.SetShallowAssets(new Dictionary<string, ShallowAsset> { { guid, new ShallowAsset { Guid = guid, AssetType = AssetTypes.Audio, Object = clip } } });

            AudioData audio = Load<AudioData>(new GameObject("Speaker"), "{\"AssetGuid\":\"" + guid + "\"}");

            Assert.Same(clip, audio.GetComponent<AudioSource>().clip);
        }
    }
}
