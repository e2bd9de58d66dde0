/*
 * Holds string constants for the UI and effect layer: asset paths for panels, controls, loot
 * models and fonts, plus fixed names for scene nodes and panel objects. Every member is a
 * compile-time const, so code in other assemblies embeds the value when it is built and keeps the
 * old string until it is rebuilt. Paths are written relative, without file extensions.
 */
namespace Assets.Script.GameLogic
{
    class UIDefine
    {
        public const string BUILD_STATE_PREFAB = "UILayout/Building/UI_BuildState";
		public const string BUILD_REWARD_TIP_PREFAB	= "UILayout/Building/UI_BuildRewardTip";
        public const string BLOOD_PREFAB = "UILayout/BloodUp/BloodUp";
        public const string OPERATION_LAYER_PREFAB = "GameLogic/OptSystem";
        public const string PANEL_BATTLE_UI = "UILayout/Battle/BattlePanel";
        public const string PANEL_OSD_UI = "UILayout/OSD/PanelOSD";
        public const string PANEL_SELECT_ACTOR_UI = "UILayout/Battle/SelectActorPanel";

        public const string PANEL_SERVERLIST_UI = "UILayout/Login/PanelSeverList";
        public const string PANEL_MISSION_WIN_UI = "UILayout/Battle/PanelMissionComplete";
        public const string PANEL_MISSION_FAILED_UI = "UILayout/Battle/PanelMissionFailed";

        public const string CONTROL_TEAM_ITEM = "UILayout/Controls/Battle/TeamPlayerItem";

        public const string DEFAULT_FONT_PATH = "Font/Content";

        #region LOOT_RES PATH
        /// <summary>
        /// All seven loot entries sit under the same Loot/ folder, so moving that folder means
        /// editing each of them.
        /// </summary>
        public const string LOOT_GO_BOX_GOLDEN = "Loot/loot_box_golden";
        public const string LOOT_GO_BOX_SILVER = "Loot/loot_box_silver";
        public const string LOOT_GO_BOX_STEAL       = "Loot/loot_box_steal";
        public const string LOOT_GO_BOX_WOOD        = "Loot/loot_box_wood";
        public const string LOOT_GO_BAG_DRAPERY     = "Loot/loot_bag_drapery";
        public const string LOOT_GO_MONEY_COIN = "Loot/loot_money_jinpan"; 
        public const string LOOT_PICK_UP_EFX        = "Loot/loot_pickup";
        #endregion

        /// <summary>
        /// These three are object or node names rather than asset paths, so they carry no folder
        /// part.
        /// </summary>
        public const string NGUI_MOVE_JOYSTICK = "NGUI_MOVE_JOYSTICK";
        public const string GO_SYNC_UI_DEFAULT = "GameObjectRoot";
        public const string ACTOR_SYNC_UI_NODE = "point_ground";

        public const string DEV_SDK_LOGIN_PREFAB    = "UILayout/Login/uiPanelLogin";
        public const string DEV_SDK_PAYMENT_PREFAB  = "UILayout/Internal/DevSDK/PanelDevSDKPayment";


        /// <summary>
        /// Unlike the other paths this one ends in a slash, so it works as a folder prefix to be
        /// joined with a file name, not as a complete path.
        /// </summary>
        public const string MOVIE_LETTER_BOX_PATH = "UILayout/Subtitle/";
        public const string MOVIE_LETTER_BOX_NAME = "_PANEL_LETTER_BOX";

        public const string AUTO_PATCH_PREFAB = "UILayout/Common/PanelAutoPatch";

        public const string GAME_LOADING_NAME       = "@GAME_LOADING_PANEL";
        public const string GUI_FONT_ASSETS         = "BinaryData/Assetbundle/UIFont";

        public const string UNLOAD_GAME_SCREEN_MASK = "UnloadGameMask";
    }
}
