/*
 * Reads the first value of a named HTTP request header, returning null for a null request or an
 * absent header, since the exception GetValues throws is swallowed.
 */
using System.Linq;
using System.Net.Http;

namespace HyperV_Agent.Utilities
{
    public static class RequestTools
    {
        public static string GetHeaderVal(HttpRequestMessage request, string paramName)
        {
            try
            {
                return request?.Headers?.GetValues(paramName)?.FirstOrDefault();
            }
            catch
            {
                return null;
            }
        }
    }
}
