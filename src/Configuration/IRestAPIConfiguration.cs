/*
 * Exposes the REST service settings; FromFile reloads them from a chosen folder and file.
 */
namespace GaldaLor.DataProtection.Common.Utils.Configuration
{
    public interface IRestAPIConfiguration
    {
        RestAPIConfigParameter ConfigParameters { get; }

        IRestAPIConfiguration FromFile(string path, string fileName);
    }
}
