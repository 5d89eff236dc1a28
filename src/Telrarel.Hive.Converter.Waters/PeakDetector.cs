/*
 * Finds peaks in a spectrum given as parallel m/z and intensity lists, using smoothing at several
 * kernel widths. Analyze runs a fixed sequence: merge points with near-equal m/z, derive each
 * point's local spacing and per-width neighbour counts, convolve intensities at ten candidate
 * widths at every point and every midpoint, keep local maxima whose response clears a blockwise
 * noise level by alphaMax, then turn each one into a single m/z and intensity. The steps share
 * only the constructor settings and the arrays Analyze allocates and passes along, so each step
 * relies on the earlier ones having filled them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telrarel.ALROLIA.Common;

/// <summary>
/// The ten candidate widths, in units of local spacing, run evenly from 1.0 to 7.0 in steps of 6/9:
/// 1.0, 1.667, 2.333 … 7.0. tolerance is an m/z distance used both to merge nearby maxima and to
/// prune close outputs, and loopMax caps the peak count when it is positive.
/// </summary>
internal sealed class PeakDetector:IResultAnalyzer{private double alphaMax;private int loopMax;private double tolerance;private bool outputModel;private int estimatedCanonicalPeakWidthCount;private IList<double> estimatedCanonicalPeakWidths;internal PeakDetector(double alphaMax,int loopMax,double tolerance,bool outputModel=false){this.alphaMax=alphaMax;this.loopMax=loopMax;this.tolerance=tolerance;this.outputModel=outputModel;this.estimatedCanonicalPeakWidthCount=10;double num=1.0;double num2=(7.0-num)/(double)(estimatedCanonicalPeakWidthCount-1);this.estimatedCanonicalPeakWidths=new double[estimatedCanonicalPeakWidthCount];for(int i=0;i<estimatedCanonicalPeakWidthCount;i++){this.estimatedCanonicalPeakWidths[i]=num+(double)i*num2;}}
/// <summary>
/// Calls the full overload with a throwaway peaks reference; that overload sets peaks to null and
/// does not fill it.
/// </summary>
public void Analyze(IList<double> mzArray,IList<double> intensityArray,out IList<double> mzArraySmoothed,out IList<double> intensityArraySmoothed){IList<Peak> list=null;this.Analyze(mzArray,intensityArray,out mzArraySmoothed,out intensityArraySmoothed,ref list);}
/// <summary>
/// Outputs stay null when there are fewer than three points, before or after merging ties;
/// otherwise they become new lists sorted by m/z.
/// </summary>
public void Analyze(IList<double> mzArray,IList<double> intensityArray,out IList<double> mzArraySmoothed,out IList<double> intensityArraySmoothed,ref IList<Peak> peaks){// Input
int num=(mzArray?.Count??0);// Output
mzArraySmoothed=null;intensityArraySmoothed=null;peaks=null;if(num<=2){return;}
// A null intensityArray with more than two m/z values counts as a length mismatch and throws; a
// null mzArray has already returned above.
if(mzArray?.Count!=intensityArray?.Count){throw new RawDataAccessException(MessageStore.ALROLIA501010,null,null,new ArgumentException(ResourceLoader.GetString(1856651160)));}
this.RemoveMzTies(mzArray,intensityArray,out var mzArrayCompact,out var intensityArrayCompact);int count=mzArrayCompact.Count;
// Merging can shrink the data below three points, e.g. three m/z values within 1e-6 of each other
// become one.
if(count<=2){return;}
// Responses live on a grid of 2*count-1 slots: slot 2k is point k and slot 2k+1 is the midpoint
// between points k and k+1, so 5 points give 9 slots. array3 receives each point's mean spacing,
// and array4 the left and right neighbour counts per width.
var numberOfMzPeaks=2*count-1;var array=Enumerable.Range(0,estimatedCanonicalPeakWidthCount).Select((int i)=> new double[numberOfMzPeaks]).ToArray();var array3=new double[count];var array4=Enumerable.Range(0,2).Select((int i)=> Enumerable.Range(0,estimatedCanonicalPeakWidthCount).Select((int j)=> new int[count]).ToArray()).ToArray();
// Weight
this.ComputeWeightAndKernel(mzArrayCompact,intensityArrayCompact,array4,array3);
// Compute smoothing parameters
this.ComputeOptimalSmoothingParameters(mzArrayCompact,intensityArrayCompact,array4,array3,array);
// Determine the number of shoulder peaks
this.DetermineNumberOfShoulderPeaks(array,mzArrayCompact,out var mzIndiceArray,out var modelValueArray);
// Data output
mzArraySmoothed=new List<double>();intensityArraySmoothed=new List<double>();this.FinalOutput(mzArrayCompact,intensityArrayCompact,mzIndiceArray,array3,mzArraySmoothed,intensityArraySmoothed,modelValueArray);}
/// <summary>
/// Sorts indices by m/z and groups consecutive points: a point joins the current group while it is
/// less than 1e-6 above the group's anchor m/z, otherwise it becomes the new anchor. Each group
/// yields its first member's m/z and the sum of its intensities, e.g. 100.0 (5) and 100.0000004 (3)
/// give one point 100.0 with intensity 8.
/// </summary>
private void RemoveMzTies(IList<double> mzArray,IList<double> intensityArray,out List<double> mzArrayCompact,out List<double> intensityArrayCompact){var array=new int[mzArray.Count];for(int i=0;i<mzArray.Count;i++){array[i]=i;}
Array.Sort(array,(int a,int b)=>mzArray[a].CompareTo(mzArray[b]));double num=mzArray[0];var dictionary=new Dictionary<double,List<int>>();for(int j=0;j<array.Length;j++){int num2=array[j];if(1e-06<=mzArray[num2]-num){num=mzArray[num2];}
if(dictionary.TryGetValue(num,out var value)){value.Add(num2);continue;}
dictionary.Add(num,new List<int>{num2});}
var array2=new double[dictionary.Count];var array3=new double[dictionary.Count];int num3=0;foreach(KeyValuePair<double,List<int>> item in dictionary){array2[num3]=mzArray[item.Value[0]];for(int k=0;k<item.Value.Count;k++){array3[num3]+=intensityArray[item.Value[k]];}
num3++;}
mzArrayCompact=array2.ToList();intensityArrayCompact=array3.ToList();}
/// <summary>
/// Spacing to the predecessor is measured only where either of the two intensities is nonzero; a
/// pair of zero intensities reuses the last measured spacing, and the two end entries copy their
/// neighbours. Non-increasing m/z or a spacing above 10 throws.
/// </summary>
private void ComputeWeightAndKernel(IList<double> mzArrayCompact,IList<double> intensityArrayCompact,int[][][] bias,double[] weight){int num=mzArrayCompact.Count;double[] array=new double[num];int index3;int item;int item2;int num2;int num3;int num4;double lastInterval=0.0;for(index3=1;index3<num-1;index3++){if(intensityArrayCompact[index3]!=0.0||intensityArrayCompact[index3-1]!=0.0){array[index3]=mzArrayCompact[index3]-mzArrayCompact[index3-1];if(array[index3]<=0.0){throw new RawDataAccessException(MessageStore.ALROLIA501011,null,null,new InvalidOperationException(ResourceLoader.GetString(1856650947)));}
if(10.0<array[index3]){throw new RawDataAccessException(MessageStore.ALROLIA501012,null,null,new InvalidOperationException(ResourceLoader.GetString(1856650854)));}
lastInterval=array[index3];}
else{array[index3]=lastInterval;}}
// The averaging window is 10 points, or num/2 for shorter data, rounded down to even; item2 is its
// half-width, e.g. 7 points give item 3 and so item2 1.
array[0]=array[1];array[num-1]=array[num-2];item=10;if(item>num){item=num/2;}
item2=item/2;item=2*item2;
// Compute the weights and kernel extents
for(index3=1;index3<num-1;index3++){int num5=estimatedCanonicalPeakWidthCount;
// Reduce tne number of estimated peaks
if(intensityArrayCompact[index3]<0.75*intensityArrayCompact[index3-1]||intensityArrayCompact[index3]<0.75*intensityArrayCompact[index3+1]){num5=1;}
// weight is the mean of the spacings from index3-item2 up to, but not including, index3+item2,
// clipped to the data, e.g. item2 5 at index 3 averages spacings 0 to 7 over 8 intervals. The
// weights of the first and last points are never set.
num2=index3-item2;if(num2<0){num2=0;}
num3=index3+item2;if(num3>num-1){num3=num-1;}
int num7=num3-num2;double num9=0.0;for(num4=num2;num4<num3;num4++){num9+=array[num4];}
weight[index3]=num9/num7;
// For the different number of shoulder peaks
for(item=0;item<num5;item++){double num10=weight[index3]*estimatedCanonicalPeakWidths[item]*3.0;int num11=0;int num12=index3;while(--num12>=0){if(mzArrayCompact[index3]-mzArrayCompact[num12]>num10){break;}
num11++;}
int num13=0;num12=index3;while(++num12<num){if(mzArrayCompact[num12]-mzArrayCompact[index3]>num10){break;}
num13++;}
// bias[0] holds the left count and bias[1] the right count of neighbours within 3 × width ×
// weight, e.g. weight 0.01 with width 7.0 reaches 0.21 in m/z. A point below 75% of either
// neighbour gets counts only for width 0.
bias[0][item][index3]=num11;bias[1][item][index3]=num13;}}}
/// <summary>
/// Copies the compacted data into arrays padded with 500 zero entries on each side, so point j sits
/// at j+500.
/// </summary>
private void ComputeOptimalSmoothingParameters(IList<double> mzArrayCompact,IList<double> intensityArrayCompact,int[][][] biasArray,double[] weightArray,double[][] widths){int num=mzArrayCompact.Count;int num2=500;double[] array=new double[num+2*num2];double[] array2=new double[num+2*num2];for(int k=num2;k<num+num2;k++){array[k]=mzArrayCompact[k-num2];array2[k]=intensityArrayCompact[k-num2];}
// Slots start at 2 because point 0 and its midpoint get no response, and each interior point j
// fills slots 2j and 2j+1. For widths above 0, a point below 75% of a neighbour skips both slots,
// matching the width-0-only counts from ComputeWeightAndKernel.
for(int i=0;i<estimatedCanonicalPeakWidthCount;i++){double num3=estimatedCanonicalPeakWidths[i];int num4=2;for(int j=1;j<num-1;j++){if(0<i){if(intensityArrayCompact[j]<0.75*intensityArrayCompact[j-1]||intensityArrayCompact[j]<0.75*intensityArrayCompact[j+1]){num4+=2;continue;}}
// The bandwidth h is weight × width; num9 = 2/(√(3h)·π^¼) is the Mexican-hat normalisation, and
// num10 is h². The num5+num6+1 weights from Statistics.ComputeWeights are multiplied by the
// matching intensities and summed into the point's slot.
int num5=biasArray[0][i][j];int num6=biasArray[1][i][j];int num7=j+num2;double num8=(double)weightArray[j]*num3;double num9=2.0/(Math.Sqrt(3.0*num8)*Math.Sqrt(Math.Sqrt(Math.PI)));double num10=num8*num8;Statistics.ComputeWeights(array,num7,num5,num6,num9,num10,array[num7],out IList<double> array3);int index=num7-num5;for(int l=0;l<num5+num6+1;l++){widths[i][num4]+=array3[l]*array2[index+l];}
num4++;
// For position of the both edges of the peak bin.
if(j==num-1){break;}
// The same window and bandwidth are evaluated at the midpoint toward the next point, filling the
// odd slot.
double fittingMzValue=((array[num7]+array[num7+1])/2.0);Statistics.ComputeWeights(array,num7,num5,num6,num9,num10,fittingMzValue,out array3);for(int m=0;m<num5+num6+1;m++){widths[i][num4]+=array3[m]*array2[index+m];}
num4++;}}}
private void DetermineNumberOfShoulderPeaks(double[][] widthStrengths,IList<double> mzArrayCompact,out IList<PeakIndex> mzIndiceArray,out IList<double> modelValueArray){mzIndiceArray=new List<PeakIndex>();modelValueArray=new List<double>();
// For each slot, array records the width with the largest positive response; a slot with no
// positive response keeps width 0.
int num=widthStrengths[0].Length;int[] array=new int[num];for(int i=0;i<num;i++){double num2=0.0;for(int j=0;j<estimatedCanonicalPeakWidthCount;j++){if(num2<widthStrengths[j][i]){num2=widthStrengths[j][i];array[i]=j;}}}
double num3=95.0;int num4=300;if(num4>num){num4=num/2;}
// Noise is estimated per block of 300 slots, or num/2 rounded to even for short data. The last
// block runs to the end, e.g. 1001 slots give blocks 0-299, 300-599, 600-899 and 900-1000.
int num5=num4/2;num4=2*num5;int num6=num/num4+1;double[] array2=new double[num6];for(int k=0;k<num6;k++){int num7=k*num4;int num8=num7+num4;if(k==num6-1){num8=num;}
// Each block's level is the 95th percentile of its width-0 responses, floored at 1.0 so the ratio
// below never divides by less than one.
int num9=num8-num7;List<double> list=new List<double>(widthStrengths[0].Skip(num7).Take(num9));list.Sort();double num10=Statistics.Percentile(num3,list,num9);if(num10<1.0){num10=1.0;}
array2[k]=num10;}
// array3 holds Statistics.Median(mzArrayCompact, slot) for every slot and is the axis searched by
// LowerBoundIndex and UpperBoundIndex.
var array3=new List<double>(num);for(int l=0;l<num;l++){array3.Add(Statistics.Median(mzArrayCompact,l));}
// A slot is a candidate only if its best response is at least that of the two slots on each side,
// so slots 0 and 1 and the last two are never candidates.
for(int m=2;m<num-2;m++){double num11=widthStrengths[array[m]][m];if(num11<widthStrengths[array[m-1]][m-1]||num11<widthStrengths[array[m-2]][m-2]||num11<widthStrengths[array[m+1]][m+1]||num11<widthStrengths[array[m+2]][m+2]){continue;}
// Within ±tolerance of the candidate, the slot with the strongest best response becomes the peak,
// so nearby candidates can resolve to the same slot.
double num12=Statistics.Median(mzArrayCompact,m);double num13=num12-tolerance;double num14=num12+tolerance;int num15=Statistics.LowerBoundIndex(array3,num13);int num16=Statistics.UpperBoundIndex(array3,num14);int num17=0;double num18=0.0;for(int n=num15;n<=num16;n++){int num19=array[n];if(widthStrengths[num19][n]>num18){num18=widthStrengths[num19][n];num17=n;}}
// The block index is clamped because the last block can be longer than num4. The ratio is the
// peak's response over its block's noise level, and candidates below alphaMax are dropped.
int num20=num17/num4;if(num6-1<num20){num20=num6-1;}
double item=num18/array2[num20];if(item<alphaMax){continue;}
// A peak more than tolerance above the last kept one is appended; a closer one replaces the last
// only if it is stronger, and otherwise it is discarded.
int count2=modelValueArray.Count;if(0<count2){double num21=Statistics.Median(mzArrayCompact,num17);double num22=Statistics.Median(mzArrayCompact,mzIndiceArray[count2-1].PositionIndex);double num23=num21-num22;double num24=widthStrengths[mzIndiceArray[count2-1].ScaleIndex][mzIndiceArray[count2-1].PositionIndex];if(tolerance<num23){mzIndiceArray.Add(new PeakIndex{PositionIndex=num17,ScaleIndex=array[num17]});modelValueArray.Add(item);}
else if(num18>num24){mzIndiceArray.RemoveAt(mzIndiceArray.Count-1);modelValueArray.RemoveAt(modelValueArray.Count-1);mzIndiceArray.Add(new PeakIndex{PositionIndex=num17,ScaleIndex=array[num17]});modelValueArray.Add(item);}
continue;}
mzIndiceArray.Add(new PeakIndex{PositionIndex=num17,ScaleIndex=array[num17]});modelValueArray.Add(item);}}
/// <summary>
/// A peak's half-width is its width times the spacing weight of point PositionIndex/2, e.g. slot 7
/// uses point 3; its output comes from the points within that m/z range.
/// </summary>
private void FinalOutput(List<double> mzArrayCompact,List<double> intensityArrayCompact,IList<PeakIndex> mzIndiceArray,double[] weightArray,IList<double> mzArraySmoothed,IList<double> intensityArraySmoothed,IList<double> modelValueArray){if(mzIndiceArray.Count==0){return;}
// With outputModel, m/z is the intensity-weighted mean over the range; otherwise it is the m/z of
// the highest point, the later one on ties. Either way, the intensity is the range maximum.
int index;int num;double num2;double num3;double num5;int num4;int num6;double actualObjectValue;for(index=0;index<mzIndiceArray.Count;index++){actualObjectValue=Statistics.Median(mzArrayCompact,mzIndiceArray[index].PositionIndex);int num8=mzIndiceArray[index].ScaleIndex;double aliquotMz=estimatedCanonicalPeakWidths[num8]*weightArray[mzIndiceArray[index].PositionIndex/2];num4=Statistics.LowerBoundIndex(mzArrayCompact,actualObjectValue-aliquotMz);num6=Statistics.UpperBoundIndex(mzArrayCompact,actualObjectValue+aliquotMz);num2=0.0;num5=0.0;num3=0.0;double mzValue=0.0;if(outputModel){for(int i=num4;i<=num6;i++){num5+=intensityArrayCompact[i];num3+=intensityArrayCompact[i]*mzArrayCompact[i];if(intensityArrayCompact[i]>=num2){num2=intensityArrayCompact[i];}}
mzValue=num3/num5;}
else{for(int j=num4;j<=num6;j++){if(intensityArrayCompact[j]>=num2){num2=intensityArrayCompact[j];mzValue=mzArrayCompact[j];}}}
// A peak whose m/z equals the previous one is skipped, and its index and model entries are dropped
// with it so all lists stay aligned.
if(mzArraySmoothed.Count==0||mzValue!=mzArraySmoothed.Last()){mzArraySmoothed.Add(mzValue);intensityArraySmoothed.Add(num2);}else{mzIndiceArray.RemoveAt(index);modelValueArray.RemoveAt(index);index--;}}
// Index 0 is never removed, and removal indexes mzIndiceArray by output position, which matches
// because skipped peaks were dropped above.
for(index=mzArraySmoothed.Count-1;index>0;index--){if(intensityArraySmoothed[index]<2.0&&mzIndiceArray[index].ScaleIndex<1){mzArraySmoothed.RemoveAt(index);intensityArraySmoothed.RemoveAt(index);modelValueArray.RemoveAt(index);}}
// Outputs are reordered by m/z inside the caller's lists; modelValueArray is rebound to a new list
// in the same order, so later removals stay aligned.
var list=(from i in Enumerable.Range(0,mzArraySmoothed.Count)
orderby mzArraySmoothed[i]
select i).ToList();var sortedMz=(from i in list
select mzArraySmoothed[i]).ToList();var sortedIntensity=(from i in list
select intensityArraySmoothed[i]).ToList();modelValueArray=(from i in list
select modelValueArray[i]).ToList();mzArraySmoothed.Clear();intensityArraySmoothed.Clear();for(int n=0;n<sortedMz.Count;n++){mzArraySmoothed.Add(sortedMz[n]);intensityArraySmoothed.Add(sortedIntensity[n]);}
// Of two adjacent outputs closer than tolerance, the more intense one is kept, or the lower m/z on
// ties, e.g. 100.000 (50) and 100.005 (80) with tolerance 0.01 keep 100.005.
for(int k=mzArraySmoothed.Count-1;k>0;k--){if(mzArraySmoothed[k]-mzArraySmoothed[k-1]<tolerance){num=((!(intensityArraySmoothed[k]>intensityArraySmoothed[k-1]))?k:(k-1));mzArraySmoothed.RemoveAt(num);intensityArraySmoothed.RemoveAt(num);modelValueArray.RemoveAt(num);}}
// The threshold is the 100·(1 − loopMax/count) percentile of the ratios, e.g. 200 peaks with
// loopMax 50 give the 75th. Ratios strictly below it are removed from the end backward so indices
// stay valid, and ties can leave more than loopMax.
if(loopMax>0&&modelValueArray.Count>loopMax){double percent=100.0*(1.0-(double)loopMax/(double)modelValueArray.Count);var numbers=modelValueArray.ToList();numbers.Sort();double minimumModelVal=Statistics.Percentile(percent,numbers,numbers.Count);modelValueArray.Select((double v,int i)=> new Pair<int,bool>(i,v<minimumModelVal)).Where((Pair<int,bool> p)=> p.GetSecond()).Select((Pair<int,bool> p)=> p.GetFirst()).Reverse().ToList().ForEach(delegate(int v){mzArraySmoothed.RemoveAt(v);intensityArraySmoothed.RemoveAt(v);modelValueArray.RemoveAt(v);});}}
/// <summary>
/// PositionIndex is a slot on the point-and-midpoint grid; ScaleIndex indexes
/// estimatedCanonicalPeakWidths.
/// </summary>
private struct PeakIndex{internal int PositionIndex;internal int ScaleIndex;}}
