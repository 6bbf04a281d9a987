// Stand-in for R2API's SoundAPI: soundbanks added from bytes are recorded (no audio output).
using System.Collections.Generic;

namespace R2API
{
    public static class SoundAPI
    {
        public static class SoundBanks
        {
            private static readonly List<byte[]> banks = new List<byte[]>();
            public static uint Add(byte[] bank)
            {
                if (bank == null) return 0;
                banks.Add(bank);
                StandIn.Events.Log("soundbank", $"added ({bank.Length} bytes)");
                return (uint)banks.Count;
            }
        }
    }
}
