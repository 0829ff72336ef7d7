/*
 * Turns the output of a PowerShell method call into a JobMethodResult by reading ReturnValue and
 * Job from the last returned object. The job type and instance ID are then sliced out of the Job
 * text. Any failure while parsing yields a result whose returnValue is 0 and whose other fields
 * are unset.
 */
using System;
using System.Linq;
using System.Management.Automation;
using System.Threading.Tasks;
using HyperVAgent.model;

namespace HyperV_Agent.PowerShell.HyperV.VmUtils
{
    public class JobMethodResultMapper
    {
        public static JobMethodResult MapFromInvoke(Task<PSDataCollection<PSObject>> invokeResult)
        {
            // This blocks on the task, so a faulted task throws here, before the try below.
            var result = invokeResult.Result.LastOrDefault();
            string value;
            JobMethodResult returnResult;
            try
            {
                value = result?.Properties["Job"]?.Value?.ToString() ?? "";
                returnResult = new JobMethodResult
                {
                    returnValue = uint.Parse(result?.Properties["ReturnValue"]?.Value?.ToString() ?? string.Empty),
                    jobType = GetJobType(value),
                    jobInstanceID = GetJobInstanceId(value)
                };
            }
            catch
            {
                returnResult = new JobMethodResult { returnValue = 0 };
            }

            return returnResult;
        }

        private static string GetJobType(string value)
        {
            var beginPos = value.IndexOf(':');
            var endPos = value.IndexOf('.');
            // The type is the text between the first ':' and the first '.', so "ns:JobType.Key"
            // gives "JobType"; no ':', no '.' or nothing between them gives an empty string.
            if ((beginPos == -1) || (beginPos >= endPos - 1)) return "";
            return value.Substring(beginPos + 1, endPos - beginPos - 1);
        }

        private static string GetJobInstanceId(string value)
        {
            var beginPos = value.IndexOf("InstanceID=");
            if ((beginPos == -1) || (beginPos == value.Length)) return "";
            // This skips the 11 characters of "InstanceID=" plus one more and drops the last
            // character of the string, so a value ending in InstanceID="abc" yields abc.
            return value.Substring(beginPos + 12, value.Length - beginPos - 13);
        }
    }
}
