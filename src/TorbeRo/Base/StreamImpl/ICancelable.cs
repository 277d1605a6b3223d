using System;

namespace TorbeRo.Base.StreamImpl
{
    /// <summary>Something a run can cancel; WasCancelled is raised once when it is cancelled.</summary>
    public interface ICancelable
    {
        bool Cancelled { get; }

        event EventHandler WasCancelled;

        void Cancel();
    }
}
