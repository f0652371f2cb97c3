/*
 * Checks that MinMaxCache reduces samples to per-column extremes divided by 32768, and keeps
 * serving stale columns until the waveform invalidates their range.
 */
using Sikaloops.GUI;
using Xunit;

namespace Sikaloops.GUI.Tests
{
    public class MinMaxCacheTests
    {
        [Fact]
        public void ColumnsHoldTheirLowestAndHighestSampleUntilTheRangeIsInvalidated()
        {
            var w = new ArrayWaveform(0, 16384, -8192, 4, -32768, 32767, 100, 200, -100, 5);
            var cache = new MinMaxCache(w);

            // The expected values fit four-sample columns starting at column 1: indices 4–7 give
            // -32768 and 32767, indices 8–9 give -100 and 5, and no third column exists.
            var mm = cache.GetPoints(1, 5, 4);
            Assert.Equal(2, mm.Length);
            Assert.Equal(-1f, mm[0].MinNormalized);
            Assert.Equal(32767 / 32768f, mm[0].MaxNormalized);
            Assert.Equal(-100 / 32768f, mm[1].MinNormalized);
            Assert.Equal(5 / 32768f, mm[1].MaxNormalized);

            Assert.Equal(0.5f, cache.GetPoints(0, 1, 4)[0].MaxNormalized);
            w.Samples[1] = 0;
            Assert.Equal(0.5f, cache.GetPoints(0, 1, 4)[0].MaxNormalized);
            w.InvalidateRange(1, 1);
            Assert.Equal(4 / 32768f, cache.GetPoints(0, 1, 4)[0].MaxNormalized);
        }
    }
}
