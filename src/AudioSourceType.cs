/// <summary>
/// Three audio source kinds, matching AudioManager's BGM, Event and CV sources.
/// </summary>
public enum AudioSourceType
{
    TYPE_BGM,
    TYPE_EVENT_SFX,
    TYPE_CV,
}
