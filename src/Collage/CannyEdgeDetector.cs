/*
 * Finds edges in a bitmap with the Canny steps, all run from the constructor. It averages the
 * colour channels to gray, smooths with an integer Gaussian kernel, and applies two 3×3 difference
 * filters to get gradients and their magnitude. It then suppresses non-maximum pixels along the
 * gradient direction, applies double thresholding and traces edges. Every stage writes a
 * Width×Height field array indexed [x, y] that later stages read, so the call order in the
 * constructor and in DetectEdges must hold. The result is edges, with 255 on edge pixels and 0
 * elsewhere; cells within kernelSize / 2 of the border never become edges.
 */
using System;
using System.Windows.Media.Imaging;

namespace Collage
{
    internal class CannyEdgeDetector
    {
        public int Width = 0;
        public int Height = 0;
        public RenderTargetBitmap source;
        public int[,] grayscale;
        /// <summary>
        /// Side length of the smoothing kernel; kernelSize / 2 is also the border width skipped by
        /// suppression, thresholding and tracing.
        /// </summary>
        private int kernelSize = 5;
        private int[,] gaussianKernel;
        private int kernelWeight;
        private float sigma = 1f;
        private float highThreshold;
        private float lowThreshold;
        public float[,] gradientX;
        public float[,] gradientY;
        public int[,] smoothed;
        public float[,] gradientMagnitude;
        public float[,] suppressed;
        public int[,] nonMaxima;
        /// <summary>
        /// Per-pixel class from double thresholding: 0 for none, 1 for strong, 2 for weak.
        /// FollowEdge only steps onto cells labelled 2.
        /// </summary>
        private int[,] edgeLabels;
        public float[,] strongEdges;
        public float[,] weakEdges;
        public int[,] edges;
        /// <summary>
        /// Set to 1 once a pixel has been traced; it is shared by every chain, so each weak pixel
        /// is added at most once.
        /// </summary>
        public int[,] visited;
        /// <summary>
        /// Stores the tuning values and builds grayscale, which DetectEdges smooths, so it must
        /// come first. edges and visited are allocated here because TraceEdges and FollowEdge write
        /// into them.
        /// </summary>
        public CannyEdgeDetector(RenderTargetBitmap bitmap, float high, float low, int size, float deviation)
        {
            highThreshold = high;
            lowThreshold = low;
            kernelSize = size;
            sigma = deviation;
            source = bitmap;
            Width = source.PixelWidth;
            Height = source.PixelHeight;
            edges = new int[Width, Height];
            visited = new int[Width, Height];
            ConvertToGrayscale();
            DetectEdges();
        }

        private void ConvertToGrayscale()
        {
            // Step 0: convert img to gray and store value between 0 - 255
            grayscale = new int[source.PixelWidth, source.PixelHeight];
            int x, y;
            byte[] pixels = AppUtilities.GetPixelBytes(source);
            // Assumes four bytes per pixel in blue, green, red, alpha order, with rows packed so
            // that each row is exactly width × 4 bytes; any row padding would shift every index.
            int stridePerRow = source.PixelWidth * 4;
            for (x = 0; x < source.PixelWidth; x++)
            {
                for (y = 0; y < source.PixelHeight; y++)
                {
                    int i = y * stridePerRow + 4 * x;
                    double fR = pixels[i + 2];
                    double fG = pixels[i + 1];
                    double fB = pixels[i + 0];
                    // Plain truncated average of the three channels with alpha ignored: R 200, G
                    // 100, B 51 gives 351 / 3 = 117.
                    grayscale[x, y] = (int)((fR + fB + fG) / 3);
                }
            }
        }

