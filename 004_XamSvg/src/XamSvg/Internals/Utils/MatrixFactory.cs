/*
 * Supplies a new identity AndroidMatrix whenever shared code asks for an IMatrix.
 */
namespace XamSvg.Internals.Utils
{
    using Drawing;

    using XamSvg.Shared.Utils;

    public class MatrixFactory : IMatrixFactory
    {
        public IMatrix Create()
        {
            return new AndroidMatrix();
        }
    }
}
