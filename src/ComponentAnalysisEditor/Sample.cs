using System.Collections.Generic;

namespace ComponentAnalysisEditor
{
    /// <summary>
    /// One loaded sample file: its name and the data of each compound, looked up by compound id.
    /// </summary>
    public class Sample
    {
        public Sample(string name, List<CompoundData> data)
        {
            Name = name;
            Data = data;
        }

        public string Name { get; set; }

        public List<CompoundData> Data { get; set; }

        private Dictionary<int, CompoundData> DataMap { get; set; }

        /// <summary>
        /// Must be called after Data is set or changed.
        /// </summary>
        public void UpdateMap()
        {
            this.DataMap = new Dictionary<int, CompoundData>();
            foreach (var item in this.Data)
            {
                this.DataMap.Add(item.Compound.Id, item);
            }
        }

        /// <summary>
        /// An unknown id gives null.
        /// </summary>
        public CompoundData GetCompoundData(int id)
        {
            CompoundData data = null;
            this.DataMap?.TryGetValue(id, out data);
            return data;
        }
    }

    interface ISampleView
    {
        void AddSampleToList(Sample sample);
        void RemoveSmapleFromList(int index);
        void ClearSampleList();
    }

    interface ICompoundView
    {
        void AddCompoundToList(Compound compound);
        void AddRangeCompoundToList(Compound[] compounds);
        void RemoveCompoundFromList(int index);
        void ClearCompoundList();
        void UpdateCompoundListParam(List<CompoundData> data);
    }
}
