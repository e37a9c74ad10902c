/*
 * Round-trips a mapping through Serialize and Deserialize. It checks that the names, counts,
 * repeat flag, non-ASCII constant text and the order of tag values all survive.
 */
using System.Collections.Generic;
using Xunit;

namespace IntegratedVision.Tests
{
    public class ResultMappingTests
    {
        [Fact]
        public void SerializedMappingReadsBackWithItemTypesComponentsAndValues()
        {
            var itemType = new ItemType("part", 3, new List<Component>
            {
                new Component(Component.Names.X, false, new List<Value> { new Value(Value.Types.Tag, "Blob_1.Fixture.X"), new Value(Value.Types.Tag, "Blob_1.Fixture.X[1]") }),
                new Component(Component.Names.S1, true, new List<Value> { new Value(Value.Types.Constant, "Gear ÄÖ") }),
            });

            // The serialized text is read straight back, with no job or camera involved.
            ResultMapping read = ResultMapping.Deserialize(new ResultMapping(new List<ItemType> { itemType }).Serialize());

            ItemType readType = Assert.Single(read.ItemTypes);
            Assert.Equal(("part", 3, 2), (readType.Name, readType.ResultsPerComponent, readType.ComponentCount));
            Assert.Equal(Component.Names.S1, readType.Components[1].Name);
            Assert.True(readType.Components[1].RepeatValue);
            Assert.Equal("Gear ÄÖ", readType.Components[1].Values[0].Text);
            // GetTags lists only Tag values, in order; the constant "Gear ÄÖ" is left out.
            Assert.Equal(new[] { "Blob_1.Fixture.X", "Blob_1.Fixture.X[1]" }, read.GetTags());
        }
    }
}
