/// <summary>
/// Declares plain enumerations with no behavior of their own. Members without an explicit value
/// take their position in declaration order, counting from zero or from one more than the member
/// before them. Members given explicit numbers keep those numbers. Reordering or inserting members
/// therefore changes any value that is stored or exchanged as an integer.
/// </summary>
public enum AN_Bool
{
	Yes, 
	No
}

public enum AN_CameraCaptureType
{
	Thumbnail, 
	FullSizePhoto
}

public enum AN_InAppType
{
	Consumable, 
	NonConsumable, 
	Subscription
}

public enum AN_LicenseRequestResult
{
	/// <summary>
	/// Declaration order fixes the values 0 through 9 noted in the trailing comments, so inserting
	/// a member shifts every later value.
	/// </summary>
	RESULT_LICENSED, //0
	RESULT_RETRY, //1
	RESULT_NOT_LICENSED, //2
	ERROR_CHECK_IN_PROGRESS, //3
	ERROR_INVALID_PACKAGE_NAME, //4
	ERROR_INVALID_PUBLIC_KEY, //5
	ERROR_MISSING_PERMISSION, //6
	ERROR_NON_MATCHING_UID, //7
	ERROR_NOT_MARKET_MANAGED, //8
	ERROR_UNKNOWN //9
}

public enum AN_PermissionState
{
	/// <summary>
	/// Granted is 0, so default(AN_PermissionState) reads as granted.
	/// </summary>
	PERMISSION_GRANTED = 0, 
	PERMISSION_DENIED = -1
}

public enum AN_PlusBtnAnnotation
{
	ANNOTATION_NONE = 0, 
	ANNOTATION_BUBBLE = 1, 
	ANNOTATION_INLINE = 2
}

public enum AN_PlusBtnSize
{
	SIZE_SMALL = 0, 
	SIZE_MEDIUM = 1, 
	SIZE_TALL = 2, 
	SIZE_STANDARD = 3
}

public enum AN_PushNotificationService
{
	Google, 
	OneSignal, 
	Parse
}

public enum AN_SoomlaEventType
{
	/// <summary>
	/// Values start at 1, so the default value 0 matches no named member.
	/// </summary>
	SOOMLA_EVENT_STARTED = 1, 
	SOOMLA_EVENT_FINISHED = 2, 
	SOOMLA_EVENT_CNACELED = 3, 
	SOOMLA_EVENT_FAILED = 4
}

public enum AN_SoomlaSocialProvider
{
	/// <summary>
	/// Values start at 1, so the default value 0 matches no named member.
	/// </summary>
	FACEBOOK = 1, 
	TWITTER = 2, 
	GOOGLE = 3, 
	INSTAGRAM = 4
}
public enum AdroidActivityResultCodes
{
	/// <summary>
	/// RESULT_OK is -1 and RESULT_CANCELED is 0, so a default value reads as canceled.
	/// </summary>
	RESULT_OK = -1, 
	RESULT_CANCELED = 0, 
	RESULT_FIRST_USER = 1
}

public enum AndroidCameraImageFormat
{
	JPG,
	PNG
}

public enum AndroidDialogResult
{
	/// <summary>
	/// YES is pinned at 0 and the rest follow in order: NO is 1 and CLOSED is 5.
	/// </summary>
	YES = 0, 
	NO, 
	RATED, 
	REMIND, 
	DECLINED, 
	CLOSED
}

public enum AndroidMonth
{
	/// <summary>
	/// JANUARY is 0, so DECEMBER is 11.
	/// </summary>
	JANUARY, 
	FEBRUARY, 
	MARCH, 
	APRIL, 
	MAY, 
	JUNE, 
	JULY, 
	AUGUST, 
	SEPTEMBER, 
	OCTOBER, 
	NOVEMBER, 
	DECEMBER
}

public enum FB_AppRequestState
{
	Pending, 
	Deleted
}

