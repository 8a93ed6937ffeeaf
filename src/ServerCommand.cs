/*
 * Defines integer codes as constants: the outer class holds one numbered set of commands grouped
 * into bands, and two nested classes each hold their own separate set. Because every member is
 * const, its value is compiled into any code that reads it, so changing a number means rebuilding
 * every caller. No state is kept and no call order is involved.
 */
using UnityEngine;

public class ServerCommand
{
    /// <summary>
    /// Every code in this class is distinct, but the numbers are not contiguous. Values such as 7,
    /// 9, 11 and 20 are left unused, so a new code must be checked against all existing ones before
    /// a value is picked.
    /// </summary>
    public const int LOAD_BATTLE_LOG = 4;
    public const int ADD_EMAIL = 5;
    public const int LOAD_FROM_EMAIL = 6;
    public const int LOAD_ACHIEVEMENTS = 8;
    public const int LOAD_FACEBOOK_FRIENDS = 10;
    public const int REQUEST_EMAIL_PASSWORD_RESET = 12;
    public const int RESET_EMAIL_PASSWORD = 13;
    public const int RELEASE_TROOPS = 14;
    public const int BUILD_CLAN_CASTLE = 15;
    public const int CHECK_USERNAME = 16;
    public const int PING = 17;
    public const int GET_USER_PROFILE = 18;
    public const int SAVE_LOG = 19;

    /// <summary>
    /// Codes 21 to 44 form an unbroken run, so the next free number in this band is 45.
    /// </summary>
    public const int CREATE_CLAN = 21;
    public const int LIST_CLANS = 22;
    public const int LOAD_CLAN = 23;
    public const int JOIN_CLAN = 24;
    public const int LEAVE_CLAN = 25;
    public const int SEND_CLAN_MESSAGE = 26;
    public const int EDIT_CLAN = 27;
    public const int SEARCH_CLANS = 28;
    public const int CHANGE_CLAN_ROLE = 29;
    public const int KICK_CLAN_MEMBER = 30;
    public const int LOGIN_CLAN = 31;
    public const int ACCEPT_JOIN_CLAN_REQUEST = 32;
    public const int REJECT_JOIN_CLAN_REQUEST = 33;
    public const int LOAD_CLAN_MESSAGES = 34;
    public const int LIST_PLAYERS = 35;
    public const int LIST_PUBLIC_CLANS = 36;
    public const int REQUEST_CLAN_TROOPS = 37;
    public const int DONATE_CLAN_TROOPS = 38;
    public const int GET_CLAN = 39;
    public const int INVITE_JOIN_CLAN = 40;
    public const int ACCEPT_INVITE_JOIN_CLAN = 41;
    public const int REJECT_INVITE_JOIN_CLAN = 42;
    public const int PAY_REQUEST_CLAN_TROOPS_NOW = 43;
    public const int LIST_LEAGUE_PLAYER = 44;

    /// <summary>
    /// This band spans 50 to 71 with gaps, for example 53 to 59 and 63, which are not assigned
    /// here.
    /// </summary>
    public const int LOAD_INBOX = 50;
    public const int ACCEPT_TOURNAMENT_REWARD = 51;
    public const int ACCEPT_LEAGUE_REWARD = 52;
    public const int LOAD_NOTICES = 60;
    public const int MARK_NOTICES = 61;
    public const int BATTLE_STATUS = 62;
    public const int GET_NEWS = 64;
    public const int PURCHASE = 70;
    public const int DAU = 71;

    /// <summary>
    /// Codes 80 to 92 run without gaps.
    /// </summary>
    public const int LOAD = 80;
    public const int SAVE = 81;
    public const int LOAD_OPPONENT = 82;
    public const int LOAD_OTHER = 83;
    public const int LOAD_REVENGE_OPPONENT = 84;
    public const int SAVE_AND_LOAD_OPPONENT = 85;
    public const int LOAD_REPLAY = 86;
    public const int LOAD_REPLAY_BYTE = 87;
    public const int LOAD_BY_GAMECENTER = 88;
    public const int GET_LINK_DEVICE_CODE = 89;
    public const int LOAD_BY_LINK_DEVICE_CODE = 90;
    public const int CHECK_GAME_SERVICE_ID = 91;
    public const int LOAD_BY_EMAIL_WITH_GAME_SERVICE_ID = 92;

    /// <summary>
    /// This band covers 100 to 111. The next band starts at 200, leaving 112 to 199 unassigned.
    /// </summary>
    public const int CLAN_WAR_MATCH = 100;
    public const int CLAN_WAR_MAP = 101;
    public const int CLAN_WAR_DONATE_TROOP = 102;
    public const int CLAN_WAR_SCOUT = 103;
    public const int CLAN_WAR_SAVE_GAME_STATE = 104;
    public const int CLAN_WAR_REMOVE_TROOP = 105;
    public const int CLAN_WAR_UPDATE_DONATE_MESSAGE = 106;
    public const int CLAN_WAR_GET_USERS = 107;
    public const int CLAN_WAR_INOUT_WAR = 108;
    public const int CLAN_WAR_CANCEL = 109;
    public const int CLAN_WAR_REMOVE = 110;
    public const int CLAN_WAR_LOG = 111;

    /// <summary>
    /// Codes 200 to 206 are contiguous and sit apart from the 100 band above.
    /// </summary>
    public const int CLAN_WAR_LOAD_OPPONENT = 200;
    public const int CLAN_WAR_LOAD_REPLAY = 201;
    public const int CLAN_WAR_LOAD_BATTLE_LOG = 202;
    public const int CLAN_WAR_UPDATE_BATTLE_PROGRESS = 203;
    public const int CLAN_WAR_SAVE_FIGHT = 204;
    public const int CLAN_WAR_HISTORY = 205;
    public const int CLAN_WAR_INFO = 206;

    /// <summary>
    /// Numbered 0 to 8 independently of the outer codes, so FIGHT and LOAD_BATTLE_LOG both equal 4.
    /// A bare int therefore does not show which set it came from.
    /// </summary>
    public class SaveType
    {
        public const int ALL = 0;
        public const int CAMPAIGN = 1;
        public const int DEVICE = 2;
        public const int FACEBOOK = 3;
        public const int FIGHT = 4;
        public const int DEVICE_INFO_AND_CURRENCY = 5;
        public const int CHANGES_ONLY = 6;
        public const int FIGHT_BYTE = 7;
        public const int SAVE_LAYOUTS = 8;
    }

    /// <summary>
    /// Holds only 0 and 1, which overlap the numbering of both other sets.
    /// </summary>
    public class Platform
    {
        public const int IOS = 0;
        public const int ANDROID = 1;
    }
}
