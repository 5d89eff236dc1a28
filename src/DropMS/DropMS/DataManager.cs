/*
 * Keeps one shared, lazily created list of Sample objects that callers reach through Instance to
 * add entries, remove them by reference or position, or clear them all.
 */
using System.Collections.Generic;

namespace DropMS
{
    internal class DataManager
    {
        private static DataManager instance;

        public static DataManager Instance
        {
            get
            {
                // Built on first read, so every later caller gets the same list.
                if (instance == null)
                {
                    instance = new DataManager();
                }
                return instance;
            }
        }

        public List<Sample> Samples { get; private set; }

        private DataManager()
        {
            Samples = new List<Sample>();
        }

        public void AddSample(Sample sample)
        {
            Samples.Add(sample);
        }

        public void RemoveSample(Sample sample)
        {
            // Removes only the first equal entry and does nothing if none matches.
            Samples.Remove(sample);
        }

        public void RemoveSample(int index)
        {
            // The index must be from 0 to Count minus 1.
            Samples.RemoveAt(index);
        }

        public void RemoveAllSamples()
        {
            Samples.Clear();
        }
    }
}
