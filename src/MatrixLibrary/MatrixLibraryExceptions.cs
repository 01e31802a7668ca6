/*
 * Defines the exception types the matrix library throws, each derived from ApplicationException.
 * MatrixLibraryExceptions carries a message supplied by the caller, while each of the others fixes
 * its message to one failure: a null matrix, unsuitable dimensions, a non-square matrix, a zero
 * determinant, a vector that is not 3×1, or a singular matrix. None of the classes has an access
 * modifier, so all are internal to the assembly.
 */
using System;

namespace MatrixLibrary
{
    class MatrixLibraryExceptions : ApplicationException
    {

        public MatrixLibraryExceptions(string message) : base(message)
        { }
    }

    class MatrixNullException : ApplicationException
    {

        public MatrixNullException() : base("To do this operation, matrix can not be null")
        { }
    }

    class MatrixDimensionException : ApplicationException
    {

        public MatrixDimensionException() : base("Dimension of the two matrices not suitable for this operation !")
        { }
    }

    class MatrixNotSquare : ApplicationException
    {

        public MatrixNotSquare() : base("To do this operation, matrix must be a square matrix !")
        { }
    }

    class MatrixDeterminentZero : ApplicationException
    {

        public MatrixDeterminentZero() : base("Determinent of matrix equals zero, inverse can't be found !")
        { }
    }

    class VectorDimensionException : ApplicationException
    {

        public VectorDimensionException() : base("Dimension of matrix must be [3 , 1] to do this operation !")
        { }
    }

    class MatrixSingularException : ApplicationException {

        public MatrixSingularException() : base("Matrix is singular this operation cannot continue !")
        { }

    }

}
