/*
 * License tiers Bronze, Silver and Gold, which get the values 0, 1 and 2 from their declaration
 * order.
 */
namespace ZalneLia
{
    public enum LicenseType
    {
        Bronze,
        Silver,
        Gold
    }
}
