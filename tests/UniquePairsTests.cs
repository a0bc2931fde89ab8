/*
 * Checks that UniquePairs accepts a pair only once and returns false for a duplicate. It also
 * checks that it lists its pairs as tuples in the order they were added, and that Clear empties
 * it.
 */
using System;
using Xunit;

namespace Usuals.Tests
{
    public class UniquePairsTests
    {
        [Fact]
        public void KeepsEachPairOnce()
        {
            var pairs = new UniquePairs<int, string>();

            Assert.True(pairs.AddPair(1, "a"));
            Assert.False(pairs.AddPair(1, "a"));
            Assert.True(pairs.AddPair(2, "a"));

            Assert.Equal(2, pairs.Count);
            Assert.Equal(new[] { Tuple.Create(1, "a"), Tuple.Create(2, "a") }, pairs);

            pairs.Clear();
            Assert.Equal(0, pairs.Count);
            Assert.Empty(pairs);
        }
    }
}
