// Server answers to linking a game service account; the error is ServerError.ALREADY_LINK_GAME_SERVICE.
public enum MFBResponseTypes
{
	MFB_RESPONSE_ERR_ALREADY_LINK_WITH_ANOTHER = 115
}
