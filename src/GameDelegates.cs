/// <summary>
/// Delegate signatures for game events: per-second ticks, interface and screen changes, timer
/// expiry, finish data with rating, rating change and trophies, login and profile-loading progress.
/// </summary>
public delegate void EverySecondEvent();

public delegate void InterfaceValuesChangedEvent();

public delegate void OnScreenChangedEvent(int value);

public delegate void TimerExpiredEvent(string tID);

public delegate void UpdateFinishDataEvent(int rating, int ratingDelta, int trophy);

public delegate void loginSuccessfulEvent(bool exist);

public delegate void onLoginProgressEvent(float value);

public delegate void onProfileLoadingEvent(float value);

public delegate void profileLoadingDoneEvent();
