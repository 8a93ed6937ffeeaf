// A campaign map's data as ChapterManager reads it is the campaign's CampaignData.
global using CampaignAvatarData = CampaignData;
