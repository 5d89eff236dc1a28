/*
 * Takes two double lists and returns two new lists through out parameters; one overload also
 * updates a Peak list passed by ref.
 */
using System.Collections.Generic;

internal interface IResultAnalyzer
{
    void Analyze(IList<double> p0, IList<double> p1, out IList<double> p2, out IList<double> p3, ref IList<Peak> p4);

    void Analyze(IList<double> p0, IList<double> p1, out IList<double> p2, out IList<double> p3);
}
