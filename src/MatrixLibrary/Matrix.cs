using System;

namespace MatrixLibrary
{
    /// <summary>
    /// A rows x columns matrix of doubles, with the product and the inverse that Node uses to
    /// express a measured XYZ as weights of the full-drive primaries.
    /// </summary>
    class Matrix
    {
        private double[,] m_Data;

        public Matrix(int pRows, int pColumns)
        {
            m_Data = new double[pRows, pColumns];
        }

        public double this[int pRow, int pColumn]
        {
            get { return m_Data[pRow, pColumn]; }
            set { m_Data[pRow, pColumn] = value; }
        }

        /// <summary>
        /// The matrix product; the left matrix's column count must equal the right one's row
        /// count.
        /// </summary>
        public static Matrix operator *(Matrix pLeft, Matrix pRight)
        {
            int rows = pLeft.m_Data.GetLength(0);
            int inner = pLeft.m_Data.GetLength(1);
            int columns = pRight.m_Data.GetLength(1);
            if (inner != pRight.m_Data.GetLength(0))
                throw new MatrixDimensionException();
            Matrix result = new Matrix(rows, columns);
            for (int i = 0; i < rows; i++)
                for (int j = 0; j < columns; j++)
                    for (int k = 0; k < inner; k++)
                        result.m_Data[i, j] += pLeft.m_Data[i, k] * pRight.m_Data[k, j];
            return result;
        }

        /// <summary>
        /// Gauss-Jordan elimination with partial pivoting on a copy, so the argument is left as it
        /// is. A column with no non-zero pivot means the determinant is zero.
        /// </summary>
        public static Matrix Inverse(Matrix pMatrix)
        {
            int n = pMatrix.m_Data.GetLength(0);
            if (n != pMatrix.m_Data.GetLength(1))
                throw new MatrixNotSquare();
            double[,] a = (double[,])pMatrix.m_Data.Clone();
            Matrix inverse = new Matrix(n, n);
            double[,] b = inverse.m_Data;
            for (int i = 0; i < n; i++)
                b[i, i] = 1;

            for (int col = 0; col < n; col++)
            {
                int pivot = col;
                for (int r = col + 1; r < n; r++)
                {
                    if (Math.Abs(a[r, col]) > Math.Abs(a[pivot, col]))
                        pivot = r;
                }
                if (a[pivot, col] == 0)
                    throw new MatrixDeterminentZero();
                for (int c = 0; c < n; c++)
                {
                    double t = a[col, c]; a[col, c] = a[pivot, c]; a[pivot, c] = t;
                    t = b[col, c]; b[col, c] = b[pivot, c]; b[pivot, c] = t;
                }
                double scale = a[col, col];
                for (int c = 0; c < n; c++)
                {
                    a[col, c] /= scale;
                    b[col, c] /= scale;
                }
                for (int r = 0; r < n; r++)
                {
                    double factor = a[r, col];
                    if (r == col || factor == 0)
                        continue;
                    for (int c = 0; c < n; c++)
                    {
                        a[r, c] -= factor * a[col, c];
                        b[r, c] -= factor * b[col, c];
                    }
                }
            }
            return inverse;
        }
    }
}
