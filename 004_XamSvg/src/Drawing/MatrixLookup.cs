namespace Drawing
{
    using Android.Graphics;
    using Android.OS;

    using XamSvg;
    using XamSvg.Shared.Utils;

    /// <summary>
    /// The Class MatrixLookup used to obtain the matrix of an SVG component.
    /// </summary>
    internal class MatrixLookup
    {
        /// <summary>
        /// Determine matrix based on input string.
        /// </summary>
        /// <param name="input">The string representation of the SVG matrix.</param>
        /// <returns>The matrix based on the input <see cref="string"/>.</returns>
        public static Matrix Find(string input)
        {
            // A missing transform gives null rather than identity, so callers must check for null.
            if (input == null)
            {
                return null;
            }

            // The string is parsed by Factory<AndroidMatrix>, and only its native matrix is
            // returned.
            return Factory<AndroidMatrix>.Create(input).NativeMatrix;
        }
    }
}
