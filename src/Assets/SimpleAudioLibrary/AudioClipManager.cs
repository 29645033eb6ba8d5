/*
 * Turns audio files or raw bytes into Unity AudioClips and back, and derives new clips from
 * existing ones. Loading goes through UnityWebRequestMultimedia, with the AudioType chosen from
 * the file extension via SupportedFormats. The byte overloads first write the bytes to a temporary
 * file in persistentDataPath and load that file. Saving goes to WavWriter, and MP3 output reads
 * that WAV back through a WaveFileReader into a LAME encoder. The editing methods read the whole
 * clip with GetData as interleaved floats, build a new array and return a new clip; some return
 * the source itself when there is nothing to do.
 */
namespace Assets.SimpleAudioLibrary
{
    using NAudio.Lame;
    using NAudio.Wave.WZT;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using TagLib;
    using UnityEngine;
    using UnityEngine.Networking;
    using File = System.IO.File;

    /// <summary>
    /// Список методов для работы с AudioClip. 
    /// </summary>
    public static class AudioClipManager
    {
        /// <summary>
        /// Доступные аудиоформаты для импорта.
        /// </summary>
        private static readonly Dictionary<string, AudioType> SupportedFormats;

        /// <summary>
        /// Создает AudioClip из файла.
        /// </summary>
        /// <param name="path">Путь к файлу.</param>
        public static AudioClip Load(string path)
        {
            // Blocks the caller until the whole file is decoded. The extension alone decides the
            // decoder, e.g. "song.ogg" loads as OGGVORBIS. A path without a known extension throws
            // NotSupportedException before any request is made.
            var extension = Path.GetExtension(path);

            AudioType type;

            if (extension != null && SupportedFormats.ContainsKey(extension))
            {
                type = SupportedFormats[extension];
            }
            else
            {
                throw new NotSupportedException("Unsupported format.");
            }

            using (var web = UnityWebRequestMultimedia.GetAudioClip("file://" + path, type))
            {
                web.SendWebRequest();

                // Busy-waits on the calling thread instead of yielding, which is what makes this
                // overload synchronous; LoadAsync is the coroutine counterpart.
                while (!web.isDone) { }

                // Any transport or decode error comes out as a plain Exception carrying Unity's
                // error message.
                if (web.error != null)
                    throw new Exception(web.error);

                var clip = DownloadHandlerAudioClip.GetContent(web);

                if (clip == null)
                    throw new Exception("Unable to load audio.");

                return clip;
            }
        }

        /// <summary>
        /// Создает AudioClip из массива данных.
        /// </summary>
        /// <param name="binary">Массив данных.</param>
        /// <param name="type">Уникальный идентификатор UnityEngine.AudioType.</param>
        public static AudioClip Load(byte[] binary, AudioType type)
        {
            // Only the three AudioTypes in SupportedFormats are accepted; any other type throws
            // before anything is written to disk.
            if (SupportedFormats.All(i => i.Value != type))
            {
                throw new NotSupportedException("Unsupported format.");
            }

            // The name is "temp", a new GUID and the extension mapped to the type, e.g. temp<guid>.wav
            // for AudioType.WAV, so the path-based Load derives the same type back from it and no
            // other load shares the file.
            var path = Path.Combine(Application.persistentDataPath, "temp" + Guid.NewGuid().ToString("N") + SupportedFormats.Single(i => i.Value == type).Key);

            File.WriteAllBytes(path, binary);

            // The temporary file is deleted whether loading succeeds or throws.
            try
            {
                return Load(path);
            }
            finally
            {
                File.Delete(path);
            }
        }

