// Ids of the events that the server pushes on the event service.
public enum ServerEventRequestCommandId
{
	E1x_KICK_OUT_CLAN = 1,
	E3x_DONATION = 3,
	E5x_FORCE_UPDATE = 5
}
