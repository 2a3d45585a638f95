// Stand-in for UI.Core's math helper: least-squares cubic fit (y = a0 + a1 x + a2 x^2 + a3 x^3).
namespace UI.Core.Helpers
{
    public static class MathHelpers
    {
        /// <summary>Fits a cubic through the points by least squares; false when they cannot fix one (fewer than 4 distinct x).</summary>
        public static bool CalculatePolynomial(double[] x, double[] y, out double a0, out double a1, out double a2, out double a3)
        {
            a0 = a1 = a2 = a3 = 0;
            // Normal equations: sum(x^(i+j)) * a_j = sum(y * x^i), solved by Gaussian elimination.
            var m = new double[4, 5];
            for (int k = 0; k < x.Length; k++)
                for (int i = 0; i < 4; i++)
                {
                    for (int j = 0; j < 4; j++)
                        m[i, j] += System.Math.Pow(x[k], i + j);
                    m[i, 4] += y[k] * System.Math.Pow(x[k], i);
                }
            for (int col = 0; col < 4; col++)
            {
                int pivot = col;
                for (int row = col + 1; row < 4; row++)
                    if (System.Math.Abs(m[row, col]) > System.Math.Abs(m[pivot, col])) pivot = row;
                if (System.Math.Abs(m[pivot, col]) < 1e-12) return false;
                for (int j = 0; j < 5; j++) (m[col, j], m[pivot, j]) = (m[pivot, j], m[col, j]);
                for (int row = 0; row < 4; row++)
                {
                    if (row == col) continue;
                    double factor = m[row, col] / m[col, col];
                    for (int j = col; j < 5; j++) m[row, j] -= factor * m[col, j];
                }
            }
            a0 = m[0, 4] / m[0, 0];
            a1 = m[1, 4] / m[1, 1];
            a2 = m[2, 4] / m[2, 2];
            a3 = m[3, 4] / m[3, 3];
            return true;
        }
    }
}
