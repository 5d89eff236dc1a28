/*
 * Console test of ValueRange. It builds ranges of several element types, mixes types in Equals
 * calls, builds a range from random integers, adds ranges together, and applies a sequence of
 * Update calls. Each step prints through TestEq under its label.
 */
namespace Zenronex.Abf.V2
{
    using System;
    using System.Linq;

    /// <summary>
    /// Test <c> ValueRange </c> member functions.
    /// </summary>
    public static class TestValueRange
    {
        public static void RunTest()
        {
            var range1 = new ValueRange<int>(1);
            var range2 = new ValueRange<uint>(1);

            range1.TestEq("Open silent");
            range2.TestEq("Open silent");

            Console.WriteLine("Equals: {0}", range2.Equals(range1));
            Console.WriteLine("Equals: {0}", range1.Equals(range2));
            // int.Equals(object) boxes 1u as a uint, and a value of a different type is never
            // equal, so this prints False.
            Console.WriteLine("Equals: {0}", 1.Equals(1u));
            var range3 = new ValueRange<double>(6.38, 3.23);
            range3.TestEq("Equals 2");

            int[] values;
            ValueRange<int> range0;
            {
                // The fixed seed 1000 draws the same five values from [-100, 100) on every run.
                var rand = new Random(1000);
                values = new int[5];
                for (var i = 0; i < 5; i++)
                {
                    values[i] = rand.Next(-100, 100);
                    Console.Write(" " + values[i]);
                }
                Console.WriteLine();
            }

            range0 = new ValueRange<int>(values);
            range0.TestEq("Open silent 2");

            (range1 + range0).TestEq("Add to origin 0");


            var range1c = new ValueRange<int>(range1);
            range1c.TestEq("Do copy (from copy constructor)");

            range1c.Update(5);
            range1c.TestEq("Add 5");

            range1c.Update(-10, 10);
            range1c.TestEq("Add 4");
            
            range1c.Update(100, -200);
            range1c.TestEq("Add 3");
 
            // Rebuilt from range1 so that Update(range0) starts from range1's state and not from
            // the earlier updates.
            range1c = new ValueRange<int>(range1);
            range1c.Update(range0);
            range1c.TestEq("Add 2");
        }


    }
}
