/*
 * Exception whose message reads "Virtual Machine '<value>' not found" for the given value.
 */
using System;

namespace HyperV_Agent.Exceptions
{
    public class VirtualMachineNotFoundException : Exception
    {
        public VirtualMachineNotFoundException(string vmNameOrId) : base($"Virtual Machine '{vmNameOrId}' not found")
        {
        }
    }
}
