/*
 * Tests, in this process, the audio clip library, the curved-text mesh modifier and AESUtil. The
 * library is covered for loading from files and bytes (both synchronously and asynchronously),
 * saving, tagging, copying, cutting, mixing to mono, resampling, changing speed, trimming and
 * drawing waveforms. Small clips are built from interleaved sample arrays with Clip and read back
 * with Data. Drain runs coroutine loads to their end synchronously, so each test checks the result
 * without an engine loop.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Assets.SimpleAudioLibrary;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The audio library, curved text and the rules they and the server protocol rest on, in-process.
[Collection("InProcess")]
public class AudioTests
{
    /// <summary>
    /// Builds a clip from interleaved samples (left, right, left, …). The clip has data.Length /
    /// channels frames, so 60 values with two channels make 30 frames.
    /// </summary>
    private static AudioClip Clip(int channels, int frequency, params float[] data)
    {
        var clip = AudioClip.Create("clip", data.Length / channels, channels, frequency, false);
        clip.SetData(data, 0);
        return clip;
    }

    /// <summary>
    /// Reads back every sample, interleaved: frames times channels values.
    /// </summary>
    private static float[] Data(AudioClip clip)
    {
        var data = new float[clip.samples * clip.channels];
        clip.GetData(data, 0);
        return data;
    }

    // Runs a coroutine to its end as the engine would, nested enumerators included.
    private static void Drain(IEnumerator routine)
    {
        // A yielded IEnumerator is run to its end before the outer routine continues, as the
        // engine does for a nested coroutine. Any other yielded value is skipped.
        while (routine.MoveNext())
        {
            if (routine.Current is IEnumerator nested)
            {
                Drain(nested);
            }
        }
    }

    [Fact]
    public void AudioLibraryLoadsSavesCopiesTagsAndDrawsAClip()
    {
        Engine.SetDataPath(Directory.CreateTempSubdirectory("audio").FullName);
        var dir = Application.persistentDataPath;
        // The sine is 11025 stereo frames (half a second at 22050 Hz) of a 440 Hz tone. i / 2 is
        // the frame index, so both channels share a phase: left has amplitude 0.5, and right is
        // inverted at 0.25.
        var sine = Enumerable.Range(0, 2 * 11025).Select(i => 0.5f * MathF.Sin(i / 2 * 440 * 2 * MathF.PI / 22050) * (i % 2 == 0 ? 1 : -0.5f)).ToArray();
        var clip = Clip(2, 22050, sine);
        var wav = Path.Combine(dir, "a.wav");
        var mp3 = Path.Combine(dir, "a.mp3");
        clip.SaveToWav(wav);
        clip.SaveToMp3(mp3, 128);

        // The clip is loaded three ways: from the WAV file, from WAV bytes, and asynchronously
        // from the file. Each copy must keep the layout and match the source at sample 2001 to
        // three decimals. A failed async load adds null and fails the loop.
        var loaded = new List<AudioClip> { AudioClipManager.Load(wav), AudioClipManager.Load(clip.SaveToWav(), AudioType.WAV) };
        Drain(AudioClipManager.LoadAsync(wav, (ok, error, c) => loaded.Add(ok && error == null ? c : null)));
        Assert.Equal(3, loaded.Count);
        foreach (var c in loaded)
        {
            Assert.Equal((2, 22050, 11025), (c.channels, c.frequency, c.samples));
            Assert.Equal(sine[2001], Data(c)[2001], 3);
        }

        // two byte loads of one type running at once each get their own clip
        var quiet = Clip(2, 22050, sine.Select(s => s / 2).ToArray());
        var both = new AudioClip[2];
        var first = AudioClipManager.LoadAsync(clip.SaveToWav(), AudioType.WAV, (ok, error, c) => both[0] = c);
        var second = AudioClipManager.LoadAsync(quiet.SaveToWav(), AudioType.WAV, (ok, error, c) => both[1] = c);
        // Both loads are stepped once before either nested routine is drained, so the two are in
        // flight together. The half-loud second clip must not end up with the first clip's data,
        // and no temp files may be left in the data folder.
        first.MoveNext();
        second.MoveNext();
        Drain((IEnumerator) first.Current);
        Drain(first);
        Drain((IEnumerator) second.Current);
        Drain(second);
        Assert.Equal(sine[2001], Data(both[0])[2001], 3);
        Assert.Equal(sine[2001] / 2, Data(both[1])[2001], 3);
        Assert.Empty(Directory.GetFiles(dir, "temp*"));

        using (var file = TagLib.File.Create(mp3))
        {
            file.Tag.Title = "点歌";
            file.Save();
        }
        Assert.Equal("点歌", AudioClipManager.ReadMeta(mp3).Title);
        var fromMp3 = new List<AudioClip> { AudioClipManager.Load(mp3) };
        Drain(AudioClipManager.LoadAsync(File.ReadAllBytes(mp3), AudioType.MPEG, (ok, error, c) => fromMp3.Add(c)));
        Assert.Equal(2, fromMp3.Count);
        Assert.All(fromMp3, c => Assert.Equal((2, 22050), (c.channels, c.frequency)));
        // MP3 decoding keeps the channels and the rate, but the frame count may grow by up to
        // three MPEG frames of 1152 samples. The peak stays near the left channel's 0.5.
        Assert.All(fromMp3, c => Assert.InRange(c.samples, 11025, 11025 + 3 * 1152));
        Assert.InRange(Data(fromMp3[1]).Max(), 0.4f, 0.6f);
        Assert.Empty(Directory.GetFiles(dir, "temp*"));

        // Copy returns a new clip named after the source plus _copy, with identical samples.
        var copy = AudioClipManager.Copy(clip);
        Assert.NotSame(clip, copy);
        Assert.Equal("clip_copy", copy.name);
        Assert.Equal(sine, Data(copy));

        // Channels averaged: peaks of +-0.125 fill at most 2 of the 16 rows above and below the middle.
        var ink = new Color32(255, 0, 0, 255);
        var sprite = AudioClipManager.CreateHistogramSprite(clip, ink, new Color32(0, 0, 0, 255));
        // With the defaults the sprite is 512 pixels wide and 32 rows tall, and its pixels come in
        // rows of 512 starting at row 0. Rows 15 and 16 touch the middle and must carry ink. Rows
        // 13 and 18, the third rows out from the middle, must not.
        var rows = sprite.texture.GetPixels32().Chunk(512).ToArray();
        Assert.Equal((32, 512), (rows.Length, sprite.rect.width));
        Assert.Contains(ink, rows[16]);
        Assert.Contains(ink, rows[15]);
        Assert.DoesNotContain(ink, rows[18]);
        Assert.DoesNotContain(ink, rows[13]);
    }

    [Fact]
    public void CircleTextMovesEachQuadByItsDistanceFromTheMiddle()
    {
        const float x = 5, z = 2, rise = 3, sinA = 0.5f;
        var helper = new VertexHelper();
        // Builds four quads of four vertices each. Quad q spans x from q·10 to q·10+8 and y from 0
        // to 10, with vertices in the order bottom-left, top-left, top-right, bottom-right. With
        // four quads, quad 2 is the middle one.
        for (var q = 0; q < 4; q++)
        {
            foreach (var (vx, vy) in new[] { (0, 0), (0, 10), (8, 10), (8, 0) })
            {
                helper.AddVert(new UIVertex { position = new Vector3(q * 10 + vx, vy, 0) });
            }
        }
        var go = new GameObject("Text");
        var text = go.AddComponent<CircleText>();
        // The private layout fields are set by reflection: x step 5, z step 2, rise 3, and sinA
        // 0.5, which the expected values use as radians.
        foreach (var (field, value) in new[] { ("numPosx", x), ("numPosz", z), ("numRosY", rise), ("sinA", sinA) })
        {
            typeof(CircleText).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(text, value);
        }
        // The first ModifyMesh runs while the object is inactive. The expectations below hold for
        // a single shift, so that call must leave the mesh unchanged.
        go.SetActive(false);
        text.ModifyMesh(helper);
        go.SetActive(true);
        text.ModifyMesh(helper);

        // Quads right of the middle move right and back, their top raised; those left of it move left and back, their bottom raised.
        var sin = z * MathF.Sin(sinA);
        // Quad 0 is two from the middle: x moves by −10 and z by 4 + 2·sin 0.5 ≈ 4.96, and its
        // bottom vertices gain another 3 in z. Quads 1 and 3 move by −5 and +5 in x and by 2 +
        // 0.96 in z.
        var expected = new[] { (-2 * x, 2 * z + sin, 0f, rise), (-x, z + sin, 0f, rise), (0f, 0f, 0f, 0f), (x, z + sin, rise, 0f) };
        for (var q = 0; q < 4; q++)
        {
            var (dx, dz, top, bottom) = expected[q];
            for (var v = 0; v < 4; v++)
            {
                var p = new UIVertex();
                helper.PopulateUIVertex(ref p, q * 4 + v);
                var isTop = v == 1 || v == 2;
                Assert.Equal(q * 10 + (v < 2 ? 0 : 8) + dx, p.position.x, 4);
                Assert.Equal(isTop ? 10 : 0, p.position.y, 4);
                Assert.Equal(dz + (isTop ? top : bottom), p.position.z, 4);
            }
        }
        UnityEngine.Object.Destroy(go);
        Engine.Frame();
    }

    [Fact]
    public void AESUtilPadsShortKeysAndRefusesLongKeysAndEmptyText()
    {
        // A 17-character key is refused, and both directions return an empty string, as they also
        // do for empty text.
        const string longKey = "0123456789abcdefg";
        Assert.Equal("", AESUtil.Encrypt("答题", longKey));
        Assert.Equal("", AESUtil.Decrypt("c2VjcmV0c2VjcmV0c2VjcmV0", longKey));
        Assert.Equal("", AESUtil.Encrypt("", "key"));
        Assert.Equal("", AESUtil.Decrypt("", "key"));

        // The reference pads "key" on the left with '0' to 16 bytes and uses those same bytes as
        // the CBC IV, with PKCS7 padding and Base64 output. AESUtil must produce the identical
        // string.
        var secret = AESUtil.Encrypt("答题 123", "key");
        using (var aes = Aes.Create())
        {
            var key = Encoding.UTF8.GetBytes("0000000000000key");
            aes.Key = key;
            Assert.Equal(Convert.ToBase64String(aes.EncryptCbc(Encoding.UTF8.GetBytes("答题 123"), key, PaddingMode.PKCS7)), secret);
        }
        Assert.Equal("答题 123", AESUtil.Decrypt(secret, "key"));
        // A wrong key yields null, not the empty string returned for refused input.
        Assert.Null(AESUtil.Decrypt(secret, "other"));
    }

    [Fact]
    public void UnsupportedFormatsAndMissingFilesAreRefused()
    {
        Engine.SetDataPath(Directory.CreateTempSubdirectory("audio").FullName);
        // The format is checked before any file access: the .flac path doesn't exist, yet it
        // throws NotSupportedException with this message. Bytes of an UNKNOWN type also throw, but
        // the async byte load throws only on its first MoveNext, because an iterator body doesn't
        // run before then.
        var flac = Assert.Throws<NotSupportedException>(() => AudioClipManager.Load("/tmp/song.flac"));
        Assert.Equal("Unsupported format.", flac.Message);
        Assert.Throws<NotSupportedException>(() => AudioClipManager.Load(new byte[16], AudioType.UNKNOWN));
        Assert.Throws<NotSupportedException>(() => AudioClipManager.LoadAsync(new byte[16], AudioType.UNKNOWN, (ok, e, c) => { }).MoveNext());
        var results = new List<(bool, string, AudioClip)>();
        // The async path load doesn't throw. It reports exactly one failure, with the same message
        // and no clip.
        Drain(AudioClipManager.LoadAsync("/tmp/song.flac", (ok, e, c) => results.Add((ok, e, c))));
        Assert.Equal(new[] { (false, "Unsupported format.", (AudioClip) null) }, results);

        var missing = Path.Combine(Application.persistentDataPath, "missing.wav");
        // A missing file throws exactly Exception, since Assert.Throws accepts no subtype. The
        // async load reports one failure whose message names the file.
        Assert.Throws<Exception>(() => AudioClipManager.Load(missing));
        results.Clear();
        Drain(AudioClipManager.LoadAsync(missing, (ok, e, c) => results.Add((ok, e, c))));
        Assert.Single(results);
        Assert.False(results[0].Item1);
        Assert.Contains("missing.wav", results[0].Item2);
    }

    [Fact]
    public void CutAndToMonoTakeTheRightFrames()
    {
        // The clip is 30 stereo frames at 10 Hz holding the values 0 to 59. Cutting from 0.5 s to
        // 2 s keeps frames 5 to 19 (15 frames), which are the values 10 to 39.
        var stereo = Clip(2, 10, Enumerable.Range(0, 60).Select(i => (float) i).ToArray());
        var cut = AudioClipManager.Cut(stereo, 0.5f, 2f);
        Assert.Equal((15, 2, 10), (cut.samples, cut.channels, cut.frequency));
        Assert.Equal(Enumerable.Range(10, 30).Select(i => (float) i), Data(cut));

        // ToMono averages each frame: (2i + 2i+1) / 2 = 2i + 0.5. With false it keeps only the
        // left value, 2i. A clip that is already mono comes back as the same instance.
        var mono = AudioClipManager.ToMono(stereo);
        Assert.Equal((30, 1, 10), (mono.samples, mono.channels, mono.frequency));
        Assert.Equal(Enumerable.Range(0, 30).Select(i => 2 * i + 0.5f), Data(mono));
        Assert.Equal(Enumerable.Range(0, 30).Select(i => 2f * i), Data(AudioClipManager.ToMono(stereo, false)));
        Assert.Same(mono, AudioClipManager.ToMono(mono));
    }

    [Fact]
    public void SetSampleRateAveragesBucketsAndSetSpeedPicksFrames()
    {
        // 8 frames at 8 Hz, left i and right 10 + i.
        var stereo = Clip(2, 8, Enumerable.Range(0, 16).Select(i => (i % 2) * 10f + i / 2).ToArray());
        // Asking for the same rate returns the clip itself. Halving to 4 Hz averages pairs of
        // frames, so frames 0 and 1 give (0+1)/2 = 0.5 on the left and 10.5 on the right.
        Assert.Same(stereo, AudioClipManager.SetSampleRate(stereo, 8));
        var half = AudioClipManager.SetSampleRate(stereo, 4);
        Assert.Equal((4, 2, 4), (half.samples, half.channels, half.frequency));
        Assert.Equal(new[] { 0.5f, 10.5f, 2.5f, 12.5f, 4.5f, 14.5f, 6.5f, 16.5f }, Data(half));
        // upsampled, each frame fills the outputs up to the next one's
        var twice = AudioClipManager.SetSampleRate(half, 8);
        Assert.Equal((8, 2, 8), (twice.samples, twice.channels, twice.frequency));
        Assert.Equal(new[] { 0.5f, 10.5f, 0.5f, 10.5f, 2.5f, 12.5f, 2.5f, 12.5f, 4.5f, 14.5f, 4.5f, 14.5f, 6.5f, 16.5f, 6.5f, 16.5f }, Data(twice));

        // SetSpeed keeps the rate and takes source frame floor(k·speed) for output frame k. At
        // 2.5, 8 / 2.5 = 3.2 gives 3 frames, taken from frames 0, 2 and 5. At 0.5 each frame is
        // taken twice, giving 16 frames.
        var fast = AudioClipManager.SetSpeed(stereo, 2.5f);
        Assert.Equal((3, 2, 8), (fast.samples, fast.channels, fast.frequency));
        Assert.Equal(new[] { 0f, 10f, 2f, 12f, 5f, 15f }, Data(fast));
        var slow = AudioClipManager.SetSpeed(stereo, 0.5f);
        Assert.Equal(16, slow.samples);
        Assert.Equal(Enumerable.Range(0, 32).Select(i => (i % 2) * 10f + i / 4), Data(slow));
    }

    [Fact]
    public void TrimSilenceDropsQuietEndsWholeFramesAndKeepsAnAllSilentClip()
    {
        // An all-zero clip is returned as the same instance rather than trimmed to nothing.
        var silent = Clip(2, 10, new float[20]);
        Assert.Same(silent, AudioClipManager.TrimSilence(silent));

        // With two values per frame, 0.5 sits in frame 3 (right) and −0.3 in frame 6 (left), while
        // 0.004 in frame 7 counts as silence. Frames 3 to 6 remain, each kept whole with its zero
        // partner.
        var data = new float[20];
        data[7] = 0.5f;
        data[12] = -0.3f;
        data[15] = 0.004f;
        var trimmed = AudioClipManager.TrimSilence(Clip(2, 10, data));
        Assert.Equal((4, 2), (trimmed.samples, trimmed.channels));
        Assert.Equal(new[] { 0f, 0.5f, 0f, 0f, 0f, 0f, -0.3f, 0f }, Data(trimmed));
    }

    [Fact]
    public void HistogramColoursPeaksAboveAndBelowTheMiddleOfTheirColumnsOnly()
    {
        // 1024 values over 8 columns: 128 a column; column 2 peaks at +0.5, column 6 dips to -0.5.
        var data = new float[1024];
        Array.Fill(data, 0.5f, 256, 128);
        Array.Fill(data, -0.5f, 768, 128);
        Color32 ink = new Color32(255, 0, 0, 255), paper = new Color32(0, 0, 0, 255);
        // The sprite is 8 by 8 pixels, so each half of its height has 4 rows. A 0.5 peak fills
        // 0.5·4 = 2 of them: rows 4 and 5 above the middle for the peak, and rows 2 and 3 below it
        // for the dip. All other columns stay paper.
        var sprite = AudioClipManager.CreateHistogramSprite(Clip(1, 1024, data), ink, paper, 8, 8);
        var pixels = sprite.texture.GetPixels32();
        for (var row = 0; row < 8; row++)
        {
            for (var column = 0; column < 8; column++)
            {
                var inked = (column == 2 && (row == 4 || row == 5)) || (column == 6 && (row == 2 || row == 3));
                // Pixels run row by row from row 0, so the pixel at a given column and row is at
                // index column + row·8.
                Assert.Equal(inked ? ink : paper, pixels[column + row * 8]);
            }
        }
        // The sprite covers the whole texture, and point filtering keeps the pixel edges sharp.
        Assert.Equal((0f, 0f, 8f, 8f), (sprite.rect.x, sprite.rect.y, sprite.rect.width, sprite.rect.height));
        Assert.Equal(FilterMode.Point, sprite.texture.filterMode);
    }
}
