// Stand-in for the platform: receiving steps of a transfer bill.
namespace Cloud.Domain.BusinessLogic
{
    public enum EnumFormSureType
    {
        FormSure_GetChkSure = 1,
        调拨收货审核 = FormSure_GetChkSure,
        FormSure_UnChkGetSure = 2,
        调拨反收货审核 = FormSure_UnChkGetSure,
        FormSure_GetSure = 3,
        调拨收货登帐 = FormSure_GetSure,
        FormSure_UnGetSure = 4,
        调拨反收货登帐 = FormSure_UnGetSure
    }
}