        /// <summary>
        /// Асинхронно создает AudioClip из файла.
        /// </summary>
        /// <param name="path">Путь к файлу.</param>
        /// <param name="callback">Метод обратного вызова.</param>
        public static IEnumerator LoadAsync(string path, Action<bool, string, AudioClip> callback)
        {
            // Reports every outcome through callback(success, error, clip) instead of throwing.
            // Failure gives (false, message, null) and success gives (true, null, clip); each path
            // calls it once, including the unsupported-extension path.
            var extension = Path.GetExtension(path);

            AudioType type;

            if (extension != null && SupportedFormats.ContainsKey(extension))
            {
                type = SupportedFormats[extension];
            }
            else
            {
                callback(false, "Unsupported format.", null);
                yield break;
            }

            var url = "file://" + path;

            using (UnityWebRequest web = UnityWebRequestMultimedia.GetAudioClip(url, type))
            {

                // Yielding the request's operation suspends the coroutine until Unity finishes the
                // load, so this has to be run through StartCoroutine.
                yield return web.SendWebRequest();

                if (web.error != null)
                {
                    callback(false, web.error, null);
                }
                else
                {
                    var clip = DownloadHandlerAudioClip.GetContent(web);

                    if (clip == null)
                    {
                        callback(false, "Unable to load audio.", null);
                    }
                    else
                    {
                        callback(true, null, clip);
                    }
                }
            }
        }

        /// <summary>
        /// Асинхронно создает AudioClip из массива данных.
        /// </summary>
        /// <param name="binary">Массив данных.</param>
        /// <param name="type">Уникальный идентификатор UnityEngine.AudioType.</param>
        /// <param name="callback">Метод обратного вызова.</param>
        public static IEnumerator LoadAsync(byte[] binary, AudioType type, Action<bool, string, AudioClip> callback)
        {
            // Unlike the path overload, an unsupported type throws here instead of reaching the
            // callback.
            if (SupportedFormats.All(i => i.Value != type))
            {
                throw new NotSupportedException("Unsupported format.");
            }

            var path = Path.Combine(Application.persistentDataPath, "temp" + Guid.NewGuid().ToString("N") + SupportedFormats.Single(i => i.Value == type).Key);

            File.WriteAllBytes(path, binary);

            try
            {
                // Yielding the inner enumerator runs the path-based LoadAsync as a nested
                // coroutine. The file therefore still exists while it loads, and finally deletes
                // it only after the callback has fired.
                yield return LoadAsync(path, callback);
            }
            finally
            {
                File.Delete(path);
            }
        }

        /// <summary>
        /// Конвертирует AudioClip в массив байт формата WAV.
        /// </summary>
        /// <param name="clip">AudioClip для конвертирования.</param>
        public static byte[] SaveToWav(AudioClip clip)
        {
            // The WAV encoding itself happens in WavWriter; this method and the other save
            // overloads only pass the clip along.
            return WavWriter.SaveToBinary(clip);
        }

        /// <summary>
        /// Сохраняет AudioClip в файл формата WAV.
        /// </summary>
        /// <param name="clip">AudioClip для сохранения.</param>
        /// <param name="path">Путь к файлу.</param>
        public static void SaveToWav(AudioClip clip, string path)
        {
            WavWriter.SaveToFile(path, clip);
        }

        /// <summary>
        /// Конвертирует AudioClip в массив байт формата MP3.
        /// </summary>
        /// <param name="clip">AudioClip для конвертирования.</param>
        /// <param name="bitRate">Битрейт для конвертирования.</param>
        public static byte[] SaveToMp3(AudioClip clip, int bitRate)
        {
            // Encodes in two passes. The clip is first written as a WAV stream, then
            // WaveFileReader parses that WAV, so the LAME writer gets the PCM data together with
            // its WaveFormat (rate, channels, bit depth).
            using (var wav = WavWriter.SaveToStream(clip))
            {
                // Rewinds to the start so WaveFileReader can read the RIFF header.
                wav.Seek(0, SeekOrigin.Begin);

                using (var reader = new WaveFileReader(wav))
                using (var mp3 = new MemoryStream())
                using (var writer = new LameMP3FileWriter(mp3, reader.WaveFormat, bitRate))
                {
                    reader.CopyTo(writer);

                    // Flush pushes the encoder's buffered frames into the memory stream before its
                    // bytes are copied out.
                    writer.Flush();

                    return mp3.ToArray();
                }
            }
        }

