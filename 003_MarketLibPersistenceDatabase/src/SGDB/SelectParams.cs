/*
 * Holds the optional SQL fragments and many-to-many detail that CustomSGDB.GetSelect adds to a
 * select. The helper extensions read each one and return null when the whole SelectParams is null,
 * so callers may pass no parameters at all.
 */
using Market.Lib.Persistence.Database.Map;

namespace Market.Lib.Persistence.Database.SGDB
{
    public class SelectParams
    {
        public string Where { get; set; }

        public string GroupBy { get; set; }

        public string OrderBy { get; set; }

        public FieldDetail FieldDetail { get; set; }
    }

    public static class SelectParamsHelper
    {
        public static string GetWhere(this SelectParams pars)
        {
            return (pars != null ? pars.Where : null);
        }

        public static string GetGroupBy(this SelectParams pars)
        {
            return (pars != null ? pars.GroupBy : null);
        }

        public static string GetOrderBy(this SelectParams pars)
        {
            return (pars != null ? pars.OrderBy : null);
        }

        public static FieldDetail GetFieldDetail(this SelectParams pars)
        {
            return (pars != null ? pars.FieldDetail : null);
        }
    }
}
