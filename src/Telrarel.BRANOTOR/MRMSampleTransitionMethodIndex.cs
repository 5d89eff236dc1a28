/*
 * A transition index that also records a method string for each entry, kept in a list parallel to
 * the inherited entry list.
 */
using System.Collections.Generic;
using Telrarel.BRANOTOR;

namespace Telrarel.BRANOTOR
{
    public class MRMSampleTransitionMethodIndex : MRMSampleTransitionIndex
    {
        private List<string> methods;

        public MRMSampleTransitionMethodIndex()
        {
            this.SetReady(false);
            this.methods = new List<string>();
        }

        public new List<MRMSampleTransitionMethodElem> ListAll
        {
            get
            {
                this.checkReady();
                List<MRMSampleTransitionMethodElem> methodElemList = new List<MRMSampleTransitionMethodElem>();
                // Builds fresh method elements on each read, pairing list[index] with
                // methods[index]. This holds only while every entry comes through
                // AddMethodTransition, which appends to both lists in the same order.
                for (int index = 0; index < this.list.Count; ++index)
                    methodElemList.Add(new MRMSampleTransitionMethodElem(this.list[index].MesNo, this.list[index].FuncNo, this.list[index].SampleName, this.list[index].Q1mass, this.list[index].Q3mass, this.list[index].CompoundID, this.methods[index]));
                return methodElemList;
            }
        }

        internal void AddMethodTransition(int mesNo, int funcNo, string note, string desc, string method)
        {
            this.AddTransition(mesNo, funcNo, note, desc);
            this.methods.Add(method);
        }
    }
}
