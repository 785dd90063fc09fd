namespace XamSvg.Shared.Utils
{
    /// <summary>
    /// A 2D affine transform; each platform wraps its own matrix (Android: AndroidMatrix).
    /// </summary>
    public interface IMatrix
    {
        void Concat(IMatrix matrix);

        /// <summary>Sets the two top rows, row-major; the last row is 0, 0, 1.</summary>
        void SetValues(float r11, float r12, float r13, float r21, float r22, float r23);

        void Translate(float tx, float ty);

        void Scale(float sx, float sy);

        void Skew(float v1, float v2);

        void Rotate(float angleDeg);

        /// <summary>Rotates by angleDeg degrees about the point (cx, cy).</summary>
        void RotateAround(float angleDeg, float cx, float cy);

        PclPointF TransformPoint(PclPointF point);
    }

    /// <summary>
    /// Makes new identity matrices of the platform's kind.
    /// </summary>
    public interface IMatrixFactory
    {
        IMatrix Create();
    }
}
