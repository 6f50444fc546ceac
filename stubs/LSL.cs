// Stand-in for the Lab Streaming Layer binding (LSL.liblsl), which no package registry serves: an
// outlet writes each sample to standard output as "LSL <stream name>: v1,v2,...".
using System;
using System.Globalization;
using System.Linq;

namespace LSL
{
    public class liblsl
    {
        public enum channel_format_t
        {
            cf_float32,
            cf_string
        }

        public class StreamInfo
        {
            public readonly string Name;

            public StreamInfo(string name, string type, int channel_count, double nominal_srate, channel_format_t channel_format, string source_id)
            {
                Name = name;
            }
        }

        public class StreamOutlet
        {
            private readonly StreamInfo info;

            public StreamOutlet(StreamInfo info)
            {
                this.info = info;
            }

            public void push_sample(float[] data)
            {
                push_sample(data.Select(v => v.ToString(CultureInfo.InvariantCulture)).ToArray());
            }

            public void push_sample(string[] data)
            {
                Console.WriteLine("LSL " + info.Name + ": " + string.Join(",", data));
            }
        }
    }
}
