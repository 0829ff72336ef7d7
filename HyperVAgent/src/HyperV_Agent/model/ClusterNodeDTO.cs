namespace HyperV_Agent.model
{
    /// <summary>
    /// One cluster node; id is upper-cased where ScvmFacade fills it.
    /// </summary>
    public class ClusterNodeDTO
    {
        public string id { get; set; }

        public string fullyQualifiedDomainName { get; set; }

        /// <summary>
        /// ComputerName - hostname, FQN or ip address computer
        /// </summary>
        public string computerName { get; set; }
    }
}
