using ixvevo.SmartCenter.Lib;
using Xunit;

namespace SmartCenter.Tests
{
    /// <summary>
    /// The address rule the Personalize screen's "Add website" and tile editor rest on; it needs
    /// no PresentationCore. The start and the window themselves are WPF types Mono cannot load.
    /// </summary>
    public class ShellScreenRulesTests
    {
        [Fact]
        public void TypedAddressGetsASchemeAndItsStandardForm()
        {
            string url;

            Assert.True(UriValidator.ValidateAndStandardizeUrl(" www.Example.com ", out url));
            Assert.Equal("http://www.example.com/", url);
            Assert.True(UriValidator.ValidateAndStandardizeUrl("https://example.com/news?id=1", out url));
            Assert.Equal("https://example.com/news?id=1", url);
        }

        [Theory]
        [InlineData("")]
        [InlineData("   ")]
        [InlineData("localhost")]
        [InlineData("ftp://files.example.com")]
        [InlineData("http://example.")]
        public void AddressThatIsNoWebSiteIsRefusedAndLeftAsTyped(string typed)
        {
            string url;

            Assert.False(UriValidator.ValidateAndStandardizeUrl(typed, out url));
            Assert.Equal(typed, url);
        }
    }
}
