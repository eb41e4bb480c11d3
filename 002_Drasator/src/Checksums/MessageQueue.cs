/*
 * Holds string arrays in arrival order behind one lock object, so threads can append at the end,
 * take from the front, or drop entries by position or by the value in their first element.
 */
using System.Collections.Generic;
using Drasator;

namespace Checksums
{
    class MessageQueue
    {
        private readonly List<string[]> entries = new List<string[]>();
        private readonly object lockEntries = new object();

        public void Enqueue(string[] entry)
        {
            lock(lockEntries)
                entries.Add(entry);
        }

        public void RemoveEntry(int Id)
        {
            lock (lockEntries)
            {
                entries.RemoveAt(Id);
            }
        }
        
        public void ProcessAll()
        {
            lock (lockEntries)
            {
                foreach (var item in entries)
                {
                    foreach (string t in item)
                    {
                    }
                }
            }
        }

        public string[] Dequeue()
        {
            lock (lockEntries)
            {
                // With no entries, index 0 throws ArgumentOutOfRangeException and the list stays
                // unchanged.
                string[] entry = entries[0];
                entries.RemoveAt(0);
                return entry;
            }
        }

        public int Count()
        {
            return entries.Count;
        }

        public void RemoveByKey(string id)
        {
            lock (lockEntries)
            {
                // Compares each entry's first element with id by ordinal string equality and drops
                // every match, not just the first.
                entries.RemoveAll(r => r[0] == id);
            }
        }
    }         
}
