// Stand-in for the Unity engine (UnityEngine, UnityEngine.Events, UnityEngine.Serialization): lights, text
// assets, Resources, Application, Debug and the serialization callback. Not Unity's code: a plain replacement
// written from the project's calls.
using System;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public enum LightShadows
    {
        None,
        Soft
    }

    public class Light : Behaviour
    {
        public Color color { get; set; } = Color.white;
        public float range { get; set; } = 10f;
        public float intensity { get; set; } = 1f;
        public LightShadows shadows { get; set; }
    }

    public class TextAsset : Object
    {
        public TextAsset(string text)
        {
            this.text = text;
        }

        public string text { get; private set; }
    }

    public static class Resources
    {
        // A file named path, with any extension, under Resources/ in the working directory
        public static T Load<T>(string path) where T : Object
        {
            string directory = Path.Combine(Directory.GetCurrentDirectory(), "Resources", Path.GetDirectoryName(path) ?? "");
            string file = Directory.Exists(directory)
                ? Directory.GetFiles(directory).FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == Path.GetFileName(path))
                : null;
            if (file == null)
            {
                return null;
            }

            Object loaded;
            if (typeof(T) == typeof(TextAsset))
            {
                loaded = new TextAsset(File.ReadAllText(file));
            }
            else if (typeof(T) == typeof(Texture2D))
            {
                Texture2D texture = new Texture2D(2, 2);
                texture.LoadImage(File.ReadAllBytes(file));
                loaded = texture;
            }
            else
            {
                // Any other type comes back as a new empty object named after the file; Unity
                // loads the file's content into the asset.
                loaded = (Object)Activator.CreateInstance(typeof(T), true);
            }
            loaded.name = Path.GetFileNameWithoutExtension(file);
            return (T)loaded;
        }
    }

    public enum SystemLanguage
    {
        Afrikaans,
        Arabic,
        Basque,
        Belarusian,
        Bulgarian,
        Catalan,
        Chinese,
        Czech,
        Danish,
        Dutch,
        English,
        Estonian,
        Faroese,
        Finnish,
        French,
        German,
        Greek,
        Hebrew,
        Hungarian,
        Icelandic,
        Indonesian,
        Italian,
        Japanese,
        Korean,
        Latvian,
        Lithuanian,
        Norwegian,
        Polish,
        Portuguese,
        Romanian,
        Russian,
        SerboCroatian,
        Slovak,
        Slovenian,
        Spanish,
        Swedish,
        Thai,
        Turkish,
        Ukrainian,
        Vietnamese,
        Unknown
    }

    public static class Application
    {
        // The language of the current UI culture
        public static SystemLanguage systemLanguage
        {
            get
            {
                CultureInfo culture = CultureInfo.CurrentUICulture;
                while (!culture.IsNeutralCulture && !culture.Parent.Equals(CultureInfo.InvariantCulture))
                {
                    culture = culture.Parent;
                }
                // Reads the .NET UI culture rather than the operating system's language as Unity
                // does; a neutral culture whose English name matches no member exactly, Serbian
                // for instance, gives Unknown.
                return Enum.TryParse(culture.EnglishName, out SystemLanguage language) ? language : SystemLanguage.Unknown;
            }
        }
    }

    public static class Debug
    {
        /// <summary>
        /// All three write to standard output, warnings and exceptions marked only by a prefix,
        /// instead of to Unity's console and log.
        /// </summary>
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogException(Exception exception) => Console.WriteLine("Exception: " + exception);
    }

    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
}

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class FormerlySerializedAsAttribute : Attribute
    {
        public FormerlySerializedAsAttribute(string oldName)
        {
            this.oldName = oldName;
        }

        public string oldName { get; }
    }
}
