/*
 * Offers AudioClipManager's WAV and MP3 save operations as extension methods on AudioClip, so a
 * clip can be saved with clip.SaveToWav() or clip.SaveToMp3(path, bitRate). Each method forwards
 * its arguments unchanged, so output and exceptions are those of the matching AudioClipManager
 * overload. The byte-array versions return the encoded file in memory, while the path versions
 * write it to disk.
 */
namespace Assets.SimpleAudioLibrary
{
    using UnityEngine;
    using UnityEngine.UI;

    /// <summary>
    /// Несколько методов расширений для UnityEngine.AudioClip
    /// </summary>
    public static class Extensions
    {
        /// <summary>
        /// Конвертирует AudioClip в массив байт формата WAV.
        /// </summary>
        /// <param name="clip">AudioClip для конвертирования.</param>
        public static byte[] SaveToWav(this AudioClip clip)
        {
            return AudioClipManager.SaveToWav(clip);
        }

        /// <summary>
        /// Сохраняет AudioClip в файл формата WAV.
        /// </summary>
        /// <param name="clip">AudioClip для сохранения.</param>
        /// <param name="path">Путь к файлу.</param>
        public static void SaveToWav(this AudioClip clip, string path)
        {
            AudioClipManager.SaveToWav(clip, path);
        }

        /// <summary>
        /// Конвертирует AudioClip в массив байт формата MP3.
        /// </summary>
        /// <param name="clip">AudioClip для конвертирования.</param>
        /// <param name="bitRate">Битрейт для конвертирования.</param>
        public static byte[] SaveToMp3(this AudioClip clip, int bitRate)
        {
            // bitRate is passed through unchanged to the LAME encoder.
            return AudioClipManager.SaveToMp3(clip, bitRate);
        }

        /// <summary>
        /// Сохраняет AudioClip в файл формата MP3.
        /// </summary>
        /// <param name="clip">AudioClip для сохранения.</param>
        /// <param name="path">Путь к файлу.</param>
        /// <param name="bitRate">Битрейт для конвертирования.</param>
        public static void SaveToMp3(this AudioClip clip, string path, int bitRate)
        {
            AudioClipManager.SaveToMp3(clip, path, bitRate);
        }
    }
}
