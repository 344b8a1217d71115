// Stand-in for Caliburn.Micro's IWindowManager/WindowManager. This program only binds them in
// its container and calls no member, so they have none.
namespace Caliburn.Micro
{
    public interface IWindowManager
    {
    }

    public class WindowManager : IWindowManager
    {
    }
}
