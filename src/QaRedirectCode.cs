/// <summary>
/// Result codes of a QA redirect; OK, being zero, is the default.
/// </summary>
public enum QaRedirectCode
{
    OK,
    XmlQaNodeNotConfig,
    DispatchServerIpInvalid,
    BinNotFound,
}
