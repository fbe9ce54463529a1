/*
 * Lists two application contexts, VCenter and NdasCloud.
 */
namespace GaldaLor.DataProtection.Common.Utils.Filters
{
    public enum ApplicationContext
    {
        VCenter,
        NdasCloud,
    }
}