        /// <summary>
        /// Сохраняет AudioClip в файл формата MP3.
        /// </summary>
        /// <param name="clip">AudioClip для сохранения.</param>
        /// <param name="path">Путь к файлу.</param>
        /// <param name="bitRate">Битрейт для конвертирования.</param>
        public static void SaveToMp3(AudioClip clip, string path, int bitRate)
        {
            // Encodes fully in memory, then writes the file in one call, replacing any existing
            // file.
            File.WriteAllBytes(path, SaveToMp3(clip, bitRate));
        }

        /// <summary>
        /// Создает копию существующего AudioClip.
        /// </summary>
        /// <param name="source">Источник.</param>
        public static AudioClip Copy(AudioClip source)
        {
            // GetData fills samples*channels interleaved floats; e.g. 2 s of 44100 Hz stereo gives
            // 176400 values.
            var samples = new float[source.samples * source.channels];

            source.GetData(samples, 0);

            // The copy is a non-streamed clip with the same length, channel count and rate, so
            // SetData can hold all samples.
            var clip = AudioClip.Create(source.name + "_copy", source.samples, source.channels, source.frequency, false);

            clip.SetData(samples, 0);

            return clip;
        }

        /// <summary>
        /// Создает AudioClip из имеющегося обрезая до нужных размеров по времени.
        /// </summary>
        /// <param name="source">Источник.</param>
        /// <param name="start">Время начала.</param>
        /// <param name="end">Время конца.</param>
        public static AudioClip Cut(AudioClip source, float start, float end)
        {
            // Текущая частота дискретизации.
            var frequency = source.frequency;

            // Times are in seconds. E.g. at 44100 Hz, start 1.5 and end 2.0 give length 0.5 and
            // 22050 frames, which is 44100 floats for stereo.
            var length = end - start;

            // Новое количество сэмплов.
            var samples = (int)(frequency * length);

            var data = new float[samples * source.channels];

            // GetData's offset counts sample frames, not floats, so 1.5 s becomes frame 66150
            // whatever the channel count.
            source.GetData(data, (int)(frequency * start));

            var clip = AudioClip.Create(source.name + "_cut", samples, source.channels, frequency, false);

            clip.SetData(data, 0);

            return clip;
        }

        /// <summary>
        /// Создает монофонический клип из существующего.
        /// </summary>
        /// <param name="source">Источник.</param>
        /// <param name="average">Уменьшить разделение на каналы путем усреднения их сэмплов.</param>
        public static AudioClip ToMono(AudioClip source, bool average = true)
        {
            // Уже без разделения на каналы.
            if (source.channels == 1)
            {
                // Mono input is returned as is, not copied, so the caller may get the same
                // instance back.
                return source;
            }

            var samples = new float[source.samples * source.channels];

            source.GetData(samples, 0);

            var clip = AudioClip.Create(source.name + "_mono", source.samples, 1, source.frequency, false);

            var data = new float[source.samples];

            for (int i = 0; i < source.samples; i++)
            {
                // Frame i starts at index i*channels, and averaging mixes only the first two
                // channels. E.g. stereo frame 3 averages samples[6] and samples[7]; average=false
                // keeps the first channel alone.
                data[i] = average
                    ? (samples[i * source.channels] + samples[i * source.channels + 1]) / 2
                    : samples[i * source.channels];
            }

            clip.SetData(data, 0);

            return clip;
        }

