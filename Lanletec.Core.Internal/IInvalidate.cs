/*
 * A single Invalidate call, which InvalidateTask runs while logging any exception it throws.
 */
namespace Lanletec.Core.Internal
{
    public interface IInvalidate
    {
        void Invalidate();
    }
}
