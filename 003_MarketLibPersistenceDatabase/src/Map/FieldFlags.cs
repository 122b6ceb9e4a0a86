namespace Market.Lib.Persistence.Database.Map
{
    /// <summary>
    /// Bit flags that are combined with |=. Unset is 0, which has no named member.
    /// </summary>
    public enum FieldFlags
    {
        HideInInsert = 1,
        HideInUpdate = 2,
        ValueIsSQL = 4,
        IgnoreNotNullConstraint = 8,
        IgnoreMaxSizeConstraint = 16
    }
}
