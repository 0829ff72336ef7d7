namespace HyperV_Agent.model
{
    /// <summary>
    /// Identifies a machine and the computer it runs on.
    /// </summary>
    public class VmInformationDTO
    {
        public string name { get; set; }
        public string id { get; set; }
        /// <summary>
        /// ComputerName - hostname or ip address computer
        /// </summary>
        public string computerName { get; set; }

        public string computerInstanceId { get; set; }
    }
}