        /// <summary>
        /// Резамлирует AudioClip (перерасчет графика).
        /// </summary>
        /// <param name="source">Источник.</param>
        /// <param name="frequency">Новая частота.</param>
        public static AudioClip SetSampleRate(AudioClip source, int frequency)
        {
            // Returns the source instance unchanged when the rate already matches or the clip has
            // more than two channels.
            if (source.frequency == frequency)
            {
                return source;
            }

            // Пока можно только моно и стерео.
            if (source.channels != 1 && source.channels != 2)
            {
                return source;
            }

            var data = new float[source.samples * source.channels];

            source.GetData(data, 0);

            // Новая длинна в сэмплах.
            var length = (int)(frequency * source.length);

            // The new length in frames is the target rate times the duration in seconds. E.g. a 2
            // s clip going from 44100 to 22050 Hz gets 44100 frames per channel; each channel gets
            // its own input and output array.
            var inputs = new List<float[]>();
            var outputs = new List<float[]>();

            if (source.channels == 1)
            {
                inputs.Add(data);
                outputs.Add(new float[length]);
            }
            else
            {
                // А теперь мы разделим звук напополам, чтоб был левый и правый канал окей?...
                inputs.Add(new float[source.samples]);
                inputs.Add(new float[source.samples]);

                outputs.Add(new float[length]);
                outputs.Add(new float[length]);

                // Splits interleaved stereo: even indices go to the left array and odd ones to the
                // right, at position i/2.
                for (int i = 0; i < data.Length; i++)
                {
                    inputs[i % 2][i / 2] = data[i];
                }
            }

            // Each channel is resampled on its own by bucketing. Input i maps to output index x =
            // i/inputLength*outputLength, and consecutive inputs that land on the same x are
            // averaged.
            for (int k = 0; k < source.channels; k++)
            {
                // Текущий сэмпл, по которому записываем.
                int j = 0;

                // Его значение
                float o = 0;

                // Сколько старых сэмплов на него пошло.
                int n = 0;

                var input = inputs[k];
                var output = outputs[k];

                for (int i = 0; i < input.Length; i++)
                {
                    // E.g. when halving to 22050 frames, inputs 0 and 1 map to x=0 and input 2
                    // maps to x=1.
                    var x = (int)((float)i / input.Length * output.Length);

                    if (x == j)
                    {
                        o += input[i];
                        ++n;
                    }
                    else
                    {
                        // When x moves on, the finished bucket's mean is written, e.g. output[0] =
                        // (input[0]+input[1])/2, also to the outputs that x skipped when upsampling,
                        // and a new bucket starts with the current sample.
                        for (; j < x; j++)
                        {
                            output[j] = o / n;
                        }
                        o = input[i];
                        n = 1;
                    }
                }

                // The last bucket has no next one to move on to, so its mean is written here, to the
                // end of the output.
                for (; n > 0 && j < output.Length; j++)
                {
                    output[j] = o / n;
                }
            }

            if (source.channels == 1)
            {
                data = outputs[0];
            }
            else
            {
                // Качаем данные обратно.
                data = new float[outputs[0].Length + outputs[1].Length];

                // Re-interleaves: index i takes outputs[i%2] at i/2, mirroring the split above.
                for (int i = 0; i < data.Length; i++)
                {
                    data[i] = outputs[i % 2][i / 2];
                }
            }
            // Создаем оригинальный клип.
            var c = AudioClip.Create(source.name + "_" + frequency, length, source.channels, frequency, false);

            // The new clip keeps the channel count and uses the target rate, so its duration stays
            // that of the source.
            c.SetData(data, 0);

            return c;
        }

