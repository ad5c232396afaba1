/*
 * Checks that a tag's two display labels follow its ISA and OPC types after both are changed from
 * their constructor values.
 */
using Dalmemex.OPC.Common;
using Dalmemex.OPC.Configurator.OPC;
using Xunit;

namespace Dalmemex.OPC.Configurator.Tests
{
    public class TagViewModelTests
    {
        [Fact]
        public void TypeLabels_FollowTheTypesThatASyncSets()
        {
            var tag = new TagViewModel("T1", 1, TagIsaType.Int, TagOPCType.Int, "");

            tag.IsaType = TagIsaType.Time;
            tag.OPCType = TagOPCType.Float;

            // Both labels are read only after the setters, so labels still showing the Int values
            // fail.
            Assert.Equal("Таймер", tag.IsaTypeStr);
            Assert.Equal("float", tag.OPCTypeStr);
        }
    }
}
