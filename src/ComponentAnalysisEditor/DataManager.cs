/*
 * Keeps the application's loaded samples in one shared list, reached through Instance, which
 * creates the manager on first access.
 */
using System.Collections.Generic;

namespace ComponentAnalysisEditor
{
    class DataManager
    {
        private static DataManager instance;
        public static DataManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new DataManager ();
                }
                return instance;
            }
        }
        public List<Sample> Samples { get; private set; }

        private DataManager()
        {
            this.Samples = new List<Sample>();
        }

        public void AddSample(Sample sample)
        {
            this.Samples.Add(sample);
        }

        /// <summary>
        /// Removes only the first matching entry and does nothing if the sample is absent.
        /// </summary>
        public void RemoveSample(Sample sample)
        {
            this.Samples.Remove(sample);
        }

        /// <summary>
        /// An index outside the list throws ArgumentOutOfRangeException.
        /// </summary>
        public void RemoveSample(int index)
        {
            this.Samples.RemoveAt(index);
        }

        public void RemoveAllSamples()
        {
            Samples.Clear();
        }
    }
}
