using VeltaDex.Global;
using Xunit;

namespace VeltaDex.Tests
{
    public class CollectionsTests
    {
        [Fact]
        public void LongRangeComparesRanges()
        {
            LongRange range = new LongRange(10, 20);
            Assert.True(range.IsInRange(15L));
            Assert.True(range.IsAbove(new LongRange(21, 30)));
            Assert.True(range.DoesOverlap(new LongRange(18, 25)));
        }
    }
}
