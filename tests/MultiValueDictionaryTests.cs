/*
 * Checks MultiValueDictionary, which keeps a set of values under each key. It covers adding,
 * lookup, merging, looking up the key that holds a value, and removal. It also checks that a null
 * key is rejected under the parameter name key, and that a BinaryFormatter round trip keeps the
 * content.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Xunit;

namespace Usuals.Tests
{
    public class MultiValueDictionaryTests
    {
        [Fact]
        public void KeepsASetOfValuesUnderEachKey()
        {
            var dictionary = new MultiValueDictionary<string, int>();
            dictionary.Add("a", 1);
            // The duplicate 1 is kept once, so "a" holds {1, 2}.
            dictionary.Add("a", 1);
            dictionary.Add("a", 2);

            Assert.Equal(new[] { 1, 2 }, dictionary.GetValues("a", false));
            Assert.True(dictionary.ContainsValue("a", 2));
            Assert.False(dictionary.ContainsValue("b", 2));
            // With false, GetValues gives null for a missing key; with true, as on the next line,
            // it gives an empty collection.
            Assert.Null(dictionary.GetValues("b", false));
            Assert.Empty(dictionary.GetValues("b", true));

            var other = new MultiValueDictionary<string, int>();
            other.Add("a", 3);
            other.Add("b", 4);
            // Merge adds the other dictionary's values into existing keys and also adds its new
            // keys: "a" becomes {1, 2, 3} and "b" becomes {4}.
            dictionary.Merge(other);
            Assert.Equal(new[] { 1, 2, 3 }, dictionary.GetValues("a", false));

            string key;
            // TryGetKey finds the key whose set holds the value; when no key holds it, key is set
            // to null.
            Assert.True(dictionary.TryGetKey(4, out key));
            Assert.Equal("b", key);
            Assert.False(dictionary.TryGetKey(5, out key));
            Assert.Null(key);

            // Removing a key's last value drops the key; removing one of several values keeps it.
            dictionary.Remove("b", 4);
            Assert.False(dictionary.ContainsKey("b"));
            dictionary.Remove("a", 1);
            Assert.True(dictionary.ContainsKey("a"));
        }

        [Fact]
        public void NullKeyThrowsForKey()
        {
            var dictionary = new MultiValueDictionary<string, int>();

            Assert.Equal("key", Assert.Throws<ArgumentNullException>(() => dictionary.Add(null, 1)).ParamName);
            Assert.Equal("key", Assert.Throws<ArgumentNullException>(() => dictionary.ContainsValue(null, 1)).ParamName);
            Assert.Equal("key", Assert.Throws<ArgumentNullException>(() => dictionary.Remove(null, 1)).ParamName);
        }

        [Fact]
        public void BinaryFormatterRoundTripKeepsTheContent()
        {
            var dictionary = new MultiValueDictionary<string, int>();
            dictionary.Add("a", 1);
            dictionary.Add("a", 2);
            var formatter = new BinaryFormatter();

            using (var stream = new MemoryStream())
            {
                formatter.Serialize(stream, dictionary);
                stream.Position = 0;
                var copy = (MultiValueDictionary<string, int>)formatter.Deserialize(stream);

                Assert.Equal(new[] { 1, 2 }, copy.GetValues("a", false));
            }
        }
    }
}
