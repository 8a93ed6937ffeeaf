/*
 * A tile object that records a wall edit's start tile and size, with input handling limited to
 * logging, plus a struct describing in which directions walls can be placed. InitTiles must run
 * first to set the floor, start tile and footprint; UnSelect always returns false. WallInfo keeps
 * its four placement directions as bit flags with one wall count per direction.
 */
using UnityEngine;

public class EditingWall : TileObject
{
	public enum DragDirection
	{
		Top,
		Down,
		Left,
		Right,
	}
	
	public int numAvailable = 0;
	int numXTilesOccupied = 0;
	int numYTilesOccupied = 0;
	int oldNumXTilesOccupied = 0;
	int oldNumYTilesOccupied = 0;
	int movingValidNumXTiles = 0;
	int movingValidNumYTiles = 0;
	public EditingWall(){
		
	}
	
	/// <summary>
	/// Stores the start tile in oldStartTile and originalTile and the footprint size in both the
	/// current and old counts, so later edits can compare with the starting state.
	/// </summary>
	public void InitTiles (Floor floor, Tile tile, int numXTilesOccupied, int numYTilesOccupied)
	{
		this.floor = floor;
		SetStartTile (tile);
		oldStartTile = startTile.Clone ();
		originalTile.Copy (startTile);
		
		//Set number of tiles occupied.
		this.numXTilesOccupied = numXTilesOccupied;
		this.numYTilesOccupied = numYTilesOccupied;
		oldNumXTilesOccupied = numXTilesOccupied;
		oldNumYTilesOccupied = numYTilesOccupied;
	}
	
	public void Init (Floor aFloor)
	{
		this.floor = aFloor;
	}
	
	public override void ResetAllVariables (){
		base.ResetAllVariables();
		numAvailable = 0;
		numXTilesOccupied = 0;
		numYTilesOccupied = 0;
		oldNumXTilesOccupied = 0;
		oldNumYTilesOccupied = 0;
		movingValidNumXTiles = 0;
		movingValidNumYTiles = 0;		
	}
	
	/// <summary>
	/// Records the previous and new state without calling the base implementation; no state
	/// triggers any action.
	/// </summary>
	public override void SetState(State newState)
	{
		oldState = state;
		state = newState;
		switch (state) {
		case State.PLACED:
			break;
		case State.SELECTING:
			break;
		case State.MOVING:
			break;
		case State.FINISH_MOVING:
			break;
		default:
			break;
		}
	}
	
	
	/// <summary>
	/// Returns early when the object can't move or another player's base is being viewed.
	/// </summary>
	protected virtual void HandleButtonOnHold (UniTouch touch)
	{
		if (!canMove || Global.isViewingOther)
		{
			return;
		}
		Debug.Log("=======eWall hold ");
	}

	protected override void HandleButtonPress (UniTouch touch)
	{
		Debug.Log("=======eWall HandleButtonPress ");
	}
	
	public override bool UnSelect (bool cancelPurchase = false, bool touchLiftOff = false, bool isForce = false, bool isInEditMode = false)
	{
		return false;
	}
	
	protected override void HandleButtonLiftOff ()
	{
	}
	
}

/// <summary>
/// Placement data for one wall tile: which directions are open, and how many walls each direction
/// holds.
/// </summary>
public struct WallInfo
{
	[System.Flags]
	public enum WallDirection
	{
		None = 0,
		Up = 1 << 0,
		Down = 1 << 1,
		Left = 1 << 2,
		Right = 1 << 3,
	}
	
	public Tile originalTile;
	public Wall currentObj;
	public WallDirection direction;
	public int numWallUp;
	public int numWallDown;
	public int numWallLeft;
	public int numWallRight;
	
	/// <summary>
	/// Each setter sets or clears only its own bit: with direction Up|Left (5), setting
	/// CanPlaceOnUp to false leaves Left (4).
	/// </summary>
	public bool CanPlaceOnUp
	{
		get{ return (direction & WallDirection.Up) != 0; }
		set
		{
			if (value)
			{
				if ((direction & WallDirection.Up) == 0)
				{ direction |= WallDirection.Up; }
			}
			else
			{
				if ((direction & WallDirection.Up) != 0)
				{ direction &= ~WallDirection.Up; }
			}
		}
	}
	
	public bool CanPlaceOnDown
	{
		get{ return (direction & WallDirection.Down) != 0; }
		set
		{
			if (value)
			{
				if ((direction & WallDirection.Down) == 0)
				{ direction |= WallDirection.Down; }
			}
			else
			{
				if ((direction & WallDirection.Down) != 0)
				{ direction &= ~WallDirection.Down; }
			}
		}
	}
	
	public bool CanPlaceOnLeft
	{
		get{ return (direction & WallDirection.Left) != 0; }
		set
		{
			if (value)
			{
				if ((direction & WallDirection.Left) == 0)
				{ direction |= WallDirection.Left; }
			}
			else
			{
				if ((direction & WallDirection.Left) != 0)
				{ direction &= ~WallDirection.Left; }
			}
		}
	}
	
	public bool CanPlaceOnRight
	{
		get{ return (direction & WallDirection.Right) != 0; }
		set
		{
			if (value)
			{
				if ((direction & WallDirection.Right) == 0)
				{ direction |= WallDirection.Right; }
			}
			else
			{
				if ((direction & WallDirection.Right) != 0)
				{ direction &= ~WallDirection.Right; }
			}
		}
	}
	
	/// <summary>
	/// Debug text listing each direction and, when open, its count, such as " Up true 3 Down false
	/// ...".
	/// </summary>
	public string DirectionToString ()
	{
		string s = string.Empty;
		s += CanPlaceOnUp ? " Up true " + numWallUp : " Up false ";
		s += CanPlaceOnDown ? " Down true " + numWallDown : " Down false ";
		s += CanPlaceOnLeft ? " Left true " + numWallLeft : " Left false ";
		s += CanPlaceOnRight ? " Right true " + numWallRight : " Right false ";
		return s;
	}
	
	/// <summary>
	/// Clears the flags and counts but keeps originalTile and currentObj.
	/// </summary>
	public void ResetDirection ()
	{
		direction = WallDirection.None;
		numWallUp = 0;
		numWallDown = 0;
		numWallLeft = 0;
		numWallRight = 0;
	}
}
