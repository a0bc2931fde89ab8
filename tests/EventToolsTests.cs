/*
 * Checks EventTools' sender filter and its event-argument types. SenderEvaluate returns the sender
 * only when it has the requested type, or in the two-argument form only when it is the very same
 * object as the expected one; otherwise it returns null. The argument classes must keep the values
 * they were given and compare by them.
 */
using Xunit;

namespace Usuals.Tests
{
    public class EventToolsTests
    {
        [Fact]
        public void SenderEvaluateGivesTheSenderOnlyOfTheExpectedTypeAndObject()
        {
            var sender = "sender";
            // Builds a string equal in content but a separate object, so the checks can tell
            // reference identity from value equality.
            var equal_sender = new string(sender.ToCharArray());

            Assert.Same(sender, EventTools.SenderEvaluate<string>(sender));
            Assert.Null(EventTools.SenderEvaluate<string>(1));

            Assert.Same(sender, EventTools.SenderEvaluate(sender, sender));
            // Equal content is not enough; the two-argument form needs the same reference.
            Assert.Null(EventTools.SenderEvaluate(equal_sender, sender));
            Assert.Null(EventTools.SenderEvaluate(1, sender));
        }

        [Fact]
        public void EventArgsCarryTheirValues()
        {
            var item = "item";
            var equal_item = new string(item.ToCharArray());

            Assert.Equal(new EventTools.ValueEventArgs<int>(5), new EventTools.ValueEventArgs<int>(5));
            // Equal arguments must also give equal hash codes, so they behave alike as dictionary
            // keys.
            Assert.Equal(new EventTools.ValueEventArgs<int>(5).GetHashCode(), new EventTools.ValueEventArgs<int>(5).GetHashCode());
            Assert.NotEqual(new EventTools.ValueEventArgs<int>(5), new EventTools.ValueEventArgs<int>(6));

            Assert.Same(item, new EventTools.AddedEventArgs<string>(item).ObjectAdded);
            Assert.Equal(new EventTools.AddedEventArgs<string>(item), new EventTools.AddedEventArgs<string>(item));
            // Added and removed arguments compare their item by reference, so an equal but
            // distinct string makes them unequal.
            Assert.NotEqual(new EventTools.AddedEventArgs<string>(item), new EventTools.AddedEventArgs<string>(equal_item));

            Assert.Same(item, new EventTools.RemovedEventArgs<string>(item).ObjectRemoved);
            Assert.Equal(new EventTools.RemovedEventArgs<string>(item), new EventTools.RemovedEventArgs<string>(item));
            Assert.NotEqual(new EventTools.RemovedEventArgs<string>(item), new EventTools.RemovedEventArgs<string>(equal_item));

            var property_changed = new PropertyChangedExtendedEventArgs<int>("Size", 1, 2);
            Assert.Equal("Size", property_changed.PropertyName);
            Assert.Equal(1, property_changed.OldValue);
            Assert.Equal(2, property_changed.NewValue);
        }
    }
}
