// Stand-in for the Unity engine: AudioClip with real sample data, a silent AudioSource, and WAV/MP3/Ogg decoding.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Text;
using NLayer;
using NVorbis;

namespace UnityEngine
{
    public enum AudioType
    {
        UNKNOWN,
        MPEG,
        OGGVORBIS,
        WAV
    }

    public sealed class AudioClip : Object
    {
        private readonly float[] data;

        private AudioClip(string name, int channels, int frequency, float[] data)
        {
            this.name = name;
            this.channels = channels;
            this.frequency = frequency;
            this.data = data;
        }

        public int channels { get; }

        public int frequency { get; }

        public int samples
        {
            get { return data.Length / channels; }
        }

        public float length
        {
            get { return samples / (float)frequency; }
        }

        /// <summary>
        /// The stream argument is ignored, so every clip keeps all of its samples in memory;
        /// Unity's streamed clips instead pull their data through a reader callback.
        /// </summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip(name, channels, frequency, new float[lengthSamples * channels]);
        }

        public bool GetData(float[] data, int offsetSamples)
        {
            int start = offsetSamples * channels;
            if (start < 0 || start > this.data.Length)
            {
                return false;
            }
            Array.Copy(this.data, start, data, 0, Math.Min(data.Length, this.data.Length - start));
            return true;
        }

        public bool SetData(float[] data, int offsetSamples)
        {
            int start = offsetSamples * channels;
            if (start < 0 || start > this.data.Length)
            {
                return false;
            }
            Array.Copy(data, 0, this.data, start, Math.Min(data.Length, this.data.Length - start));
            return true;
        }

        internal static AudioClip Decode(byte[] bytes, string name, AudioType type)
        {
            switch (type)
            {
                case AudioType.WAV:
                    return DecodeWav(bytes, name);
                case AudioType.MPEG:
                    using (var mpeg = new MpegFile(new MemoryStream(bytes)))
                    {
                        return ReadAll(name, mpeg.Channels, mpeg.SampleRate, mpeg.ReadSamples);
                    }
                case AudioType.OGGVORBIS:
                    using (var vorbis = new VorbisReader(new MemoryStream(bytes), true))
                    {
                        return ReadAll(name, vorbis.Channels, vorbis.SampleRate, vorbis.ReadSamples);
                    }
                default:
                    throw new NotSupportedException("unsupported audio type " + type);
            }
        }

        private static AudioClip ReadAll(string name, int channels, int frequency, Func<float[], int, int, int> read)
        {
            if (channels <= 0 || frequency <= 0)
            {
                throw new InvalidDataException("no audio stream found");
            }
            var all = new List<float>();
            var buffer = new float[4096 * channels];
            int count;
            while ((count = read(buffer, 0, buffer.Length)) > 0)
            {
                all.AddRange(new ArraySegment<float>(buffer, 0, count));
            }
            int frames = all.Count / channels;
            if (frames == 0)
            {
                throw new InvalidDataException("no audio frames found");
            }
            return new AudioClip(name, channels, frequency, all.GetRange(0, frames * channels).ToArray());
        }

        private static AudioClip DecodeWav(byte[] b, string name)
        {
            if (b.Length < 12 || Encoding.ASCII.GetString(b, 0, 4) != "RIFF" || Encoding.ASCII.GetString(b, 8, 4) != "WAVE")
            {
                throw new InvalidDataException("not a RIFF WAVE file");
            }
            int format = 0, channels = 0, rate = 0, bits = 0;
            long pos = 12;
            while (pos + 8 <= b.Length)
            {
                int start = (int)pos + 8;
                string id = Encoding.ASCII.GetString(b, (int)pos, 4);
                long size = BinaryPrimitives.ReadUInt32LittleEndian(b.AsSpan((int)pos + 4));
                if (id == "fmt " && size >= 16 && start + 16 <= b.Length)
                {
                    format = BinaryPrimitives.ReadUInt16LittleEndian(b.AsSpan(start));
                    channels = BinaryPrimitives.ReadUInt16LittleEndian(b.AsSpan(start + 2));
                    rate = BinaryPrimitives.ReadInt32LittleEndian(b.AsSpan(start + 4));
                    bits = BinaryPrimitives.ReadUInt16LittleEndian(b.AsSpan(start + 14));
                    if (format == 0xFFFE && size >= 26 && start + 26 <= b.Length)
                    {
                        format = BinaryPrimitives.ReadUInt16LittleEndian(b.AsSpan(start + 24));
                    }
                }
                else if (id == "data")
                {
                    return Pcm(b, start, (int)Math.Min(size, b.Length - start), format, channels, rate, bits, name);
                }
                pos = start + size + (size & 1);
            }
            throw new InvalidDataException("no data chunk");
        }

        private static AudioClip Pcm(byte[] b, int start, int count, int format, int channels, int rate, int bits, string name)
        {
            bool pcm = format == 1 && (bits == 8 || bits == 16 || bits == 24 || bits == 32);
            if (!(pcm || (format == 3 && bits == 32)) || channels <= 0 || rate <= 0)
            {
                throw new InvalidDataException("unsupported WAV format " + format + ", " + bits + " bits, " + channels + " channels");
            }
            int bytes = bits / 8;
            var data = new float[count / (bytes * channels) * channels];
            for (int i = 0; i < data.Length; i++)
            {
                int o = start + i * bytes;
                if (!pcm)
                {
                    data[i] = BinaryPrimitives.ReadSingleLittleEndian(b.AsSpan(o));
                }
                else if (bits == 8)
                {
                    data[i] = (b[o] - 128) / 128f;
                }
                else if (bits == 16)
                {
                    data[i] = BinaryPrimitives.ReadInt16LittleEndian(b.AsSpan(o)) / 32768f;
                }
                else if (bits == 24)
                {
                    data[i] = ((b[o] << 8 | b[o + 1] << 16 | b[o + 2] << 24) >> 8) / 8388608f;
                }
                else
                {
                    data[i] = BinaryPrimitives.ReadInt32LittleEndian(b.AsSpan(o)) / 2147483648f;
                }
            }
            return new AudioClip(name, channels, rate, data);
        }
    }

    /// <summary>
    /// This source never produces sound: Play, Pause and Stop only change isPlaying, whereas
    /// Unity's AudioSource plays the clip through the audio mixer.
    /// </summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;

        public bool isPlaying { get; private set; }

        public void Play()
        {
            // isPlaying stays true after Play until Pause or Stop is called, even past the end of
            // the clip; in Unity it turns false once a non-looping clip finishes.
            isPlaying = clip != null;
        }

        public void Pause()
        {
            isPlaying = false;
        }

        public void Stop()
        {
            isPlaying = false;
        }
    }
}
