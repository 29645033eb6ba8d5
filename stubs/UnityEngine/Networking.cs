// Stand-in for the Unity engine: UnityWebRequest for loading audio clips from file:// URLs, done synchronously.
using System;
using System.IO;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        private readonly string url;
        private readonly AudioType audioType;
        internal AudioClip clip;

        internal UnityWebRequest(string url, AudioType audioType)
        {
            this.url = url;
            this.audioType = audioType;
        }

        public bool isDone { get; private set; }

        public string error { get; private set; }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            const string scheme = "file://";
            byte[] bytes = null;
            try
            {
                if (!url.StartsWith(scheme, StringComparison.OrdinalIgnoreCase))
                {
                    throw new NotSupportedException("only file:// URLs can be loaded");
                }
                var path = url.Substring(scheme.Length);
                bytes = File.ReadAllBytes(path);
                clip = AudioClip.Decode(bytes, Path.GetFileNameWithoutExtension(path), audioType);
            }
            catch (Exception e)
            {
                error = (bytes == null ? "Cannot read " : "Cannot decode ") + url + ": " + e.Message;
            }
            isDone = true;
            return new UnityWebRequestAsyncOperation { isDone = true };
        }

        public void Dispose()
        {
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
    }

    public static class UnityWebRequestMultimedia
    {
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType)
        {
            return new UnityWebRequest(uri, audioType);
        }
    }

    public static class DownloadHandlerAudioClip
    {
        public static AudioClip GetContent(UnityWebRequest www)
        {
            return www.clip;
        }
    }
}
