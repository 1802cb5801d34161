/*
 * Holds a client code plus QType and Detail strings for one feedback entry.
 */
namespace VelroDex
{
    public class FeedbackInfo
    {

        /// <summary>
        ///客户端代码
        /// </summary>
        public string TaxpayerSeq { get; set; }

        public string QType { get; set; }

        public string Detail { get; set; }
    }
}
