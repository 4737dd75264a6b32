/*
 * Card brands. Empty is first, so it is the enum default value 0, and Other is last.
 */
namespace POSLink2.Const
{
    public enum CardType
    {
        Empty,
        Visa,
        MasterCard,
        Amex,
        Diners,
        Discover,
        Jcb,
        EnRoute,
        Extended,
        VisaFleet,
        MasterCardFleet,
        FleetOne,
        Fleetwide,
        Fuelman,
        Gascard,
        Voyager,
        WrightExpress,
        Interac,
        Cup,
        Maestro,
        Sinclair,
        Other
    }
}
