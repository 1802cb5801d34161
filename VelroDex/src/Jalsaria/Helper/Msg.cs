/*
 * Holds a numeric code and message text along with taxpayer, organization and disc identifiers.
 */
namespace Jalsaria.Helper
{
    public class Msg
    {
        public int Code { get; set; }
        public string MsgData { get; set; }
        public string TaxpayerId { get; set; }
        public string OrgName { get; set; }
        public string DiscId { get; set; }
    }
}
