namespace BrisaNo
{
    /// <summary>
    /// The answer of the last yes/no box, set by the Yes and No handlers and read by the callers.
    /// </summary>
    public static class EmbCommonValue
    {
        public static bool MessageBoxResult;
    }

    /// <summary>Button sets: the value is MessageBoxWindow's Buttonnum.</summary>
    public static class EmbButton
    {
        public const int OK = 1;
        public const int YesNo = 2;
    }
}
