/*
 * Adds a job type and job instance ID to the numeric return-value result.
 */
namespace HyperVAgent.model
{
    public class JobMethodResult : MethodResult
    {
        public string jobType { get; set; }
        public string jobInstanceID { get; set; }
        public static JobMethodResult GetNewJob()
        {
            // Both strings start empty rather than null.
            return new JobMethodResult { jobInstanceID = string.Empty, jobType = string.Empty };
        }
    }
}
