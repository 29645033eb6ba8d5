// Replacement for the NAudio WZT plug-in's WaveFileReader: NAudio.Core's WaveFileReader under the WZT namespace.
using System.IO;

namespace NAudio.Wave.WZT
{
    public class WaveFileReader : NAudio.Wave.WaveFileReader
    {
        public WaveFileReader(Stream inputStream) : base(inputStream)
        {
        }
    }
}
