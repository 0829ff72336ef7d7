/*
 * Pairs a Name with a Guid, both kept as unvalidated strings.
 */
namespace HyperV_Agent.model
{
    public class NameAndGuidDTO
    {
        public string Name { get; set; }
        public string Guid { get; set; }
    }
}
