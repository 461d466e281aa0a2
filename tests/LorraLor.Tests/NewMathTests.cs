/*
 * xUnit tests for NewMath, run against a settings object for a 708 by 398 mm sensor frame shown on
 * a 1920 by 1080 pixel screen. Arrival counts are built from a known shot position, and the tests
 * check the hit NewMath finds in mm, its scaling to pixels, and the offsets and sensor speeds
 * picked by temperature, screen size, subType and hit band. SetSetting must come before the figure
 * methods, or the point stays at zero.
 */
using Newtonsoft.Json.Linq;
using System;
using Xunit;

namespace LorraLor
{
    public class NewMathTests
    {
        // 32-inch 16:9 screen, sensor frame the same size, counts in microseconds
        private const double W = 708, H = 398, Px = 1920, Py = 1080;

        /// <summary>
        /// Screen and sensor frame are the same size, so one mm is Px/W pixels across and Py/H
        /// pixels down, and the sensor offset is 10 by 5 mm.
        /// </summary>
        private static NewMath Configured()
        {
            NewMath math = new NewMath();
            math.SetSetting(JObject.Parse("{ 'v': 0, 'sp': 0.001, 'type': 1, 'm_mm': [708, 398], 's_mm': [708, 398], 'o_mm': [10, 5], 'm_p': [1920, 1080], 'm_ctp': [960, 540], 's_ofs': [0, 0, 0, 0] }"));
            return math;
        }

        private static double Distance(double x1, double y1, double x2, double y2)
        {
            return Math.Sqrt((x2 - x1) * (x2 - x1) + (y2 - y1) * (y2 - y1));
        }

        // a, b, c, d of a shot at (x, y): distance to the sensors at (0, H), (0, 0), (W, 0), (W, H) less the smallest, over 346 m/s
        private static int[] Counts(double x, double y)
        {
            double[] r = { Distance(x, y, 0, H), Distance(x, y, 0, 0), Distance(x, y, W, 0), Distance(x, y, W, H) };
            double min = Math.Min(Math.Min(r[0], r[1]), Math.Min(r[2], r[3]));
            int[] counts = new int[4];
            for (int i = 0; i < 4; i++)
            {
                // Worked example: a shot at (200, 100) is nearest the sensor at (0, 0), 223.6 mm
                // away, and the others are 135.3, 294.1 and 365.3 mm farther, giving counts 391,
                // 0, 850, 1056.
                counts[i] = (int)Math.Round((r[i] - min) / (346 * 0.001));
            }
            return counts;
        }

        [Fact]
        public void SetSettingTurnsTheSensorOffsetIntoPixels()
        {
            NewMath math = Configured();
            // 10 mm times 1920/708 comes to about 27.12 pixels.
            Assert.Equal(10 * Px / W, math.convert_offset.x, 1e-9);
            Assert.Equal(5 * Py / H, math.convert_offset.y, 1e-9);
        }

        [Fact]
        public void FiguresStartFindsTheShotInMmAndPixels()
        {
            NewMath math = Configured();
            math.FiguresStart(391, 0, 850, 1056);
            // The 1 mm tolerance covers the rounding of counts to whole numbers.
            Assert.True(Distance(math._temp_hit_3.x, math._temp_hit_3.y, 200, 100) < 1);
            Assert.Equal(math._temp_hit_3.x * Px / W, math.convert_point.x, 1e-9);
            Assert.Equal(math._temp_hit_3.y * Py / H, math.convert_point.y, 1e-9);
        }

        [Fact]
        public void FiguresStartBeforeSetSettingFindsNothing()
        {
            NewMath math = new NewMath();
            math.FiguresStart(391, 0, 850, 1056);
            // Without settings, no point is found and it stays at the origin.
            Assert.Equal(0, math.convert_point.x);
            Assert.Equal(0, math.convert_point.y);
        }

