/*
 * Exercises TypeCache.GetHydratedSampleObject, which builds an instance of a type filled with
 * sample values. The expected results show int.MaxValue for ints, "String Value" for strings, the
 * first enum member, one-element arrays and lists, and nested objects filled the same way.
 */
using System.Collections.Generic;
using Xunit;

// The tests share the process-wide TypeCache and run one at a time.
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

    public class SampleNode
    {
        public SampleNode Parent { get; set; }
        public System.DayOfWeek Day { get; set; }
        public int[] Codes { get; set; }
        public string Label { get { return "fixed"; } }
        public string this[int i] { get { return null; } set { } }
    }

    public class TypeCacheTests
    {
        [Fact]
        public void GetHydratedSampleObject_FillsEnumAndArray_SkipsGetOnlyAndIndexer_StopsAtSelfType()
        {
            var sample = (SampleNode)TypeCache.GetHydratedSampleObject(typeof(SampleNode));

            // Parent has the type being built, and the test expects it left null rather than
            // filled recursively.
            Assert.Null(sample.Parent);
            // Sunday is the first declared DayOfWeek member.
            Assert.Equal(System.DayOfWeek.Sunday, sample.Day);
            Assert.Equal(new[] { int.MaxValue }, sample.Codes);
        }

        [Fact]
        public void GetHydratedSampleObject_FillsNestedObjectAndAddsOneListItem()
        {
            var sample = (SampleHolder)TypeCache.GetHydratedSampleObject(typeof(SampleHolder));

            Assert.Equal(int.MaxValue, sample.Item.Number);
            Assert.Equal("String Value", sample.Item.Text);
            // Assert.Single both checks that the list holds exactly one item and returns that
            // item.
            var listItem = Assert.Single(sample.Items);
            Assert.Equal(int.MaxValue, listItem.Number);
            Assert.Equal("String Value", listItem.Text);
        }
    }
}
