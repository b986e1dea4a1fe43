/*
 * Enumerates the two turning directions of a curve, stored as integers 0 and 1.
 */
namespace OracleApiWrapper
{
    public enum CurveDirection
    {
        Clockwise = 0,
        Anticlockwise = 1
    }
}
