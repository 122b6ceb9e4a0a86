/*
 * Letter case for a character field: as given, upper or lower.
 */
namespace Market.Lib.Persistence.Database.Map
{
    public enum FieldCharCase
    {
        Normal,
        Upper,
        Lower
    }
}
