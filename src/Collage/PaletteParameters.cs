/*
 * Holds one palette entry as doubles: a primary color (R, G, B), a set of four colors, a set of
 * nine colors, an Alpha value and a Center point. It compares entries by color distance, on the
 * primary color alone or slot by slot. It can build a left-right mirrored copy, and it converts to
 * and from a dictionary with short string keys. Channels are treated as fractions: every distance
 * multiplies differences by 256, so a difference of 1.0 counts as 256 steps. ToDictionary and
 * FromDictionary round-trip every field except Center.
 */
using System;
using System.Collections.Generic;

namespace Collage
{
    internal class PaletteParameters
    {
        public PaletteParameters()
        {
            // FromDictionary and Mirrored never set Center, so their results always keep this (0.5,
            // 0.5).
            Center = new System.Windows.Point(0.5, 0.5);
        }

        /// <summary>
        /// Plain Euclidean distance between the primary colors only, with every channel weighted
        /// alike, unlike PrimaryDistanceTo. For example, R differing by 0.5 with G and B equal
        /// gives 128. Alpha, the other color sets and Center are ignored.
        /// </summary>
        public double DistanceTo(PaletteParameters other)
        {
            double deltaR = 256.0 * (this.R - other.R);
            double deltaG = 256.0 * (this.G - other.G);
            double deltaB = 256.0 * (this.B - other.B);
            return Math.Sqrt(deltaR * deltaR + deltaG * deltaG + deltaB * deltaB);
        }

        /// <summary>
        /// Returns 14 distances in a fixed order that callers index by position. Entry 0 is the
        /// primary color, entries 1 to 4 are the four-color set (R0 to R3), and entries 5 to 13 are
        /// the nine-color set (Ra0 to Ra8). Each entry uses the weighted ComputeColorDistance.
        /// </summary>
        public double[] DistancesTo(PaletteParameters other)
        {
            return new double[]
            {
                PaletteParameters.ComputeColorDistance(this.R, this.G, this.B, other.R, other.G, other.B),
                PaletteParameters.ComputeColorDistance(this.R0, this.G0, this.B0, other.R0, other.G0, other.B0),
                PaletteParameters.ComputeColorDistance(this.R1, this.G1, this.B1, other.R1, other.G1, other.B1),
                PaletteParameters.ComputeColorDistance(this.R2, this.G2, this.B2, other.R2, other.G2, other.B2),
                PaletteParameters.ComputeColorDistance(this.R3, this.G3, this.B3, other.R3, other.G3, other.B3),
                PaletteParameters.ComputeColorDistance(this.Ra0, this.Ga0, this.Ba0, other.Ra0, other.Ga0, other.Ba0),
                PaletteParameters.ComputeColorDistance(this.Ra1, this.Ga1, this.Ba1, other.Ra1, other.Ga1, other.Ba1),
                PaletteParameters.ComputeColorDistance(this.Ra2, this.Ga2, this.Ba2, other.Ra2, other.Ga2, other.Ba2),
                PaletteParameters.ComputeColorDistance(this.Ra3, this.Ga3, this.Ba3, other.Ra3, other.Ga3, other.Ba3),
                PaletteParameters.ComputeColorDistance(this.Ra4, this.Ga4, this.Ba4, other.Ra4, other.Ga4, other.Ba4),
                PaletteParameters.ComputeColorDistance(this.Ra5, this.Ga5, this.Ba5, other.Ra5, other.Ga5, other.Ba5),
                PaletteParameters.ComputeColorDistance(this.Ra6, this.Ga6, this.Ba6, other.Ra6, other.Ga6, other.Ba6),
                PaletteParameters.ComputeColorDistance(this.Ra7, this.Ga7, this.Ba7, other.Ra7, other.Ga7, other.Ba7),
                PaletteParameters.ComputeColorDistance(this.Ra8, this.Ga8, this.Ba8, other.Ra8, other.Ga8, other.Ba8)
            };
        }

        /// <summary>
        /// Equals entry 0 of DistancesTo without computing the other 13.
        /// </summary>
        public double PrimaryDistanceTo(PaletteParameters other)
        {
            return PaletteParameters.ComputeColorDistance(this.R, this.G, this.B, other.R, other.G, other.B);
        }

        /// <summary>
        /// Weighted Euclidean color distance on channels scaled by 256. Green always weighs 4. Red
        /// weighs 2 plus the mean red fraction, and blue weighs 2 plus (255 - meanR) / 256, so blue
        /// counts more when both colors have little red. Against black, pure red (1,0,0) has meanR
        /// 128, weight 2.5 and distance about 404.8; pure green gives 512; pure blue has meanR 0,
        /// weight about 2.996 and distance about 443.1. The result is symmetric in the two colors
        /// and 0 for identical ones.
        /// </summary>
        public static double ComputeColorDistance(double firstR, double firstG, double firstB, double secondR, double secondG, double secondB)
        {
            // meanR is the average red scaled by 256, so meanR / 256 below is the plain average
            // fraction, between 0 and 1 for channels in that range.
            double meanR = 256.0 * (firstR + secondR) * 0.5;
            double deltaR = 256.0 * (firstR - secondR);
            double deltaG = 256.0 * (firstG - secondG);
            double deltaB = 256.0 * (firstB - secondB);
            return Math.Sqrt((2.0 + meanR / 256.0) * deltaR * deltaR + 4.0 * deltaG * deltaG + (2.0 + (255.0 - meanR) / 256.0) * deltaB * deltaB);
        }

