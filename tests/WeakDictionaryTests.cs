/*
 * Checks WeakDictionary with a key type that is equal by Name, so a new but equal key reaches the
 * stored entry. The tests cover the indexer, Add, ContainsKey, the key and value views, CopyTo at
 * an offset, and both forms of Remove. They also cover the exceptions for a duplicate add, a
 * missing key and a null key, and that Cleanup drops an entry once its key has been garbage
 * collected.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Xunit;

namespace Usuals.Tests
{
    public class WeakDictionaryTests
    {
        /// <summary>
        /// Equals and GetHashCode both use Name, so keys with the same Name find each other's
        /// entry.
        /// </summary>
        private class Key
        {
            public string Name;

            public override bool Equals(object obj)
            {
                return (obj as Key)?.Name == Name;
            }

            public override int GetHashCode()
            {
                return Name.GetHashCode();
            }
        }

        [Fact]
        public void MapsKeysToValuesAlsoThroughEqualKeys()
        {
            var dictionary = new WeakDictionary<Key, string>();
            var k1 = new Key { Name = "k1" };
            var k2 = new Key { Name = "k2" };
            dictionary.Add(k1, "one");
            dictionary[k2] = "two";

            Assert.Equal("two", dictionary[new Key { Name = "k2" }]);
            Assert.True(dictionary.ContainsKey(new Key { Name = "k1" }));
            // Here the keys and values come back in the order they were added.
            Assert.Equal(new[] { k1, k2 }, dictionary.Keys);
            Assert.Equal(new[] { "one", "two" }, dictionary.Values);
            var copy = new KeyValuePair<Key, string>[3];
            dictionary.CopyTo(copy, 1);
            // CopyTo at index 1 leaves slot 0 at its default.
            Assert.Equal(new[] { default(KeyValuePair<Key, string>), new KeyValuePair<Key, string>(k1, "one"), new KeyValuePair<Key, string>(k2, "two") }, copy);

            Assert.True(dictionary.Remove(new Key { Name = "k2" }));
            Assert.Single(dictionary);
            Assert.False(dictionary.Remove(new Key { Name = "k2" }));
            // The pair form also needs the value to match: a distinct "one" string fails, while an
            // equal but distinct key with the same value succeeds below.
            Assert.False(dictionary.Remove(new KeyValuePair<Key, string>(k1, new string("one".ToCharArray()))));
            Assert.True(dictionary.Remove(new KeyValuePair<Key, string>(new Key { Name = "k1" }, "one")));
            Assert.Empty(dictionary);
            string value;
            Assert.False(dictionary.TryGetValue(k1, out value));
        }

        [Fact]
        public void MissingKeysThrow()
        {
            var dictionary = new WeakDictionary<Key, string>();
            var k1 = new Key { Name = "k1" };
            dictionary.Add(k1, "one");

            // A duplicate add and a read of a missing key both throw NotSupportedException.
            Assert.Throws<NotSupportedException>(() => dictionary.Add(new Key { Name = "k1" }, "again"));
            Assert.Throws<NotSupportedException>(() => dictionary[new Key { Name = "k2" }]);
            Assert.Throws<NullReferenceException>(() => dictionary.ContainsKey(null));
            // Keeps k1 reachable until here, so its entry cannot be collected while the test runs.
            GC.KeepAlive(k1);
        }

        [Fact]
        public void EntryGoesOnceItsKeyIsCollected()
        {
            var dictionary = new WeakDictionary<Key, string>();
            var count_before = 0;
            // Mono scans stacks conservatively, so the key lives only on a thread that has ended.
            var thread = new Thread(() =>
            {
                var key = new Key { Name = "gone" };
                dictionary.Add(key, "value");
                // The count is read while the key is still alive on that thread.
                count_before = dictionary.Count;
                GC.KeepAlive(key);
            });
            thread.Start();
            thread.Join();

            // Collect, run finalizers, then collect again so that objects released during
            // finalization are reclaimed too, before Cleanup removes entries whose keys have died.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
            dictionary.Cleanup();

            Assert.Equal(1, count_before);
            Assert.Empty(dictionary);
        }
    }
}
