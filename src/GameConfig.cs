/*
 * Compile-time constants shared across the game: a path-point radius in metres, AI update
 * intervals, resource paths, two-character CSV separator strings, config field key names and a
 * gateway port number.
 */
using System;

public sealed class GameConfig {
    /// <summary>
    /// 单位：米
    /// </summary>
    public const float PATHPOINT_RADIUS = 10;

    //AI帧间隔，1帧=0.016秒
    public const float AI_FAST_UPDATE = 0.0166666675f;
    public const float AI_NORMAL_UPDATE = 0.1f;

    //角色动作目录
    public const string ACTOR_FOLDER = "Actor/";

    public const string CSV_SPLIT = "/c";

    public const string CSV_LINE = "/b";

    public const string VERSION_FILENAME = "Config/Version";

    public const string CONFIG_FILENAME = "Config/Config";

    public const string VERSION_FIELDNAME = "ver";

    public const string BUNDLE_VERSION_CODE_FIELDNAME = "build";

    public const string ADT_PACKAGENAME_FIELDNAME = "adtPackageName";

    public const string BUNDLE_IDENTIFIER_FIELDNAME = "iosBundleIdentifier";

    public const string PRODUCT_NAME_FIELDNAME = "productName";

    public const string CDN_URL_FIELDNAME = "cdnUrl";

    public const string SDK_V2_GAMEID = "v2GameId";

    public const string BUG_REPORT_URL_FIELDNAME = "bugReportUrl";

    public const string BUG_MAX_LENGTH_FIELDNAME = "bugMaxLength";

    public const string DIR_SERVER_URL_FIELDNAME = "serverListUrl";

    public const string ACTOR_SERVER_URL_FIELDNAME = "actorListUrl";

    public const string NOTICE_SERVER_URL_FIELDNAME = "noticeServerUrl";

    public const string SERVER_PORT_FIELDNAME = "serverPort";

    public const int GATEWAY_PORT = 15751;
}