        /// <summary>
        /// Copy flipped left to right. Alpha and the primary color are copied as they are. The
        /// four-color set swaps slot 0 with 1 and slot 2 with 3. The nine-color set reverses each
        /// triple (0,1,2), (3,4,5) and (6,7,8), so slots 1, 4 and 7 stay put. This matches reading
        /// the sets as row-major 2 by 2 and 3 by 3 grids. Calling it twice restores every color.
        /// </summary>
        public PaletteParameters Mirrored()
        {
            return new PaletteParameters
            {
                Alpha = this.Alpha,
                R = this.R,
                G = this.G,
                B = this.B,
                R0 = this.R1,
                G0 = this.G1,
                B0 = this.B1,
                R1 = this.R0,
                G1 = this.G0,
                B1 = this.B0,
                R2 = this.R3,
                G2 = this.G3,
                B2 = this.B3,
                R3 = this.R2,
                G3 = this.G2,
                B3 = this.B2,
                Ra0 = this.Ra2,
                Ga0 = this.Ga2,
                Ba0 = this.Ba2,
                Ra1 = this.Ra1,
                Ga1 = this.Ga1,
                Ba1 = this.Ba1,
                Ra2 = this.Ra0,
                Ga2 = this.Ga0,
                Ba2 = this.Ba0,
                Ra3 = this.Ra5,
                Ga3 = this.Ga5,
                Ba3 = this.Ba5,
                Ra4 = this.Ra4,
                Ga4 = this.Ga4,
                Ba4 = this.Ba4,
                Ra5 = this.Ra3,
                Ga5 = this.Ga3,
                Ba5 = this.Ba3,
                Ra6 = this.Ra8,
                Ga6 = this.Ga8,
                Ba6 = this.Ba8,
                Ra7 = this.Ra7,
                Ga7 = this.Ga7,
                Ba7 = this.Ba7,
                Ra8 = this.Ra6,
                Ga8 = this.Ga6,
                Ba8 = this.Ba6
            };
        }

        /// <summary>
        /// Keys are lowercase strings: "a" for Alpha, "r", "g" and "b" for the primary color, then
        /// the channel letter plus slot, such as "g2" for G2 and "ba7" for Ba7. The doubles are
        /// stored boxed, and Center is not written.
        /// </summary>
        public Dictionary<object, object> ToDictionary()
        {
            return new Dictionary<object, object>
            {
                {
                    "a",
                    Alpha
                },
                {
                    "r",
                    R
                },
                {
                    "g",
                    G
                },
                {
                    "b",
                    B
                },
                {
                    "r0",
                    R0
                },
                {
                    "g0",
                    G0
                },
                {
                    "b0",
                    B0
                },
                {
                    "r1",
                    R1
                },
                {
                    "g1",
                    G1
                },
                {
                    "b1",
                    B1
                },
                {
                    "r2",
                    R2
                },
                {
                    "g2",
                    G2
                },
                {
                    "b2",
                    B2
                },
                {
                    "r3",
                    R3
                },
                {
                    "g3",
                    G3
                },
                {
                    "b3",
                    B3
                },
                {
                    "ra0",
                    Ra0
                },
                {
                    "ga0",
                    Ga0
                },
                {
                    "ba0",
                    Ba0
                },
                {
                    "ra1",
                    Ra1
                },
                {
                    "ga1",
                    Ga1
                },
                {
                    "ba1",
                    Ba1
                },
                {
                    "ra2",
                    Ra2
                },
                {
                    "ga2",
                    Ga2
                },
                {
                    "ba2",
                    Ba2
                },
                {
                    "ra3",
                    Ra3
                },
                {
                    "ga3",
                    Ga3
                },
                {
                    "ba3",
                    Ba3
                },
                {
                    "ra4",
                    Ra4
                },
                {
                    "ga4",
                    Ga4
                },
                {
                    "ba4",
                    Ba4
                },
                {
                    "ra5",
                    Ra5
                },
                {
                    "ga5",
                    Ga5
                },
                {
                    "ba5",
                    Ba5
                },
                {
                    "ra6",
                    Ra6
                },
                {
                    "ga6",
                    Ga6
                },
                {
                    "ba6",
                    Ba6
                },
                {
                    "ra7",
                    Ra7
                },
                {
                    "ga7",
                    Ga7
                },
                {
                    "ba7",
                    Ba7
                },
                {
                    "ra8",
                    Ra8
                },
                {
                    "ga8",
                    Ga8
                },
                {
                    "ba8",
                    Ba8
                }
            };
        }

