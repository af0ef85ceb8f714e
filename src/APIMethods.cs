/*
 * Finds where a small greyscale image best matches inside a larger one by sliding it over every
 * position where it fits and scoring each window with the zero-mean normalised cross-correlation.
 * Both images are decoded to one byte per pixel. The target's mean and spread are computed once.
 * Each window's mean and covariance with the target are then computed in two passes. The
 * highest-scoring top-left corner is returned only if it reaches the threshold.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using StbImageSharp;

namespace com.solvora.opencv
{
    public static class APIMethods
    {
        // Best window by the normalised correlation coefficient (TM_CCOEFF_NORMED), else -1,-1.
        public static Point Find(string sourcePath, string targetPath, decimal threshold)
        {
            #region 讀取灰階影像
            ImageResult source;
            ImageResult target;
            using (FileStream sourceStream = File.OpenRead(sourcePath))
            using (FileStream targetStream = File.OpenRead(targetPath))
            {
                // Asking for Grey gives one byte per pixel, so a pixel's index is row times width
                // plus column.
                source = ImageResult.FromStream(sourceStream, ColorComponents.Grey);
                target = ImageResult.FromStream(targetStream, ColorComponents.Grey);
            }
            // These target values do not depend on the window, so they are computed once, outside
            // the loops.
            int targetSize = target.Width * target.Height;
            double targetMean = target.Data.Average(pixel => pixel);
            double targetSquares = target.Data.Sum(pixel => (pixel - targetMean) * (pixel - targetMean));
            #endregion

            #region 逐一比對每個位置
            double bestScore = double.NegativeInfinity;
            Point bestLoc = new Point(-1, -1);
            double[] window = new double[targetSize];
            // The loop bounds keep the whole target inside the source; if the target is larger in
            // either dimension, no window is scored at all.
            for (int y = 0; y + target.Height <= source.Height; y++)
            {
                for (int x = 0; x + target.Width <= source.Width; x++)
                {
                    double sourceMean = 0;
                    for (int i = 0; i < targetSize; i++)
                    {
                        // Maps target index i to row i / target.Width and column i % target.Width;
                        // with a width of 12, i = 25 reads source row y + 2, column x + 1.
                        window[i] = source.Data[(y + i / target.Width) * source.Width + x + i % target.Width];
                        sourceMean += window[i];
                    }
                    sourceMean /= targetSize;

                    double product = 0;
                    double sourceSquares = 0;
                    for (int i = 0; i < targetSize; i++)
                    {
                        double deviation = window[i] - sourceMean;
                        product += deviation * (target.Data[i] - targetMean);
                        sourceSquares += deviation * deviation;
                    }

                    // A flat window or target scores NaN, never the best.
                    double score = product / Math.Sqrt(sourceSquares * targetSquares);
                    // A strict comparison means that, on equal scores, the first position in
                    // row-major order is kept.
                    if (score > bestScore)
                    {
                        bestScore = score;
                        bestLoc = new Point(x, y);
                    }
                }
            }
            #endregion

            // If no window was scored, bestScore is still negative infinity, so the result is
            // -1,-1 for any threshold.
            return bestScore >= (double)threshold ? bestLoc : new Point(-1, -1);
        }
    }
}