        [Fact]
        public void Inch32OffsetComesFromTheTableAtTheHit()
        {
            NewMath math = Configured();
            // Inch 0 selects the 32-inch table; at 25 degrees and a hit near x 200, the x offset
            // is the constant 7.5 mm and y follows a linear fit of hit.y.
            math.NewFiguresStart(391, 0, 850, 1056, 25, 0, 0);
            Assert.Equal(7.5 * Px / W, math.convert_offset.x, 1e-9);
            Assert.Equal((-0.013 * math._temp_hit_3.y + 17.432) * Py / H, math.convert_offset.y, 1e-9);
        }

        // offset x in mm = slope * hit.x + intercept, one row a temperature band and an x band
        [Theory]
        [InlineData(25, 600, 0, 8)]
        [InlineData(28, 15, 0, 2.5)]
        [InlineData(33, 200, 0, 7)]
        [InlineData(34, 600, 0.03, -2.59)]
        public void Inch32OffsetXFollowsTemperatureAndHitBands(double temp, double x, double slope, double intercept)
        {
            // Every shot is at y 100, so only x moves the hit between bands.
            int[] n = Counts(x, 100);
            NewMath math = Configured();
            math.NewFiguresStart(n[0], n[1], n[2], n[3], temp, 0, 0);
            Assert.Equal((slope * math._temp_hit_3.x + intercept) * Px / W, math.convert_offset.x, 1e-9);
        }

        [Fact]
        public void Inch50TakesTheSpeedsOfTheSensorThatHeardFirst()
        {
            int[] n = Counts(200, 300);
            // Shot (200, 300) is nearest the sensor at (0, H), so count a is zero and that sensor
            // heard first.
            Assert.Equal(0, n[0]);
            NewMath math = Configured();
            math.NewFiguresStart(n[0], n[1], n[2], n[3], 25, 1, 0);
            Assert.Equal(348.3225, math._dBcvs[0], 1e-9);
            Assert.Equal(355, math._dBcvs[1]);
            Assert.Equal(348, math._dBcvs[2]);
            // A wider 3 mm tolerance is allowed here than for the 32-inch case.
            Assert.True(Distance(math._temp_hit_3.x, math._temp_hit_3.y, 200, 300) < 3);
        }

        [Theory]
        [InlineData(25, 0.01277)]
        [InlineData(40, 0.056)]
        public void OriginalSchemeSubType1CorrectsYByTemperature(double temp, double offset)
        {
            NewMath plain = Configured();
            plain.FiguresStart(391, 0, 850, 1056);
            NewMath math = Configured();
            math.NewFiguresStart(391, 0, 850, 1056, temp, 2, 1);
            double mmPerPixel = H / Py;
            // The plain y is moved by offset times its mm distance from the frame's vertical
            // centre, turned back into pixels; x is left unchanged.
            double expected = plain.convert_point.y - (H * 0.5 - plain.convert_point.y * mmPerPixel) * offset / mmPerPixel;
            Assert.Equal(plain.convert_point.x, math.convert_point.x);
            Assert.Equal(expected, math.convert_point.y, 1e-9);
        }

        [Fact]
        public void BackCalculationGivesEachSensorItsSpeedFromTheHit()
        {
            NewMath math = Configured();
            math.FiguresStart(391, 0, 850, 1056);
            math.BackCalculationInternalPointsDistance();
            math.BackCalculationBcvs();
            // Corners are in the order of _dBcvs, which differs from the sensor order used by
            // Counts.
            double[,] corners = { { 0, 0 }, { 0, H }, { W, H }, { W, 0 } };
            for (int i = 0; i < 4; i++)
            {
                double d = Distance(corners[i, 0], corners[i, 1], math._temp_hit_3.x, math._temp_hit_3.y);
                Assert.Equal(334.63 * Math.Pow(d, 0.0054), math._dBcvs[i], 1e-9);
            }
        }

        [Fact]
        public void TestCodeCTurnsPixelsIntoMm()
        {
            NewMath math = Configured();
            // The screen centre in pixels maps to half of W and H in mm.
            Assert.Equal(new double[] { 354, 199 }, math.TestCode_c(960, 540));
        }
    }
}
