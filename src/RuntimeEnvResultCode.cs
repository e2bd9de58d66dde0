/// <summary>
/// Integer launch-result codes; ReleaseFile reports DATA_BAD with its failure event.
/// </summary>
public class RuntimeEnvResultCode
{
    public const int OK = 0;
    public const int DATA_BAD = 1;
    public const int SPACE_NOT_ENOUGH = 2;
    public const int ENV_CHECK_FAIL = 3;
    public const int NEED_RELEASE_FILE = 4;
}
