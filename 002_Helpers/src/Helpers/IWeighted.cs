/*
 * Declares a read-write integer Weight that implementing types expose.
 */
namespace Helpers
{
    public interface IWeighted
    {
        int Weight { get; set; }
    }
}
