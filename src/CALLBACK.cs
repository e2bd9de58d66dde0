/// <summary>
/// Handler of an Eventer event: gets the arguments given to Eventer.Fire.
/// </summary>
public delegate void CALLBACK(object[] args);
