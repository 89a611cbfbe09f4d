/*
 * Runs registered callbacks on multiples of one timer interval. Each IScheduler tick advances a
 * counter; under a lock, callbacks that are due are collected and rescheduled, and they are
 * invoked after the lock is released. Registration, Dispose and the tick handler share that lock,
 * and the counter wraps back to zero so it stays bounded.
 */
using System;
using System.Collections.Generic;

using BRITEZA.PlatformControl.Interface;
using BRITEZA.PlatformControl.Logging;

namespace BRITEZA.PlatformControl.Scheduler;

public sealed class TaskSchedulerService : IDisposable
{
    private sealed class TimerAction
    {
        public int IntervalTicks;
        public int NextExecutionTick;
        public Action Action = null!;
    }

    private readonly IScheduler _timer;
    private int _currentTick;
    private readonly List<TimerAction> _actions = new();
    private readonly object _lock = new();

    /// <summary>
    /// baseIntervalMs is the length of one tick, so an action registered with intervalTicks 5 at
    /// the default of 1000 runs every fifth tick, that is every 5000 ms of timer interval.
    /// </summary>
    public TaskSchedulerService(IScheduler timer, int baseIntervalMs = 1000)
    {
        _timer = timer ?? throw new ArgumentNullException(Resources.TaskSchedulerService.aw());
        _timer.Interval = TimeSpan.FromMilliseconds(baseIntervalMs);
        _timer.Tick += Timer_Tick;
    }

    public void RegisterAction(Action action, int intervalTicks)
    {
        if (action == null) throw new ArgumentNullException(Resources.TaskSchedulerService.aX());
        if (intervalTicks <= 0) throw new ArgumentOutOfRangeException(Resources.TaskSchedulerService.ax());

        lock (_lock)
        {
            // The first run comes intervalTicks after the current tick: an action registered at
            // tick 7 with interval 3 runs at ticks 10, 13, 16 and so on.
            _actions.Add(new TimerAction
            {
                IntervalTicks = intervalTicks,
                NextExecutionTick = _currentTick + intervalTicks,
                Action = action
            });
        }
    }

    public void Start() => _timer.Start();
    public void Stop() => _timer.Stop();

    private void Timer_Tick(object? sender, EventArgs e)
    {
        List<TimerAction>? actionsToExecute = null;

        lock (_lock)
        {
            _currentTick++;

            foreach (var action in _actions)
            {
                if (_currentTick >= action.NextExecutionTick)
                {
                    actionsToExecute ??= new List<TimerAction>();
                    actionsToExecute.Add(action);

                    // Re-calcular permit retrasos
                    action.NextExecutionTick = _currentTick + action.IntervalTicks;
                }
            }

            // Limpiar overflow
            if (_currentTick >= 60000)
            {
                // Example: an action with interval 5 that fires at tick 60000 is set to 60005, and
                // the reset turns that into 5, so it still runs five ticks later. Every entry is
                // due after the current tick at this point, so Math.Max keeps each value at 1 or
                // more.
                _currentTick = 0;
                foreach (var action in _actions)
                {
                    action.NextExecutionTick = Math.Max(1, action.NextExecutionTick - 60000);
                }
            }
        }

        // Ejecutar fuera del lock para no bloquear el tick
        if (actionsToExecute == null) return;
        foreach (var action in actionsToExecute)
        {
            // Each callback has its own try block, so a throwing callback is logged with its stack
            // trace and the rest still run on this tick.
            try
            {
                action.Action.Invoke();
            }
            catch (Exception ex)
            {
                PlatformLog.LogError($"{Resources.TaskSchedulerService.aY()}{ex.Message}{Resources.TaskSchedulerService.l()}{ex.StackTrace}");
            }
        }
    }

    public void Dispose()
    {
        // The handler is unhooked before the timer stops, then the list is cleared under the lock;
        // registered callbacks are dropped without being run.
        _timer.Tick -= Timer_Tick;
        _timer.Stop();

        lock (_lock)
        {
            _actions.Clear();
        }
    }

    private sealed class ActionRegistration : IDisposable
    {
        private readonly TaskSchedulerService _owner;
        private TimerAction? _action;

        public ActionRegistration(TaskSchedulerService owner, TimerAction action)
        {
            _owner = owner;
            _action = action;
        }

        public void Dispose()
        {
            var action = _action;
            if (action == null) return;

            lock (_owner._lock)
            {
                _owner._actions.Remove(action);
            }

            _action = null;
        }
    }
}
