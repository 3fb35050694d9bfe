/*
 * Manager subclass that adds no members of its own.
 */
namespace BaseFramework
{
    public class TimerManager : Manager
    {
    }
}
