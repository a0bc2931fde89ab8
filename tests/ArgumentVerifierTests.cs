/*
 * Checks that ArgumentVerifier lets valid arguments pass and otherwise throws with the given
 * parameter name or message. It also checks that a null check function is rejected under the name
 * checkFunc.
 */
using System;
using Xunit;

namespace Usuals.Tests
{
    public class ArgumentVerifierTests
    {
        [Fact]
        public void ChecksArgumentsWithTheGivenNameAndMessage()
        {
            // Neither call may throw; an exception here fails the test.
            ArgumentVerifier.CantBeNull(0, "value");
            ArgumentVerifier.ShouldBeTrue(value => value > 0, 1, "positive");

            Assert.Equal("name", Assert.Throws<ArgumentNullException>(() => ArgumentVerifier.CantBeNull(null, "name")).ParamName);
            Assert.Equal("must be positive", Assert.Throws<ArgumentException>(() => ArgumentVerifier.ShouldBeTrue(value => value > 0, -1, "must be positive")).Message);
            Assert.Equal("checkFunc", Assert.Throws<ArgumentNullException>(() => ArgumentVerifier.ShouldBeTrue<int>(null, 1, "unused")).ParamName);
        }
    }
}
