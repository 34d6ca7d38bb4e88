using System.Collections.Generic;
using RALRAREX.Application.Utils;
using Xunit;

namespace RALRAREX.Tests
{
    public class UtilsTests
    {
        [Fact]
        public void ReorderReportsWhetherTheOrderChanged()
        {
            var list = new List<string> { "a", "b", "c" };
            Assert.False(list.Reorder("b", 1));
            Assert.False(list.Reorder("x", 0));
            Assert.True(list.Reorder("a", 10));
            Assert.Equal(new[] { "b", "c", "a" }, list);
        }

        [Fact]
        public void TryGetValueIsNullForMissingKeyOrDictionary()
        {
            Dictionary<string, bool> none = null;
            var marks = new Dictionary<string, bool> { { "q", false } };
            Assert.Null(none.TryGetValue("q"));
            Assert.Null(marks.TryGetValue("x"));
            Assert.False(marks.TryGetValue("q"));
        }
    }
}
