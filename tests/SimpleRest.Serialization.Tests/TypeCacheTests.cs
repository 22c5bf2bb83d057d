using System.Collections.Generic;
using Xunit;

// TypeCache keeps a process-wide, unsynchronized Hashtable: tests caching types from parallel
// threads can fail with "Item has already been added", so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SimpleRest.Serialization.Tests
{
    public class SampleItem
    {
        public int Number { get; set; }
        public string Text { get; set; }
    }

    public class SampleHolder
    {
        public SampleItem Item { get; set; }
        public List<SampleItem> Items { get; set; }
    }

    public class TypeCacheTests
    {
        [Fact]
        public void GetHydratedSampleObject_FillsNestedObjectAndAddsOneListItem()
        {
            var sample = (SampleHolder)TypeCache.GetHydratedSampleObject(typeof(SampleHolder));

            Assert.Equal(int.MaxValue, sample.Item.Number);
            Assert.Equal("String Value", sample.Item.Text);
            var listItem = Assert.Single(sample.Items);
            Assert.Equal(int.MaxValue, listItem.Number);
            Assert.Equal("String Value", listItem.Text);
        }
    }
}
