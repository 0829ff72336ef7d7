/*
 * Holds an unsigned 32-bit return value, which derived results extend with more fields.
 */
using System;

namespace HyperVAgent.model
{
    public class MethodResult
    {
        public UInt32 returnValue { get; set; }
    }
}
