/*
 * A timer abstraction with a write-only Interval, a Tick event, and Start and Stop.
 */
namespace BRITEZA.PlatformControl.Interface;

public interface IScheduler
{
    TimeSpan Interval { set; }
    event EventHandler? Tick;
    void Start();
    void Stop();
}