public enum FB_Gender
{
	/// <summary>
	/// Starts at 1, so default(FB_Gender) is 0 and matches neither member.
	/// </summary>
	Male = 1,
	Female = 2
}

public enum FB_HttpMethod
{
	GET, 
	POST, 
	DELETE
}

public enum FB_PermissionStatus
{
  Granted,
  Declined
}

public enum FB_ProfileImageSize
{
	large, 
	normal, 
	small, 
	square
}

public enum FB_RequestActionType
{
	Send, 
	AskFor, 
	Turn, 
	Undefined
}

public enum GADBannerSize
{
	/// <summary>
	/// Starts at 1, so the default value 0 matches no named member.
	/// </summary>
	BANNER = 1, 
	SMART_BANNER = 2, 
	FULL_BANNER = 3, 
	LEADERBOARD = 4, 
	MEDIUM_RECTANGLE = 5
}

public enum GADInAppResolution
{
	RESOLUTION_SUCCESS, 
	RESOLUTION_FAILURE, 
	RESOLUTION_INVALID_PRODUCT, 
	RESOLUTION_CANCELLED
}

public enum GPAchievementState
{
	STATE_UNLOCKED, 
	STATE_REVEALED, 
	STATE_HIDDEN
}

public enum GPAchievementType
{
	TYPE_STANDARD, 
	TYPE_INCREMENTAL
}

public enum GPBoardTimeSpan
{
	/// <summary>
	/// Declared in descending order, but the values still come from the explicit numbers, so TODAY
	/// is 0 and is the default.
	/// </summary>
	ALL_TIME = 2, 
	WEEK = 1, 
	TODAY = 0
}

public enum GPCollectionType
{
	GLOBAL, 
	FRIENDS
}

public enum GPConnectionState
{
  STATE_UNCONFIGURED,
  STATE_DISCONNECTED,
  STATE_CONNECTING,
  STATE_CONNECTED
}

public enum GPLogLevel
{
	VERBOSE,
	INFO,
	WARNING,
	ERROR
}

public enum GP_AppStateStatusCodes
{
	STATUS_OK = 0, 
	STATUS_INTERNAL_ERROR = 1, 
	STATUS_CLIENT_RECONNECT_REQUIRED = 2, 
	STATUS_NETWORK_ERROR_STALE_DATA = 3, 
	STATUS_NETWORK_ERROR_NO_DATA = 4, 
	STATUS_NETWORK_ERROR_OPERATION_DEFERRED = 5, 
	STATUS_NETWORK_ERROR_OPERATION_FAILED = 6, 
	STATUS_DEVELOPER_ERROR = 7, 
	/// <summary>
	/// Values jump from 7 to 14 and later to 2000, so only the listed numbers are named.
	/// </summary>
	STATUS_INTERRUPTED = 14, 
	STATUS_TIMEOUT = 15, 
	STATUS_WRITE_OUT_OF_DATE_VERSION = 2000, 
	STATUS_WRITE_SIZE_EXCEEDED = 2001, 
	STATUS_STATE_KEY_NOT_FOUND = 2002, 
	STATUS_STATE_KEY_LIMIT_EXCEEDED = 2003
}

public enum GP_GamesActivityResultCodes
{
	RESULT_OK = -1, 
	RESULT_CANCELED = 0, 
	RESULT_FIRST_USER = 1, 
	RESULT_RECONNECT_REQUIRED = 10001, 
	RESULT_SIGN_IN_FAILED = 10002, 
	RESULT_LICENSE_FAILED = 10003, 
	RESULT_APP_MISCONFIGURED = 10004, 
	RESULT_LEFT_ROOM = 10005, 
	RESULT_NETWORK_FAILURE = 10006, 
	RESULT_SEND_REQUEST_FAILED = 10007, 
	RESULT_INVALID_ROOM = 10008
}

public enum GPGameRequestType
{
	TYPE_GIFT = 1, 
	/// <summary>
	/// Has no explicit value, so it takes 2, one more than TYPE_GIFT.
	/// </summary>
	TYPE_WISH
}