        // Creates an integer Gaussian kernel for the given standard deviation
        // 'coefficientSum' returns the sum of the kernel coefficients
        private void BuildGaussianKernel(int kernelDimension, float deviation, out int coefficientSum)
        {
            float sigma = deviation;
            float pi = 3.1415927f;
            int size = kernelDimension;

            float[,] kernel = new float[kernelDimension, kernelDimension];
            gaussianKernel = new int[kernelDimension, kernelDimension];

            // Each entry below is divided by this peak, which multiplies it by 2πσ². Entries are
            // therefore 2πσ²·exp(-r²/2σ²) rather than normalised; the divide by the coefficient
            // sum in GaussianSmooth rescales the result.
            float gaussianPeak = 1 / (2 * pi * sigma * sigma);
            float den = 2 * sigma * sigma;
            float minEntry = 1000;

            // Offsets run from -size/2 to size/2, so the size must be odd to map onto indexes
            // 0..size-1.
            for (int i = -size / 2; i <= size / 2; i++)
            {
                for (int j = -size / 2; j <= size / 2; j++)
                {
                    kernel[size / 2 + i, size / 2 + j] = (1 / gaussianPeak) * (float)Math.Exp(-(i * i + j * j) / (den));
                    if (kernel[size / 2 + i, size / 2 + j] < minEntry)
                    {
                        minEntry = kernel[size / 2 + i, size / 2 + j];
                    }
                }
            }

            // convert to coefficient array and store it in gaussianKernel
            int mulCoefficient = (int)(1 / minEntry);
            int sumCoefficient = 0;
            // Scaling by the integer part of 1 / smallest entry lifts the corners to about 1
            // before rounding. With σ = 1 and size 5, the corner is 6.283·e⁻⁴ ≈ 0.115, so the
            // factor is 8. The corner becomes 1 and the centre 6.283 × 8 ≈ 50.27 rounds to 50.
            if (minEntry > 0 && minEntry < 1)
            {
                for (int i = -size / 2; i <= size / 2; i++)
                {
                    for (int j = -size / 2; j <= size / 2; j++)
                    {
                        kernel[size / 2 + i, size / 2 + j] = (float)Math.Round(kernel[size / 2 + i, size / 2 + j] * mulCoefficient, 0);
                        gaussianKernel[size / 2 + i, size / 2 + j] = (int)kernel[size / 2 + i, size / 2 + j];
                        sumCoefficient += gaussianKernel[size / 2 + i, size / 2 + j];
                    }
                }
            }
            else
            {
                // When the smallest entry is already at least 1, the values are only rounded; σ =
                // 3 gives a corner of about 56.5 × 0.64 ≈ 36.
                sumCoefficient = 0;
                for (int i = -size / 2; i <= size / 2; i++)
                {
                    for (int j = -size / 2; j <= size / 2; j++)
                    {
                        kernel[size / 2 + i, size / 2 + j] = (float)Math.Round(kernel[size / 2 + i, size / 2 + j], 0);
                        gaussianKernel[size / 2 + i, size / 2 + j] = (int)kernel[size / 2 + i, size / 2 + j];
                        sumCoefficient += gaussianKernel[size / 2 + i, size / 2 + j];
                    }
                }
            }
            coefficientSum = sumCoefficient;
        }
        private int[,] GaussianSmooth(int[,] input)
        {
            // The kernel and kernelWeight are rebuilt on each call; kernelWeight is the divisor
            // that brings the scaled integer sum back to the gray range.
            BuildGaussianKernel(kernelSize, sigma, out kernelWeight);
            int[,] output = new int[Width, Height];
            int i, j, n1, n2;
            int offset = kernelSize / 2;
            float a = 0;
            // Starting from a copy keeps the unsmoothed gray values in the border band of width
            // offset, which the loops below skip.
            output = (int[,])input.Clone();
            for (i = offset; i <= Width - 1 - offset; i++)
            {
                for (j = offset; j <= Height - 1 - offset; j++)
                {
                    a = 0;
                    for (n1 = -offset; n1 <= offset; n1++)
                    {
                        for (n2 = -offset; n2 <= offset; n2++)
                        {
                            a += (float)input[i + n1, j + n2] * (float)gaussianKernel[offset + n1, offset + n2];
                        }
                    }
                    // Divides the weighted sum by the total weight and rounds, so a flat region of
                    // value v stays v.
                    output[i, j] = (int)Math.Round(a / kernelWeight);
                }
            }
            return output;
        }
        /// <summary>
        /// Slides the filter over input without flipping it, which is a correlation, and keeps the
        /// raw float sums. Cells within half the filter size of the border stay 0.
        /// </summary>
        private float[,] Convolve(int[,] input, int[,] filter)
        {
            int i, j, n1, n2;
            int filtersize1 = filter.GetLength(0);
            int filtersize2 = filter.GetLength(1);
            float a = 0;
            float[,] output = new float[Width, Height];
            for (i = filtersize1 / 2; i <= Width - filtersize1 / 2 - 1; i++)
            {
                for (j = filtersize2 / 2; j <= Height - filtersize2 / 2 - 1; j++)
                {
                    a = 0;
                    for (n1 = -filtersize1 / 2; n1 <= filtersize1 / 2; n1++)
                    {
                        for (n2 = -filtersize2 / 2; n2 <= filtersize2 / 2; n2++)
                        {
                            a += input[i + n1, j + n2] * filter[filtersize1 / 2 + n1, filtersize2 / 2 + n2];
                        }
                    }
                    output[i, j] = a;
                }
            }
            return output;
        }
        private void DetectEdges()
        {

            gradientMagnitude = new float[Width, Height];
            suppressed = new float[Width, Height];
            nonMaxima = new int[Width, Height];
            gradientX = new float[Width, Height];
            gradientY = new float[Width, Height];
            smoothed = GaussianSmooth(grayscale);
            // The first array index is x, so Hx's weights change along y: gradientX is the row at
            // y-1 minus the row at y+1, summed over three columns. Hy gives x-1 minus x+1. The
            // suppression step below matches this.
            int[,] Hx = new int[3, 3] { { 1, 0, -1 }, { 1, 0, -1 }, { 1, 0, -1 } };
            int[,] Hy = new int[3, 3] { { 1, 1, 1 }, { 0, 0, 0 }, { -1, -1, -1 } };
            
            gradientX = Convolve(smoothed, Hx);
            gradientY = Convolve(smoothed, Hy);
            
            int _i = 0;
            int _j = 0;
            for (_i = 0; _i <= Width - 1; _i++)
            {
                for (_j = 0; _j <= Height - 1; _j++)
                {
                    gradientMagnitude[_i, _j] = (float)Math.Sqrt(gradientX[_i, _j] * gradientX[_i, _j] + gradientY[_i, _j] * gradientY[_i, _j]);
                    
                }
            }
            // suppressed starts as a full copy, so the loop below can zero cells while still
            // comparing against the untouched gradientMagnitude.
            for (_i = 0; _i <= Width - 1; _i++)
            {
                for (_j = 0; _j <= Height - 1; _j++)
                {
                    suppressed[_i, _j] = gradientMagnitude[_i, _j];
                }
            }

            // c. Non - Max Suppression
            int offset = kernelSize / 2;
            // Neighbour reads at ±1 need offset of at least 1, which means kernelSize must be 3 or
            // more.
            for (_i = offset; _i <= Width - offset - 1; _i++)
            {
                for (_j = offset; _j <= Height - offset - 1; _j++)
                {
                    float theta;
                    // Atan gives -90..90 degrees and a zero gradientX is treated as 90, so theta
                    // stays in that range.
                    if (gradientX[_i, _j] == 0)
                        theta = 90;
                    else
                        theta = (float)(Math.Atan(gradientY[_i, _j] / gradientX[_i, _j]) * 180 / Math.PI);

                    // Near 0° gradientX dominates, which is change along y, so the pixel is
                    // compared with its y neighbours. It is zeroed only if strictly smaller than
                    // one of them, so equal neighbours both survive.
                    if (-22.5 < theta && theta <= 22.5 || 157.5 < theta && theta <= -157.5)
                    {
                        if (gradientMagnitude[_i, _j] < gradientMagnitude[_i, _j + 1] || gradientMagnitude[_i, _j] < gradientMagnitude[_i, _j - 1])
                            suppressed[_i, _j] = 0;
                    }
                    // Near ±90° the change is along x, so the x neighbours are compared.
                    if (-112.5 < theta && theta <= -67.5 || 67.5 < theta && theta <= 112.5)
                    {
                        if (gradientMagnitude[_i, _j] < gradientMagnitude[_i + 1, _j] || gradientMagnitude[_i, _j] < gradientMagnitude[_i - 1, _j])
                            suppressed[_i, _j] = 0;
                    }
                    // This band compares the diagonal (x+1, y-1) and (x-1, y+1); the next band
                    // uses the other diagonal.
                    if (-67.5 < theta && theta <= -22.5 || 112.5 < theta && theta <= 157.5)
                    {
                        if (gradientMagnitude[_i, _j] < gradientMagnitude[_i + 1, _j - 1] || gradientMagnitude[_i, _j] < gradientMagnitude[_i - 1, _j + 1])
                            suppressed[_i, _j] = 0;
                    }
                    if (-157.5 < theta && theta <= -112.5 || 22.5 < theta && theta <= 67.5)
                    {
                        if (gradientMagnitude[_i, _j] < gradientMagnitude[_i + 1, _j + 1] || gradientMagnitude[_i, _j] < gradientMagnitude[_i - 1, _j - 1])
                            suppressed[_i, _j] = 0;
                    }
                }
            }

            for (_i = offset; _i <= Width - offset - 1; _i++)
            {
                for (_j = offset; _j <= Height - offset - 1; _j++)
                {
                    // Values are truncated to int before thresholding: a magnitude of 29.9 becomes
                    // 29 and fails a high threshold of 30.
                    nonMaxima[_i, _j] = (int)suppressed[_i, _j];
                }
            }

            // double thesholding
            strongEdges = new float[Width, Height];
            weakEdges = new float[Width, Height];
            edgeLabels = new int[Width, Height];
            for (_i = offset; _i <= Width - offset - 1; _i++)
            {
                for (_j = offset; _j <= Height - offset - 1; _j++)
                {
                    // Pixels at or above the high threshold are strong, and those in [low, high)
                    // are weak. If low exceeds high, no pixel is weak.
                    if (nonMaxima[_i, _j] >= highThreshold)
                    {
                        edgeLabels[_i, _j] = 1;
                        strongEdges[_i, _j] = 255;
                    }
                    if (nonMaxima[_i, _j] < highThreshold && nonMaxima[_i, _j] >= lowThreshold)
                    {
                        edgeLabels[_i, _j] = 2;
                        weakEdges[_i, _j] = 255;
                    }
                }
            }
            TraceEdges(edgeLabels);

            for (_i = 0; _i <= Width - 1; _i++)
            {
                for (_j = 0; _j <= Height - 1; _j++)
                {
                    // Tracing leaves 0 or 1 in each cell; scaling turns that into 0 or 255.
                    edges[_i, _j] = edges[_i, _j] * 255;
                }
            }

        }

