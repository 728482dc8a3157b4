using SolvoFen;
using Xunit;

namespace SolvoFen.Tests
{
    public class TextTests
    {
        [Fact]
        public void BracketsAndQuotes()
        {
            Assert.Equal("[a]", VNString.Bracket(" [a] "));
        }
    }
}
