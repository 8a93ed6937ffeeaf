using Sfs2X.Entities.Data;
using UnityEngine;

// Confirms kicking a member out of the clan, with a message to them (data: the member, ClanUserInfo.ToSFSObject); the answer closes it (SFSExtraCallbackHandler).
public class UIPopupKickOutClanMember : Popup
{
	ISFSObject member;
	UIInput input;
	bool isSending;

	public override void Init (object[] data)
	{
		member = (ISFSObject)data [0];
		isSending = false;
		thisTransform = transform;
		Transform t = thisTransform.Find ("Input");
		input = t != null ? t.GetComponent<UIInput> () : null;
		t = thisTransform.Find ("Name");
		if (t != null) t.GetComponent<UILabel> ().text = Utils.ChatUnescape (member.GetUtfString ("name"));
		WireButtons ("EventKickOut");
	}

	void EventKickOut ()
	{
		if (isSending) return;
		isSending = true;
		SFSConnector.Self.KickOutClanMember (AccountManager.clanId, member.GetUtfString ("userId"), input != null ? input.text : string.Empty, member.GetInt ("leagueLevel"),
			SFSExtraCallbackHandler.Instance.gameObject, "KickOutClanMemberSucceeded", "KickOutClanMemberFailed");
	}
}
