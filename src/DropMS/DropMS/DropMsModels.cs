/*
 * Models a sample as a named list of per-compound measurement records, each tied to a Compound
 * with a numeric id. Sample keeps a private dictionary from compound id to record for fast
 * lookups. UpdateMap builds that dictionary, so it must be called after Data is filled and again
 * after Data changes; otherwise GetCompoundData works on a stale or missing map.
 */
namespace DropMS
{
    using System.Collections.Generic;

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



        public void UpdateMap()
        {
            // Building a new dictionary each time drops entries for records removed from Data. If
            // two records share a compound id, Add throws and the map is left partly filled.
            this.DataMap = new Dictionary<int, CompoundData>();
            for (int i = 0; i < this.Data.Count; i++)
            {
                this.DataMap.Add(this.Data[i].Compound.Id, this.Data[i]);
            }
        }

        public CompoundData GetCompoundData(int id)
        {
            // Any failure returns null. This covers an id that is not in the map and a call made
            // before UpdateMap, while DataMap is still null.
            try
            {
                return this.DataMap[id];
            }
            catch
            {
                return null;
            }
        }
    }

    internal class SampleMetaData
    {
        public SampleMetaData()
        {
        }
    }
    public class Compound
    {
        public Compound(string name, int id)
        {
            Name = name;
            Id = id;
        }

        /// <summary>
        /// Name and Id can only be set by the constructor, so a compound's key in the map cannot
        /// change after UpdateMap.
        /// </summary>
        public string Name { get; private set; }
        public int Id { get; private set; }
    }

    public class CompoundData
    {
        /// <summary>
        /// Numbers start at 0 and strings start empty, except Ja, which starts at "0", and
        /// Chromato_line, which starts at 1. TimeMiddle and Hantei are not set here and keep their
        /// default of 0.
        /// </summary>
        public CompoundData(Compound conpound)
        {
            this.Compound = conpound;
            this.TimeFrom = 0;
            this.TimeTo = 0;
            this.Integral = 0;
            this.RT = 0;
            this.Maxvalue = 0;
            this.RT_From = 0;
            this.RT_To = 0;
            this.Peak_Width = 0;
            this.Baseline = 0;
            this.Alignment = 0;
            this.Alignmentt = 0;
            this.Comment = "";
            this.Comment2 = "";
            this.Ja = "0";
            this.Q1 = "";
            this.Q2 = "";
            this.Q3 = "";
            this.Chromato_color = "";
            this.Chromato_line = 1;
            this.Smoothing = 0;
            this.ISTD = "";
            this.Samplename = "";
        }

        public Compound Compound { get; private set; }
        public double TimeFrom { get; set; }
        public double TimeMiddle { get; set; }
        public double TimeTo { get; set; }
        public double Integral { get; set; }
        public double RT { get; set; }
        public double Maxvalue { get; set; }
        public double RT_From { get; set; }
        public double RT_To { get; set; }
        public double Peak_Width { get; set; }
        public double Baseline { get; set; }
        public int Hantei { get; set; }
        public string Comment { get; set; }
        public string Comment2 { get; set; }
        public string Ja { get; set; }
        public string Q1 { get; set; }
        public string Q2 { get; set; }
        public string Q3 { get; set; }
        public string Chromato_color { get; set; }
        public double Alignment { get; set; }
        public double Alignmentt { get; set; }
        public int Smoothing { get; set; }
        public int Chromato_line { get; set; }
        public string ISTD { get; set; }
        public string Samplename { get; set; }
    }
}
