namespace Market.Lib.Persistence.Database.Map
{
    /// <summary>
    /// Bit flags that are combined with |=. Unset is None (0).
    /// </summary>
    public enum FieldFlags
    {
        None = 0,
        HideInInsert = 1,
        HideInUpdate = 2,
        ValueIsSQL = 4,
        IgnoreNotNullConstraint = 8,
        IgnoreMaxSizeConstraint = 16
    }
}
