// The campaign maps the tutorial plays (FightScreen.campType): the colonial fort and the revenge map.
public static class ESCampaignType
{
	public const int TUTORIAL_COLONIAL = 11, REVENGE = 20;
}
