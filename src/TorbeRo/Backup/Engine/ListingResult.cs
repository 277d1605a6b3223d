/*
 * Collects the entries of one storage listing in a key-indexed collection. Callers fill it with
 * Add and read it by key or by enumeration.
 */
using System;
using System.Collections.Generic;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// Entries of a storage listing by key.
    /// </summary>
    public class ListingResult
    {
        public ListingResult()
        {
            Items = new EntryCollection();
        }

        public EntryCollection Items { get; private set; }

        /// <summary>
        /// Entries by key; a missing key reads as null.
        /// </summary>
        public class EntryCollection : IEnumerable<ListingEntry>
        {
            /// <summary>
            /// The ordinal comparer matches keys case-sensitively, so a/B and a/b are two separate
            /// entries.
            /// </summary>
            private readonly Dictionary<string, ListingEntry> entries = new Dictionary<string, ListingEntry>(StringComparer.Ordinal);

            public ListingEntry this[string key]
            {
                get
                {
                    ListingEntry entry;
                    // The null check returns null for a null key instead of the
                    // ArgumentNullException that TryGetValue would throw.
                    return key != null && entries.TryGetValue(key, out entry) ? entry : null;
                }
            }

            public int Count
            {
                get { return entries.Count; }
            }

            public void Add(ListingEntry entry)
            {
                // Assigning through the indexer means a second entry with the same key replaces
                // the first, and Count does not grow.
                entries[entry.Key] = entry;
            }

            public IEnumerator<ListingEntry> GetEnumerator()
            {
                return entries.Values.GetEnumerator();
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }
        }
    }
}