        /// <summary>
        /// Создает AudioClip с изменной скоростью воспроизведения (грубо)
        /// </summary>
        /// <param name="source">Источник.</param>
        /// <param name="speed">Скорость воспроизведения.</param>
        public static AudioClip SetSpeed(AudioClip source, float speed)
        {
            // Changes speed by picking samples while keeping the sample rate, so pitch shifts with
            // speed. The output length is samples/speed frames, rounded down.
            var data = new float[source.samples * source.channels];

            source.GetData(data, 0);

            var inputs = new List<float[]>();
            var outputs = new List<float[]>();

            if (source.channels == 1)
            {
                inputs.Add(data);
                outputs.Add(new float[(int)(data.Length / speed)]);
            }
            else
            {
                // А теперь мы разделим звук напополам, чтоб был левый и правый канал окей?...
                inputs.Add(new float[source.samples]);
                inputs.Add(new float[source.samples]);

                outputs.Add(new float[Mathf.FloorToInt(source.samples / speed)]);
                outputs.Add(new float[Mathf.FloorToInt(source.samples / speed)]);

                for (int i = 0; i < data.Length; i++)
                {
                    inputs[i % 2][i / 2] = data[i];
                }
            }

            for (int k = 0; k < source.channels; k++)
            {
                var d = inputs[k];
                var o = outputs[k];

                for (int i = 0; i < o.Length; i++)
                {
                    // Output frame i copies input frame floor(i*speed), with no averaging. E.g.
                    // speed 2 keeps frames 0, 2, 4… and speed 0.5 repeats each frame twice.
                    o[i] = d[Mathf.FloorToInt(i * speed)];
                }
            }

            if (source.channels == 1)
            {
                data = outputs[0];
            }
            else
            {
                // Качаем данные обратно.
                data = new float[outputs[0].Length + outputs[1].Length];

                for (int i = 0; i < data.Length; i++)
                {
                    data[i] = outputs[i % 2][i / 2];
                }
            }

            // The frame count matches the output arrays, e.g. 100000 frames at speed 1.5 give
            // 66666; the name records the speed, as in "_x1.5".
            var clip = AudioClip.Create(source.name + "_x" + speed, Mathf.FloorToInt(source.samples / speed), source.channels, source.frequency, false);

            clip.SetData(data, 0);

            return clip;
        }

        /// <summary>
        /// Обрезает тишину в начале/конце аудио дорожки.
        /// </summary>
        /// <param name="source">Источник.</param>
        /// <param name="min">Громкость которая будет считаться эталоном тишины [0; 1]</param>
        public static AudioClip TrimSilence(AudioClip source, float min = 0.005f)
        {
            // A value counts as sound when its absolute value exceeds min; leading and trailing
            // runs at or below it are dropped.
            var data = new float[source.samples * source.channels];

            source.GetData(data, 0);

            var i = 0;

            for (; i < data.Length; ++i)
            {
                if (Mathf.Abs(data[i]) > min)
                {
                    break;
                }
            }

            // Rounds down to the start of a frame so channels stay aligned, e.g. a first loud
            // value at index 7 in stereo gives 6.
            i -= i % source.channels;

            if (i > 0)
            {
                data = data.Skip(i).ToArray();
            }

            // The backward scan runs on the array that has already been trimmed at the front.
            i = data.Length - 1;

            for (; i >= 0; --i)
            {
                if (Mathf.Abs(data[i]) > min)
                {
                    break;
                }
            }

            // Rounds up to the last value of that frame, e.g. index 8 or 9 in stereo both become
            // 9.
            i += source.channels - 1 - i % source.channels;

            if (i < data.Length - 1)
            {
                data = data.Take(i + 1).ToArray();
            }

            // An all-silent clip ends up empty here, and the original clip is returned instead of
            // a zero-length one.
            if (data.Length == 0)
            {
                return source;
            }

            // The parameter is reused to hold the new clip, which is what the caller gets; the
            // source clip itself is not modified.
            source = AudioClip.Create(source.name + "_trim", data.Length / source.channels, source.channels, source.frequency, false);

            source.SetData(data, 0);

            return source;
        }

        /// <summary>
        /// Читает IDv2 теги звука.
        /// </summary>
        /// <param name="path">Путь к файлу.</param>
        public static Tag ReadMeta(string path)
        {
            // TagLib picks the file type from the path and contents and returns its combined tag
            // object.
            return TagLib.File.Create(path).Tag;
        }

