// Replacement for the NAudio.Lame plug-in: a write-only stream that encodes 16-bit PCM to MP3 with Debian's libmp3lame.
using System;
using System.IO;
using System.Runtime.InteropServices;
using NAudio.Wave;

namespace NAudio.Lame
{
    public unsafe class LameMP3FileWriter : Stream
    {
        private const string Lib = "libmp3lame.so.0";
        private const int MonoMode = 3;
        private const int JointStereoMode = 1;
        private readonly Stream outStream;
        private readonly int channels;
        private readonly byte[] partial;
        private int partialCount;
        private byte[] mp3 = new byte[8192];
        private IntPtr lame;
        private bool flushed;

        public LameMP3FileWriter(Stream outStream, WaveFormat format, int bitRate)
        {
            // Only 16-bit PCM is accepted here, while NAudio.Lame's writer also encodes 32-bit
            // IEEE float input.
            if (format.Encoding != WaveFormatEncoding.Pcm || format.BitsPerSample != 16 || format.Channels < 1 || format.Channels > 2)
            {
                throw new ArgumentException("LAME needs 16-bit PCM with 1 or 2 channels, not " + format);
            }
            this.outStream = outStream;
            channels = format.Channels;
            partial = new byte[2 * channels];
            lame = lame_init();
            if (lame == IntPtr.Zero)
            {
                throw new InvalidOperationException("lame_init failed");
            }
            lame_set_in_samplerate(lame, format.SampleRate);
            lame_set_out_samplerate(lame, format.SampleRate);
            lame_set_num_channels(lame, channels);
            lame_set_brate(lame, bitRate);
            lame_set_mode(lame, channels == 1 ? MonoMode : JointStereoMode);
            if (lame_init_params(lame) < 0)
            {
                lame_close(lame);
                lame = IntPtr.Zero;
                throw new ArgumentException("LAME rejected " + format + " at " + bitRate + " kbit/s");
            }
        }

        public override bool CanRead
        {
            get { return false; }
        }

        public override bool CanSeek
        {
            get { return false; }
        }

        public override bool CanWrite
        {
            get { return true; }
        }

        public override long Length
        {
            get { throw new NotSupportedException(); }
        }

        public override long Position
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            while (count > 0)
            {
                int n;
                if (partialCount > 0 || count < partial.Length)
                {
                    n = Math.Min(partial.Length - partialCount, count);
                    Buffer.BlockCopy(buffer, offset, partial, partialCount, n);
                    partialCount += n;
                    if (partialCount == partial.Length)
                    {
                        Encode(partial, 0, 1);
                        partialCount = 0;
                    }
                }
                else
                {
                    n = count - count % partial.Length;
                    Encode(buffer, offset, n / partial.Length);
                }
                offset += n;
                count -= n;
            }
        }

        // Writes the encoder's last frames, once; later calls only flush the output stream.
        public override void Flush()
        {
            if (!flushed)
            {
                flushed = true;
                fixed (byte* output = mp3)
                {
                    Output(lame_encode_flush(lame, output, mp3.Length));
                }
            }
            outStream.Flush();
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        protected override void Dispose(bool disposing)
        {
            if (lame != IntPtr.Zero)
            {
                try
                {
                    if (disposing && !flushed)
                    {
                        Flush();
                    }
                }
                finally
                {
                    lame_close(lame);
                    lame = IntPtr.Zero;
                }
            }
            base.Dispose(disposing);
        }

        private void Encode(byte[] pcm, int offset, int frames)
        {
            int size = frames + frames / 4 + 7200;
            if (mp3.Length < size)
            {
                mp3 = new byte[size];
            }
            int written;
            fixed (byte* input = &pcm[offset])
            fixed (byte* output = mp3)
            {
                var samples = (short*)input;
                written = channels == 1
                    ? lame_encode_buffer(lame, samples, samples, frames, output, mp3.Length)
                    : lame_encode_buffer_interleaved(lame, samples, frames, output, mp3.Length);
            }
            Output(written);
        }

        private void Output(int written)
        {
            if (written < 0)
            {
                throw new IOException("LAME encoding failed with code " + written);
            }
            outStream.Write(mp3, 0, written);
        }

        [DllImport(Lib)]
        private static extern IntPtr lame_init();

        [DllImport(Lib)]
        private static extern int lame_set_in_samplerate(IntPtr lame, int rate);

        [DllImport(Lib)]
        private static extern int lame_set_out_samplerate(IntPtr lame, int rate);

        [DllImport(Lib)]
        private static extern int lame_set_num_channels(IntPtr lame, int channels);

        [DllImport(Lib)]
        private static extern int lame_set_brate(IntPtr lame, int kbps);

        [DllImport(Lib)]
        private static extern int lame_set_mode(IntPtr lame, int mode);

        [DllImport(Lib)]
        private static extern int lame_init_params(IntPtr lame);

        [DllImport(Lib)]
        private static extern int lame_encode_buffer(IntPtr lame, short* left, short* right, int samples, byte* mp3, int size);

        [DllImport(Lib)]
        private static extern int lame_encode_buffer_interleaved(IntPtr lame, short* pcm, int samples, byte* mp3, int size);

        [DllImport(Lib)]
        private static extern int lame_encode_flush(IntPtr lame, byte* mp3, int size);

        [DllImport(Lib)]
        private static extern int lame_close(IntPtr lame);
    }
}
