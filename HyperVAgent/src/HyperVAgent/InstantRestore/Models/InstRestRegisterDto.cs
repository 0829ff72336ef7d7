/*
 * Empty data class with only a parameterless constructor and no state.
 */
using HyperVAgent.Wmi;

namespace HyperVAgent.InstantRestore.Models
{
    public class InstRestRegisterDto
    {
        public InstRestRegisterDto() { }
    }
}
