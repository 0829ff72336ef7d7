// Stand-in for DiscUtils.Vhdx (not served here): only the type that Startup names to register its
// assembly with DiscUtils. It implements no disk format, so VHDX images are not recognised.
namespace DiscUtils.Vhdx
{
    public sealed class Disk
    {
    }
}
