/*
 * Tests three rules with no game running: whether two wall segments intersect, how a map entity's
 * numbers parse under a culture whose decimal separator is a comma, and how the screen manager
 * keeps input from screens below one that stops it. Each test builds its own objects, and the
 * culture test puts the process culture back in a finally block.
 */
using System.Collections.Generic;
using System.Globalization;
using Microsoft.Xna.Framework;
using Lanralin.Content;
using Lanralin.Engine;
using Lanralin.Game;
using Xunit;

namespace Lanralin.Tests
{
    /// <summary>Rules the game and its maps rest on that need neither a window nor content.</summary>
    public class RuleTests
    {
        private static bool Intersects(float ax1, float ay1, float ax2, float ay2, float bx1, float by1, float bx2, float by2)
        {
            // Positron.Intersects takes its points by reference, so the wrapper turns eight plain
            // numbers into four local vectors.
            Vector2 a1 = new Vector2(ax1, ay1), a2 = new Vector2(ax2, ay2), b1 = new Vector2(bx1, by1), b2 = new Vector2(bx2, by2);
            return Positron.Intersects(ref a1, ref a2, ref b1, ref b2);
        }

        [Fact]
        public void SegmentsCrossOnlyWithinBothOfThem()
        {
            // A bike's diagonal across a wall segment, either way round.
            Assert.True(Intersects(0, 0, 10, 10, 0, 10, 10, 0));
            Assert.True(Intersects(0, 10, 10, 0, 0, 0, 10, 10));
            // Meeting at an end counts.
            Assert.True(Intersects(0, 0, 10, 0, 10, -5, 10, 5));
            // The lines cross, the segments do not.
            Assert.False(Intersects(0, 0, 4, 4, 0, 10, 10, 0));
            // The second segment lies on x + y = 20 and meets the line y = x at (10, 10). That
            // point is not on the second segment, whose x only runs from 12 to 20.
            Assert.False(Intersects(0, 0, 10, 10, 20, 0, 12, 8));
            // Parallel segments, apart or on one line, never cross.
            Assert.False(Intersects(0, 0, 10, 0, 0, 1, 10, 1));
            Assert.False(Intersects(0, 0, 10, 0, 5, 0, 15, 0));
        }

        [Fact]
        public void AMapEntityReadsItsNumbersWithAPointInEveryCulture()
        {
            CultureInfo before = CultureInfo.CurrentCulture;
            // The invariant culture is cloned because it is read-only. With "," as the decimal
            // separator and "." for groups, a parse that follows the current culture would read
            // "10.5" as 105.
            CultureInfo comma = (CultureInfo)CultureInfo.InvariantCulture.Clone();
            comma.NumberFormat.NumberDecimalSeparator = ",";
            comma.NumberFormat.NumberGroupSeparator = ".";
            BspEntity light = new BspEntity();
            light.data.Add("origin", "10.5 -2.25 22");
            light.data.Add("intensity", "60.5");
            light.data.Add("angle", "37.5");
            try
            {
                CultureInfo.CurrentCulture = comma;
                Assert.Equal(new Vector3(10.5f, -2.25f, 22), light.GetOrigin());
                Assert.Equal(60.5f, light.GetIntensity());
                Assert.Equal(37.5f, light.GetAngle());
            }
            finally
            {
                // Restoring the culture keeps the comma culture from leaking into other tests on
                // this thread.
                CultureInfo.CurrentCulture = before;
            }
        }

        private class Screen : bxScreen
        {
            /// <summary>
            /// Counts calls to Input, so the test can see which screens were given input.
            /// </summary>
            public int Inputs;

            public Screen(bool stopInput) : base(true)
            {
                this.stopInput = stopInput;
            }

            public override void Input()
            {
                Inputs++;
            }
        }

        [Fact]
        public void AnActiveScreenThatStopsInputWithholdsItFromTheScreensBelow()
        {
            bxScreenManager manager = new bxScreenManager();
            Screen below = new Screen(false), console = new Screen(true), above = new Screen(false);
            manager.Add(below, 15);
            manager.Add(console, Levels.Above + 1);
            manager.Add(above, Levels.Above + 2);

            // A single update is enough: the console, which stops input, keeps it from screen 15
            // below it, while the screen drawn above the console still gets it.
            manager.Update();

            Assert.Equal(0, below.Inputs);
            Assert.Equal(1, console.Inputs);
            Assert.Equal(1, above.Inputs);
        }
    }
}
