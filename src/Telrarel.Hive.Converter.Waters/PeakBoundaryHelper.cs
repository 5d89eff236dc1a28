/*
 * Inserts zero-intensity points just outside each run of positive intensities, working on copies
 * of an x/y series, so that windowed peak scans see zero neighbours at the edges of a peak. A
 * backward pass pads after each run and a forward pass pads before it, adding up to pointWidth
 * points each time and predicting every new x from the local spacing and how that spacing is
 * changing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telrarel.ALROLIA.Common;

internal sealed class PeakBoundaryHelper
{
    internal static void ExpandPeakBoundaries(IList<double> inX, IList<double> inY, out IList<double> outX, out IList<double> outY, int pointWidth)
    {
        if (inX.Count != inY.Count)
        {
            throw new RawDataAccessException(MessageStore.ALROLIA501014, null, null, new ArgumentException(ResourceLoader.GetString(1856650709)), ResourceLoader.GetString(1856650603), ResourceLoader.GetString(1856651048), 649);
        }

        outX = inX.ToList();
        outY = inY.ToList();

        //強度が0以外の個所の前後に座標を足す
        bool previous = false;

        //右側
        for (int ii = inY.Count - 1; ii >= 0; ii--)
        {
            // Walking backwards, previous holds the state of the next point, so this fires at the
            // last positive point of a run; insertions land to the right of ii and leave lower
            // indices valid.
            bool current = outY[ii] > 0;
            if (current && !previous)
            {
                double ct = ii < 1 ? outX[ii + 1] - outX[ii] : outX[ii] - outX[ii - 1];
                // slope is how much the spacing changed over the last step, so growth extrapolates
                // uneven spacing; it is zero near the start of the series or beside a zero point.
                double slope = ii < 2 || outY[ii - 1] == 0 ? 0 : ct - (outX[ii - 1] - outX[ii - 2]);
                double growth = 0;
                for (int id = 1; id <= pointWidth; id++)
                {
                    growth += slope;
                    double rc = outX[ii + id - 1] + ct + growth;
                    bool atEnd = ii + id >= outY.Count;
                    double rd = atEnd ? 0 : outX[ii + id] - rc;
                    // An existing point within ct of the prediction is kept, and one more than ct
                    // before the prediction stops the padding; a wider gap, or the end of the
                    // list, gets a zero point inserted. For x 0,1,2,3,10 with y 0,0,5,0,0 and
                    // pointWidth 2: ct is 1, x 3 already matches, and x 4 is inserted.
                    if (rd < -ct)
                    {
                        break;
                    }
                    if (atEnd || rd > ct)
                    {
                        outX.Insert(ii + id, rc);
                        outY.Insert(ii + id, 0);
                    }
                }
            }
            previous = current;
        }

        previous = false;

        //左側
        for (int ii = 0, count = outY.Count; ii < count; ii++, count = outY.Count)
        {
            bool current = outY[ii] > 0;
            if (current && !previous)
            {
                double ct = ii == count - 1 ? outX[ii] - outX[ii - 1] : outX[ii + 1] - outX[ii];
                double slope = ii == count - 2 || outY[ii + 1] == 0 ? 0 : outX[ii + 2] - outX[ii + 1] - ct;
                double growth = 0;
                for (int id = 1; id <= pointWidth; id++)
                {
                    growth += slope;
                    double lc = outX[ii - id + 1] - ct - growth;
                    bool atStart = ii - id < 0;
                    double ld = atStart ? 0 : outX[ii - id] - lc;
                    if (ld > ct)
                    {
                        break;
                    }
                    if (atStart || ld <= -ct)
                    {
                        outX.Insert(ii - id + 1, lc);
                        outY.Insert(ii - id + 1, 0);
                        // Keeps ii on the same positive point, which the insertion shifted one
                        // place to the right.
                        ii++;
                    }
                }
            }
            previous = current;
        }
    }
}
