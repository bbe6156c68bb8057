using LocalizationResources;
using Xunit;

namespace IxdaRex.Tests
{
    public class LocalizationTests
    {
        [Fact]
        public void EveryStringNameResolvesToText()
        {
            foreach (var p in typeof(Strings).GetProperties())
            {
                if (p.PropertyType != typeof(string)) continue;
                var value = (string)p.GetValue(null);
                Assert.False(string.IsNullOrEmpty(value), p.Name);
            }
        }
    }
}
