namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// net48 lacks this marker type, which the compiler needs for the positional records' init
    /// accessors.
    /// </summary>
    internal static class IsExternalInit
    {
    }
}
