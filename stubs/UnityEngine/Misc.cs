// Stand-in for the Unity engine: Debug, Application, PlayerPrefs, Android bridge, attributes and image assets.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>
    /// Log writes to standard output and LogError to standard error, not to Unity's console and
    /// player log.
    /// </summary>
    public static class Debug
    {
        public static void Log(object message)
        {
            Console.Out.WriteLine(message);
        }

        public static void LogError(object message)
        {
            Console.Error.WriteLine(message);
        }
    }

    public static class Application
    {
        public static string version
        {
            // This is a fixed string, whereas Unity returns the version set for the built project.
            get { return "1.0.0"; }
        }

        public static string persistentDataPath
        {
            get { return Engine.DataPath; }
        }

        public static void OpenURL(string url)
        {
            // This only prints the URL, whereas Unity hands it to the platform to open.
            Console.Out.WriteLine("[OpenURL] " + url);
        }
    }

    public static class SystemInfo
    {
        public static string deviceName
        {
            get { return Environment.MachineName; }
        }
    }

    /// <summary>
    /// The size is fixed at 1080 by 1920, whereas Unity reports the current screen size.
    /// </summary>
    public static class Screen
    {
        public static int width
        {
            get { return 1080; }
        }

        public static int height
        {
            get { return 1920; }
        }
    }

    public static class PlayerPrefs
    {
        private static Dictionary<string, object> values;
        private static string file;

        private static Dictionary<string, object> Values
        {
            get
            {
                if (values == null)
                {
                    Engine.SetDataPath("data");
                }
                return values;
            }
        }

        internal static void Load(string path)
        {
            file = path;
            values = new Dictionary<string, object>();
            if (!File.Exists(path))
            {
                return;
            }
            try
            {
                foreach (var pair in JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(path)))
                {
                    if (pair.Value.ValueKind == JsonValueKind.String)
                    {
                        values[pair.Key] = pair.Value.GetString();
                    }
                    else if (pair.Value.ValueKind == JsonValueKind.Number)
                    {
                        values[pair.Key] = pair.Value.TryGetInt32(out int i) ? (object)i : pair.Value.GetSingle();
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogError("PlayerPrefs: cannot read " + path + ": " + e.Message);
            }
        }

        public static string GetString(string key, string defaultValue = "")
        {
            return Values.TryGetValue(key, out var value) && value is string s ? s : defaultValue;
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            return Values.TryGetValue(key, out var value) && value is int i ? i : defaultValue;
        }

        public static float GetFloat(string key, float defaultValue = 0f)
        {
            Values.TryGetValue(key, out var value);
            return value is float f ? f : value is int i ? i : defaultValue;
        }

        public static void SetString(string key, string value)
        {
            Set(key, value);
        }

        public static void SetInt(string key, int value)
        {
            Set(key, value);
        }

        public static void SetFloat(string key, float value)
        {
            Set(key, value);
        }

        private static void Set(string key, object value)
        {
            Values[key] = value;
            var temp = file + ".tmp";
            // Each set writes the whole store to disk at once, through a temporary file moved over
            // the old one. Unity keeps changes in memory until Save or quit.
            File.WriteAllText(temp, JsonSerializer.Serialize(values));
            File.Move(temp, file, true);
        }
    }

    public class AndroidJavaObject
    {
        private readonly string className;

        public AndroidJavaObject(string className, params object[] args)
        {
            this.className = className;
        }

        public void Call(string methodName, params object[] args)
        {
            Print(methodName, args);
        }

        public virtual T Call<T>(string methodName, params object[] args)
        {
            return Result<T>(methodName, args);
        }

        public void CallStatic(string methodName, params object[] args)
        {
            Print(methodName, args);
        }

        public T CallStatic<T>(string methodName, params object[] args)
        {
            return Result<T>(methodName, args);
        }

        public T Get<T>(string fieldName)
        {
            return Result<T>(fieldName, null);
        }

        public T GetStatic<T>(string fieldName)
        {
            return Result<T>(fieldName, null);
        }

        public override string ToString()
        {
            return className;
        }

        private void Print(string member, object[] args)
        {
            Console.Out.WriteLine("[Android] " + className + "." + member + "(" + string.Join(", ", args ?? Array.Empty<object>()) + ")");
        }

        private T Result<T>(string member, object[] args)
        {
            Print(member, args);
            // No Java is reached: calls only print. Results are default values, or for
            // AndroidJavaObject a new stub named class.member, whereas Unity calls into Java
            // through JNI.
            return typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject(className + "." + member) : default(T);
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : Attribute
    {
        /// <summary>
        /// The arguments are ignored, whereas Unity's attribute keeps them as min and max.
        /// </summary>
        public RangeAttribute(float min, float max)
        {
        }
    }

    public class TextAsset : Object
    {
        public TextAsset(string text)
        {
            this.text = text;
        }

        public string text { get; }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }

        public Rect rect { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { texture = texture, rect = rect };
        }
    }

    public class Texture2D : Object
    {
        private Color32[] pixels;

        public FilterMode filterMode = FilterMode.Bilinear;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        public int width { get; private set; }

        public int height { get; private set; }

        public void SetPixels32(Color32[] colors)
        {
            pixels = (Color32[])colors.Clone();
        }

        public Color32[] GetPixels32()
        {
            return pixels != null ? (Color32[])pixels.Clone() : new Color32[width * height];
        }

        public void Apply()
        {
        }

        /// <summary>
        /// Only width and height are read from a PNG or JPEG header, and pixels are dropped, so
        /// GetPixels32 then returns default pixels. Unity decodes the whole image.
        /// </summary>
        public bool LoadImage(byte[] data)
        {
            int w = 0, h = 0;
            if (data == null || data.Length < 4)
            {
                return false;
            }
            if (data.Length >= 24 && data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G'
                && data[12] == 'I' && data[13] == 'H' && data[14] == 'D' && data[15] == 'R')
            {
                w = BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(16));
                h = BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(20));
            }
            else if (data[0] == 0xFF && data[1] == 0xD8)
            {
                int i = 2;
                while (i + 8 < data.Length && data[i] == 0xFF)
                {
                    byte marker = data[i + 1];
                    if (marker == 0xFF || marker == 0x01 || (marker >= 0xD0 && marker <= 0xD8))
                    {
                        i += marker == 0xFF ? 1 : 2;
                        continue;
                    }
                    if (marker == 0xC0 || marker == 0xC2)
                    {
                        h = data[i + 5] << 8 | data[i + 6];
                        w = data[i + 7] << 8 | data[i + 8];
                        break;
                    }
                    if (marker == 0xD9 || marker == 0xDA)
                    {
                        break;
                    }
                    i += 2 + (data[i + 2] << 8 | data[i + 3]);
                }
            }
            if (w <= 0 || h <= 0)
            {
                return false;
            }
            width = w;
            height = h;
            pixels = null;
            return true;
        }
    }
}

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class FormerlySerializedAsAttribute : Attribute
    {
        public FormerlySerializedAsAttribute(string oldName)
        {
        }
    }
}
