/*
 * Forwards cancellation one way: when the secondary cancelable raises WasCancelled, the primary is
 * cancelled, and Dispose detaches that handler so the primary stops following the secondary.
 */
using System;
using TorbeRo.Base.StreamImpl;

public class CancelLink: IDisposable
{
    #region private memebers

    private ICancelable _settingsCancelable;
    private ICancelable _canceller;

    /// <summary>
    /// Kept as one delegate instance so Dispose removes exactly the handler the constructor added;
    /// a fresh lambda in Dispose would not match and would stay subscribed.
    /// </summary>
    private readonly EventHandler _wasCanceledHandler;

    public CancelLink(ICancelable settingsCancelable, ICancelable canceller)
    {
        _wasCanceledHandler = (s, e) => settingsCancelable.Cancel();

        Primary = settingsCancelable;
        Secondary = canceller;

        if (canceller != null)
            canceller.WasCancelled += _wasCanceledHandler;
    }

    #endregion

    #region public methods

    public ICancelable Primary
    {
        get
        {
            return _settingsCancelable;
        }
        private set
        {
            _settingsCancelable = value;
        }
    }

    public ICancelable Secondary
    {
        get
        {
            return _canceller;
        }
        private set
        {
            _canceller = value;
        }
    }

    public void Dispose()
    {
        if (Secondary != null)
            Secondary.WasCancelled -= _wasCanceledHandler;
    }

    #endregion
}
