using UnityEngine;

// Game-wide settings and the state of the session that every screen reads.
public class Global
{
	public enum AttackType { ATTACK_TYPE_BUILDING_FIRE = 0, ATTACK_TYPE_KING = 1, ATTACK_TYPE_QUEEN = 2, ATTACK_TYPE_SHOOT = 3, ATTACK_TYPE_QUICK_SAND = 4, ATTACK_TYPE_HERB_ABILITY = 6 }
	public enum ResourceType { RES_TYPE_GRAVE = (int)TileObject.Type.TOMB_STONE, RES_TYPE_TUTORIAL_GRAVE = (int)TileObject.Type.DARK_TOMB_STONE }
	public enum TileType { TILE_OBSTACLE }

	public static bool isProd = true;
	public static bool isCheat = false;
	public static string platform = "android";
	public static string uiPrefabPath = "Prefabs/Screens/UI/";
	public static string prefabBuilding = "Prefabs/TileObjects/Buildings/";
	public static string prefabUnit = "Prefabs/Units/";
	public static float cameraScreenWidth, cameraScreenHeight;
	public static bool isTablet, isUHD, shouldPlayComic, sourceFileChanged, isFlurryStarted, isInappBillingAvailable;
	public static System.Random systemRandom = new System.Random ();

	public static bool isOnGameScreen, isOnFightScreen, isViewingOther, isEditMode, isScreenLoaded, backFromFight;
	public static bool isAnimatingPopup, isClosingPopup, openingPopup, openingShopOrCampaign, isMovingToFightScreen, loadingOpponent;
	public static bool isDraggingCamera, isDraggingInEditMode, isTakingScreenhot, isPurchasing;
	// A building put down on a taken place goes back where it stood (the edit screen clears it to send one to its tray).
	public static bool canBackToPosition = true;
	public static bool isGemOnSale, isRedeemDecor, isWeakConnection, shouldCheckHack;
	public static bool shouldUpdateTouch = true, loadPrefabInBackground = true;
	public static float delayBetweenInitPrefab = 0.1f;
	public static int frameId;
	public static Floor.BG_Type floorType = Floor.BG_Type.LEVEL1;

	// Back to the start state of a session, before the game restarts.
	public static void Reset ()
	{
		isOnGameScreen = isOnFightScreen = isViewingOther = isEditMode = isScreenLoaded = backFromFight = false;
		isAnimatingPopup = isClosingPopup = openingPopup = openingShopOrCampaign = isMovingToFightScreen = loadingOpponent = false;
		isDraggingCamera = isDraggingInEditMode = isTakingScreenhot = isPurchasing = false;
		canBackToPosition = true;
		isGemOnSale = isRedeemDecor = isWeakConnection = shouldCheckHack = false;
		shouldUpdateTouch = loadPrefabInBackground = true;
		delayBetweenInitPrefab = 0.1f;
		frameId = 0;
		floorType = Floor.BG_Type.LEVEL1;
	}
}
