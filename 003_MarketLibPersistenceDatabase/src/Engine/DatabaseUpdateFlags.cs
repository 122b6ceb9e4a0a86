/*
 * Options for a database update; the values are distinct bits that can be combined.
 */
namespace Market.Lib.Persistence.Database.Engine
{
    public enum DatabaseUpdateFlags
    {
        Default = 0,
        CheckNonExistentObject = 1,
        CheckDataType = 2
    };
}
