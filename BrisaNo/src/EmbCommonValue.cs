namespace BrisaNo
{
    /// <summary>
    /// The answer of the last yes/no box, set by the Yes and No handlers and read by the callers.
    /// </summary>
    public static class EmbCommonValue
    {
        public static bool MessageBoxResult;
    }

    /// <summary>Button sets by the callers' names: the value is MessageBoxWindow's Buttonnum.</summary>
    public static class MessageType
    {
        public const int AllButton = 1;
        public const int YesOrNo = 2;
    }

    public static class EmbButton
    {
        public const int OK = 1;
        public const int YesNo = 2;
    }

    public partial class MessageBoxWindow
    {
        public static class ButtonType
        {
            public const int OnlyEnter = 1;
        }
    }
}
