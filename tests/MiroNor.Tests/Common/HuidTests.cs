/*
 * Builds a two-level Huid chain under Huid.Customers. It checks that IsChildOf holds only for the
 * direct parent, that IsDescendantOf holds for any ancestor, and that converting through Guid
 * returns an equal Huid.
 */
using MiroNor.Common;
using Xunit;

namespace MiroNor.Tests.Common
{
    public class HuidTests
    {
        [Fact]
        public void ChildRelationsAndGuidRoundTrip()
        {
            var child = new Huid(Huid.Customers, 8, 7);
            var grandChild = new Huid(child, 16, 300);

            Assert.True(child.IsChildOf(Huid.Customers));
            Assert.True(grandChild.IsDescendantOf(Huid.Customers));
            Assert.False(grandChild.IsChildOf(Huid.Customers));
            Assert.False(Huid.Customers.IsDescendantOf(child));
            Assert.Equal(grandChild, (Huid)(System.Guid)grandChild);
        }
    }
}
