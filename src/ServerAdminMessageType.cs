// Ids of the server's admin messages.
public enum ServerAdminMessageType
{
	MAINTAIN_SERVER = 1
}