        private void TraceEdges(int[,] labels)
        {
            int i, j;
            int offset = kernelSize / 2;
            // Marks every strong pixel first. The second pass then grows a chain of weak pixels
            // from each strong one in scan order.
            for (i = offset; i <= Width - 1 - offset; i++)
            {
                for (j = offset; j <= Height - 1 - offset; j++)
                {
                    if (labels[i, j] == 1)
                    {
                        edges[i, j] = 1;
                    }
                }
            }
            for (i = offset; i <= Width - 1 - offset; i++)
            {
                for (j = offset; j <= Height - 1 - offset; j++)
                {
                    if (labels[i, j] == 1)
                    {
                        edges[i, j] = 1;
                        // visited is set only after the chain returns. FollowEdge never steps onto
                        // strong pixels, because it only looks for label 2.
                        FollowEdge(i, j);
                        visited[i, j] = 1;
                    }
                }
            }
        }
        /// <summary>
        /// Checks the eight neighbours in a fixed order, starting to the right, and acts only on
        /// the first weak one not yet visited. Reads at ±1 need x and y at least one cell from the border.
        /// </summary>
        private void FollowEdge(int x, int y)
        {
            // Each branch returns after its recursive call, so there is no backtracking. At a
            // fork, the other arms are left for later strong pixels to reach, and recursion depth
            // equals the chain length.
            if (edgeLabels[x + 1, y] == 2 && visited[x + 1, y] == 0)
            {
                edges[x + 1, y] = 1;
                visited[x + 1, y] = 1;
                FollowEdge(x + 1, y);
                return;
            }
            if (edgeLabels[x + 1, y - 1] == 2 && visited[x + 1, y - 1] == 0)
            {
                edges[x + 1, y - 1] = 1;
                visited[x + 1, y - 1] = 1;
                FollowEdge(x + 1, y - 1);
                return;
            }
            if (edgeLabels[x, y - 1] == 2 && visited[x, y - 1] == 0)
            {
                edges[x, y - 1] = 1;
                visited[x, y - 1] = 1;
                FollowEdge(x, y - 1);
                return;
            }
            if (edgeLabels[x - 1, y - 1] == 2 && visited[x - 1, y - 1] == 0)
            {
                edges[x - 1, y - 1] = 1;
                visited[x - 1, y - 1] = 1;
                FollowEdge(x - 1, y - 1);
                return;
            }
            if (edgeLabels[x - 1, y] == 2 && visited[x - 1, y] == 0)
            {
                edges[x - 1, y] = 1;
                visited[x - 1, y] = 1;
                FollowEdge(x - 1, y);
                return;
            }
            if (edgeLabels[x - 1, y + 1] == 2 && visited[x - 1, y + 1] == 0)
            {
                edges[x - 1, y + 1] = 1;
                visited[x - 1, y + 1] = 1;
                FollowEdge(x - 1, y + 1);
                return;
            }
            if (edgeLabels[x, y + 1] == 2 && visited[x, y + 1] == 0)
            {
                edges[x, y + 1] = 1;
                visited[x, y + 1] = 1;
                FollowEdge(x, y + 1);
                return;
            }
            if (edgeLabels[x + 1, y + 1] == 2 && visited[x + 1, y + 1] == 0)
            {
                edges[x + 1, y + 1] = 1;
                visited[x + 1, y + 1] = 1;
                FollowEdge(x + 1, y + 1);
                return;
            }
        }
    }
}
