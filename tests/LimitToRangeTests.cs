/*
 * Checks that PerformanceMonitor.LimitToRange clamps integers and doubles to 0–100: values inside
 * are kept, and values below or above become the nearest bound.
 */
using GalvoZa.Controls.PerfMon;
using Xunit;

namespace Tests
{
    public class LimitToRangeTests
    {
        [Theory]
        [InlineData(-5, 0)]
        [InlineData(42, 42)]
        [InlineData(102, 100)]
        public void ClampsIntegers(int value, int expected)
        {
            Assert.Equal(expected, PerformanceMonitor.LimitToRange(value, 0, 100));
        }

        [Theory]
        [InlineData(-0.5, 0.0)]
        [InlineData(37.2, 37.2)]
        [InlineData(100.5, 100.0)]
        public void ClampsDoubles(double value, double expected)
        {
            // 37.2 staying 37.2 shows that the double overload does not round.
            Assert.Equal(expected, PerformanceMonitor.LimitToRange(value, 0.0, 100.0));
        }
    }
}
