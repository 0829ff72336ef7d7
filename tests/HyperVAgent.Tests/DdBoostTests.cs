using System;
using System.Linq;
using System.Runtime.InteropServices;
using DDBoost.Enums;
using Xunit;

namespace HyperVAgent.Tests
{
    public class DdBoostTests
    {
        [Fact]
        public void NativeValues_KeepTheirCodesAndLayout()
        {
            // Native codes cross the interop boundary as ints: each must name one member only.
            var values = Enum.GetValues(typeof(ErrorNo)).Cast<int>().ToList();
            Assert.Equal(values.Count, values.Distinct().Count());
            Assert.Equal(0, (int)ErrorNo.DD_ERR_NONE);
            Assert.Equal(5056, (int)ErrorNo.DD_ERR_EXIST);
            Assert.Equal(5009, (int)ErrorNo.DD_ERR_IO);
            Assert.Equal(5957, (int)ErrorNo.DD_ERR_ALREADY_SET);
            Assert.InRange((int)ErrorNo.DD_ERR_SMALL_FILE_IO_OPERATION_UNSUPPORTED, 1, 4999);

            // Path is two pointers to ANSI C strings.
            Assert.Equal(2 * IntPtr.Size, Marshal.SizeOf<DDBoost.Structs.Path>());
        }
    }
}
