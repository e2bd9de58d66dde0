/// <summary>
/// Stages of the game procedure; GPS_NONE, being zero, is the default.
/// </summary>
public enum GameProcedureState
{
    GPS_NONE,
    GPS_AUTO_PATCH,
    GPS_UPDATE_FINISH,
    GPS_RELOGIN,
    GPS_GAME,
}
