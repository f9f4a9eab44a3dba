using Common.CoreStandard.Helpers;
using Xunit;

namespace Core.Tests
{
    public class VersionHelperTests
    {
        [Theory]
        [InlineData("2019.08", "2019.10")]
        [InlineData("2019.8", "2019.08.1")]
        [InlineData("2020.04-beta", "2020.05")]
        [InlineData("", "0.0.0.1")]
        public void Versions_compare_part_by_part(string older, string newer) =>
            Assert.True(older.StringToCompactedVersion() < newer.StringToCompactedVersion());

        [Fact]
        public void Missing_parts_count_as_zero() => Assert.Equal("2019.8.0.0".StringToCompactedVersion(), "2019.08".StringToCompactedVersion());
    }
}
