/*
 * Encodes an AudioClip as a RIFF WAV file: a 44-byte header (PCM, the clip's channel count and
 * sample rate, 16 bits per sample) followed by the clip's interleaved samples from GetData, each
 * clamped to [-1, 1] and scaled to a short. SaveToStream builds the file in a MemoryStream;
 * SaveToBinary and SaveToFile return or write that stream's bytes.
 */
namespace Assets.SimpleAudioLibrary
{
    using System.IO;
    using System.Text;
    using UnityEngine;

    /// <summary>
    /// Запись AudioClip в формат WAV.
    /// </summary>
    public static class WavWriter
    {
        /// <summary>Конвертирует AudioClip в массив байт формата WAV.</summary>
        public static byte[] SaveToBinary(AudioClip clip)
        {
            using (var stream = (MemoryStream)SaveToStream(clip))
            {
                return stream.ToArray();
            }
        }

        /// <summary>Сохраняет AudioClip в файл формата WAV.</summary>
        public static void SaveToFile(string path, AudioClip clip)
        {
            File.WriteAllBytes(path, SaveToBinary(clip));
        }

        /// <summary>Записывает AudioClip в поток формата WAV.</summary>
        public static Stream SaveToStream(AudioClip clip)
        {
            var samples = new float[clip.samples * clip.channels];

            clip.GetData(samples, 0);

            var dataSize = samples.Length * 2;
            var stream = new MemoryStream(44 + dataSize);

            using (var writer = new BinaryWriter(stream, Encoding.ASCII, true))
            {
                writer.Write(Encoding.ASCII.GetBytes("RIFF"));
                writer.Write(36 + dataSize);
                writer.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
                writer.Write(16);
                writer.Write((short)1);
                writer.Write((short)clip.channels);
                writer.Write(clip.frequency);
                writer.Write(clip.frequency * clip.channels * 2);
                writer.Write((short)(clip.channels * 2));
                writer.Write((short)16);
                writer.Write(Encoding.ASCII.GetBytes("data"));
                writer.Write(dataSize);

                foreach (var sample in samples)
                {
                    writer.Write((short)(Mathf.Clamp(sample, -1f, 1f) * short.MaxValue));
                }
            }

            stream.Position = 0;

            return stream;
        }
    }
}