        /// <summary>
        /// Создает гистограмму дорожки.
        /// </summary>
        /// <param name="clip">Источник.</param>
        /// <param name="color">Цвет графика.</param>
        /// <param name="background">Цвет фона.</param>
        /// <param name="width">Ширина изображения.</param>
        /// <param name="height">Высота изображения.</param>
        public static Texture2D CreateHistogramTexture(AudioClip clip, Color32 color, Color32 background, int width = 512, int height = 32)
        {
            // Builds a min/max envelope. Each inspected value is mapped to a column, and the
            // column keeps its highest positive value in signal and its lowest negative value in
            // otherSignal; both start at zero.
            var data = new float[clip.samples * clip.channels];

            clip.GetData(data, 0);

            var signal = new float[width];
            var otherSignal = new float[width];

            // Columns per float. E.g. width 512 and 1,000,000 floats give 0.000512, so index
            // 500000 lands in column 256.
            var step = (float)width / data.Length;

            if (clip.channels == 1)
            {
                // Only every 10th value is inspected, so short peaks between them do not show.
                for (var i = 0; i < data.Length; i += 10)
                {
                    var j = (int)(i * step);

                    var l = data[i];

                    if (l > signal[j])
                    {
                        signal[j] = l;
                    }
                    else if (l < otherSignal[j])
                    {
                        otherSignal[j] = l;
                    }
                }
            }
            else
            {
                // Stereo steps by 20, an even number, so i is always a left value and i+1 its
                // right partner; the pair is averaged.
                for (var i = 0; i < data.Length; i += 20)
                {
                    var j = (int)(i * step);

                    var l = (data[i] + data[i + 1]) / 2;

                    if (l > signal[j])
                    {
                        signal[j] = l;
                    }
                    else if (l < otherSignal[j])
                    {
                        otherSignal[j] = l;
                    }
                }
            }

            // The background is painted first. Each column is then filled from the middle row,
            // upward by signal*height/2 rows and downward by otherSignal*height/2 rows.
            var pixels = new Color32[width * height];

            for (var i = 0; i < width; i++)
            {
                for (var j = 0; j < height; j++)
                {
                    pixels[i + j * width] = background;
                }

                // With height 32 and peak 0.5, rows 16 to 23 are filled. Unity's pixel arrays
                // start at the bottom row, so positive peaks appear above the centre line.
                for (var j = 0; j < (int)(signal[i] * height / 2); j++)
                {
                    pixels[i + (j + height / 2) * width] = color;
                }

                // A negative peak of -0.5 gives j from -8 to -1, filling rows 8 to 15 below the
                // centre.
                for (var j = (int)(otherSignal[i] * height / 2); j < 0; j++)
                {
                    pixels[i + (j + height / 2) * width] = color;
                }
            }

            var texture = new Texture2D(width, height);

            // Point filtering keeps the one-pixel columns sharp when the texture is scaled.
            texture.filterMode = FilterMode.Point;
            texture.SetPixels32(pixels);
            texture.Apply();

            return texture;
        }

        /// <summary>
        /// Создает гистограмму дорожки.
        /// </summary>
        /// <param name="clip">Источник.</param>
        /// <param name="color">Цвет графика.</param>
        /// <param name="background">Цвет фона.</param>
        /// <param name="width">Ширина изображения.</param>
        /// <param name="height">Высота изображения.</param>
        public static Sprite CreateHistogramSprite(AudioClip clip, Color32 color, Color32 background, int width = 512, int height = 32)
        {
            var texture = CreateHistogramTexture(clip, color, background, width, height);

            // The sprite covers the whole texture, with its pivot at the centre.
            return Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), Vector2.one / 2);
        }

        /// <summary>
        /// Инициализация.
        /// </summary>
        static AudioClipManager()
        {
            // Keys include the leading dot to match Path.GetExtension. The AudioType values must
            // be unique, because the byte overloads use Single to map a type back to an extension.
            SupportedFormats = new Dictionary<string, AudioType>
            {
                { ".mp3", AudioType.MPEG },
                { ".ogg", AudioType.OGGVORBIS },
                { ".wav", AudioType.WAV },
            };
        }
    }
}