        public static PaletteParameters FromDictionary(Dictionary<object, object> data)
        {
            PaletteParameters result = new PaletteParameters();
            // A missing "a" key gives 1.0 rather than the field's default of 0.
            if (data.ContainsKey("a"))
            {
                result.Alpha = Convert.ToDouble(data["a"]);
            }
            else
            {
                result.Alpha = 1.0;
            }
            result.R = Convert.ToDouble(data["r"]);
            result.G = Convert.ToDouble(data["g"]);
            result.B = Convert.ToDouble(data["b"]);
            result.R0 = Convert.ToDouble(data["r0"]);
            result.G0 = Convert.ToDouble(data["g0"]);
            result.B0 = Convert.ToDouble(data["b0"]);
            result.R1 = Convert.ToDouble(data["r1"]);
            result.G1 = Convert.ToDouble(data["g1"]);
            result.B1 = Convert.ToDouble(data["b1"]);
            result.R2 = Convert.ToDouble(data["r2"]);
            result.G2 = Convert.ToDouble(data["g2"]);
            result.B2 = Convert.ToDouble(data["b2"]);
            result.R3 = Convert.ToDouble(data["r3"]);
            result.G3 = Convert.ToDouble(data["g3"]);
            result.B3 = Convert.ToDouble(data["b3"]);
            result.Ra0 = Convert.ToDouble(data["ra0"]);
            result.Ga0 = Convert.ToDouble(data["ga0"]);
            result.Ba0 = Convert.ToDouble(data["ba0"]);
            result.Ra1 = Convert.ToDouble(data["ra1"]);
            result.Ga1 = Convert.ToDouble(data["ga1"]);
            result.Ba1 = Convert.ToDouble(data["ba1"]);
            result.Ra2 = Convert.ToDouble(data["ra2"]);
            result.Ga2 = Convert.ToDouble(data["ga2"]);
            result.Ba2 = Convert.ToDouble(data["ba2"]);
            result.Ra3 = Convert.ToDouble(data["ra3"]);
            result.Ga3 = Convert.ToDouble(data["ga3"]);
            result.Ba3 = Convert.ToDouble(data["ba3"]);
            result.Ra4 = Convert.ToDouble(data["ra4"]);
            result.Ga4 = Convert.ToDouble(data["ga4"]);
            result.Ba4 = Convert.ToDouble(data["ba4"]);
            result.Ra5 = Convert.ToDouble(data["ra5"]);
            result.Ga5 = Convert.ToDouble(data["ga5"]);
            result.Ba5 = Convert.ToDouble(data["ba5"]);
            result.Ra6 = Convert.ToDouble(data["ra6"]);
            result.Ga6 = Convert.ToDouble(data["ga6"]);
            result.Ba6 = Convert.ToDouble(data["ba6"]);
            result.Ra7 = Convert.ToDouble(data["ra7"]);
            result.Ga7 = Convert.ToDouble(data["ga7"]);
            result.Ba7 = Convert.ToDouble(data["ba7"]);
            result.Ra8 = Convert.ToDouble(data["ra8"]);
            result.Ga8 = Convert.ToDouble(data["ga8"]);
            result.Ba8 = Convert.ToDouble(data["ba8"]);
            return result;
        }

        /// <summary>
        /// Written under "a" and copied by Mirrored, but never part of any distance.
        /// </summary>
        public double Alpha;

        /// <summary>
        /// Primary color channels, the only ones DistanceTo and PrimaryDistanceTo compare.
        /// </summary>
        public double R;

        public double G;

        public double B;

        /// <summary>
        /// Four-color set, slots 0 to 3; entries 1 to 4 of DistancesTo, swapped in pairs by
        /// Mirrored.
        /// </summary>
        public double R0;

        public double G0;

        public double B0;

        public double R1;

        public double G1;

        public double B1;

        public double R2;

        public double G2;

        public double B2;

        public double R3;

        public double G3;

        public double B3;

        /// <summary>
        /// Nine-color set, slots 0 to 8; entries 5 to 13 of DistancesTo, with each triple reversed
        /// by Mirrored.
        /// </summary>
        public double Ra0;

        public double Ga0;

        public double Ba0;

        public double Ra1;

        public double Ga1;

        public double Ba1;

        public double Ra2;

        public double Ga2;

        public double Ba2;

        public double Ra3;

        public double Ga3;

        public double Ba3;

        public double Ra4;

        public double Ga4;

        public double Ba4;

        public double Ra5;

        public double Ga5;

        public double Ba5;

        public double Ra6;

        public double Ga6;

        public double Ba6;

        public double Ra7;

        public double Ga7;

        public double Ba7;

        public double Ra8;

        public double Ga8;

        public double Ba8;

        /// <summary>
        /// Not compared, serialized or mirrored; within this class only the constructor sets it.
        /// </summary>
        public System.Windows.Point Center;
    }
}
