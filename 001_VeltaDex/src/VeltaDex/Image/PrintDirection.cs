/*
 * Whether a print mode prints one way or both ways.
 */
namespace VeltaDex.Image
{
    public enum PrintDirection
    {
        Unidirectional,
        Bidirectional
    }
}
