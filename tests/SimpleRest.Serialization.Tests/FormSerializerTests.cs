using Xunit;
namespace SimpleRest.Serialization.Tests
{
    public class Smoke
    {
        [Fact]
        public void Runs() { Assert.True(true); }
    }
}
