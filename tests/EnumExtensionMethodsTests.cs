/*
 * Checks that ToggleState moves an enum to its next declared value, wraps from the last value to
 * the first, and throws when asked for a different enum type.
 */
using System;
using Xunit;

namespace Usuals.Tests
{
    public class EnumExtensionMethodsTests
    {
        private enum Light
        {
            Red,
            Yellow,
            Green
        }

        [Fact]
        public void StepsToTheNextValueAndWrapsFromTheLast()
        {
            Assert.Equal(Light.Yellow, Light.Red.ToggleState<Light>());
            Assert.Equal(Light.Red, Light.Green.ToggleState<Light>());
        }

        [Fact]
        public void OtherResultTypeThrows()
        {
            Assert.Throws<Exception>(() => Light.Red.ToggleState<DayOfWeek>());
        }
    }
}
