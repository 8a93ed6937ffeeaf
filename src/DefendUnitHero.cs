/*
 * Runs a defending hero that stays in a work state near its assigned object until an enemy soldier
 * comes within its search radius, and then chases and fights that soldier. The work state lasts
 * for a random time (StartWork, WorkAroundObject). Then ResearchTarget is called, and
 * GetTargetTile picks one of the stand tiles from SetHeroProperties. Once an opponent is found,
 * isAttackUnit and isAttackMode send path results, arrival and target lookup to the base attack
 * logic. When the opponent is lost, KillEnemyEvent either resumes work or keeps searching.
 */
using System.Collections.Generic;
using UnityEngine;

public class DefendUnitHero : DefendUnit
{
    public bool isAttackMode;

    private float workingTime;
    private float startWorkTime;
    private List<Tile> standPos = new List<Tile>();
    private int startRandomTime = 5;

    /// <summary>
    /// Builds the pooled health bar the first time it is read. HealthPoint must be found first,
    /// because the bar takes its depth from that child's local z and adds it to heroHealthBarPos.
    /// </summary>
    public override HUDSlider HealthProgress
    {
        get
        {
            if (healthPoint == null)
            {
                healthPoint = transform.Find("HealthPoint");
            }
            if (healthProgress == null)
            {
                Transform t = MyPoolManager.Spawn("HeroEnemyHealthBar");
                topSprite = healthPoint.localPosition.z;
                Utils.SetParent(thisTransform, t);
                t.localPosition += heroHealthBarPos + (Vector3.forward * topSprite);
                healthProgress = t.GetComponent<HUDSlider>();
                healthProgress.Init();
            }
            return healthProgress;
        }
    }

    /// <summary>
    /// Polls SearchTarget every 0.1 s from 3 s after start. The search radius is halved less 1.5,
    /// so 10 becomes 3.5. StartWork puts the hero in the work state first.
    /// </summary>
    public override void Substart()
    {
        hitDamage = damagePerSecond;
        isAttackUnit = false;
        InvokeRepeating("SearchTarget", 3f, 0.1f);
        searchRadius = searchRadius / 2 - 1.5f;
        isShowAttackCircle = false;

        StartWork();
    }

    /// <summary>
    /// standPos is the list of tiles the hero may pick at random while it is not attacking.
    /// </summary>
    public override void SetHeroProperties(int unitHitPoints, List<Tile> targetPos, TileObject targetTile)
    {
        hitPoints = unitHitPoints;
        standPos = targetPos;
        targetObj = targetTile;
    }

    public override void SearchPath()
    {
        if (pathFinder != null)
        {
            pathFinder.GetPath(thisTransform.position - snapOffset, this);
        }
        else
        {
            pathFinder = Director.Instance.CurrentScreen.GetFinder();
            pathFinder.GetPath(thisTransform.position - snapOffset, this);
        }
    }

    /// <summary>
    /// Skipped while an attack, a search or a stop is active. Once isAttackMode is set, every later
    /// search goes to the base logic.
    /// </summary>
    public override void SearchTarget()
    {
        if (!isAttackUnit & !isSearching && !isStopSearch)
        {
            if (isAttackMode)
            {
                base.SearchTarget();
            }
            else
            {
                opponentUnit = unitManager.SearchSoldier(unitType, thisTransform.position, 0, searchRadius, attackTarget, IsShootingUnitTryToAttack());
                if (opponentUnit != null && opponentUnit != null && !opponentUnit.IsDie())
                {
                    isAttackUnit = true;
                    isAttackMode = true;
                    opponentPreviousPos = opponentUnit.GetCurrentPos();
                    // An opponent already within attackDistance is fought on the spot: the path is
                    // cleared and ReachDestination is reached without pathfinding, which goes to
                    // the base logic because isAttackUnit is now true.
                    UpdateMoveDirection(opponentPreviousPos);

                    // Attack the enemy soldiers immediately
                    if (Utils.VectorDistance(thisTransform.position, opponentPreviousPos) <= attackDistance)
                    {
                        pathCount = 0;
                        movePath.Clear();
                        wallPath.Clear();
                        ReachDestination();
                    }
                    else
                    {
                        ResearchTarget();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Takes the result of a path search. A non-empty path starts the run and, during a fight,
    /// sends a move event with the opponent's event id, or -1 without one. An empty path while
    /// attacking drops the attack flag so SearchTarget can run again.
    /// </summary>
    public override void SetTarget(TileObject tileObject)
    {
        if (IsDie()) return;

        pathCount = movePath.Count;
        if (pathCount > 0)
        {
            preSearchPos = pathCount == 0 ? thisTransform.position - snapOffset : movePath[pathCount - 1];
            isGetPos = false;
            isJumping = false;
            SetState(State.RUN, spriteDirection);
            if (FightScreen.isStartFight)
            {
                UnitMoveEvent(hasAttackCircle, opponentUnit == null ? -1 : opponentUnit.GetUnitEventId());
            }
        }
        else
        {
            if (isAttackUnit)
            {
                isAttackUnit = false;
            }
        }
    }

    public override bool GetNewPosEvent()
    {
        if (isAttackUnit) return base.GetNewPosEvent();
        return false;
    }

    /// <summary>
    /// Arrival while attacking is handled by the base logic. Otherwise the hero restarts its work
    /// timer and, during a fight, reports that it is idle.
    /// </summary>
    public override void ReachDestination()
    {
        if (IsDie())
        {
            return;
        }
        isReachDestination = true;
        if (isAttackUnit)
        {
            base.ReachDestination();
        }
        else
        {
            StartWork();
            if (FightScreen.isStartFight)
            {
                UnitUpdateIdle();
            }
        }
    }

    /// <summary>
    /// With no units left in battle, the hero goes back to work. Otherwise it calls the base search
    /// directly, which skips this class's guard.
    /// </summary>
    public override void KillEnemyEvent()
    {
        isAttackUnit = false;
        SetState(State.IDLE, spriteDirection);

        if (unitManager.IsNoUnitInBattle())
        {
            StartWork();
        }
        else
        {
            base.SearchTarget();
        }
    }

    public override void DestroyItems()
    {
        RemoveHealthProgress();
        RemoveCrownImage();
    }

    /// <summary>
    /// The int overload of Random.Range excludes its maximum, so the work lasts 5 to 9 whole
    /// seconds before WorkAroundObject moves on.
    /// </summary>
    public override void StartWork()
    {
        workingTime = Random.Range(startRandomTime, 10);
        startWorkTime = Time.time + workingTime;

        SetState(State.WORK, spriteDirection);
    }

    public override void WorkAroundObject()
    {
        // startWorkTime is the deadline set by StartWork. Until it passes, each call does nothing.
        if (Time.time > startWorkTime)
        {
            ResearchTarget();
        }
    }

    /// <summary>
    /// Returns a path goal in finder coordinates by subtracting the offsets. A vanished or dead
    /// opponent ends the attack and returns null.
    /// </summary>
    public override TileNode GetTargetTile(Floor floor, int offsetX, int offsetY)
    {
        if (isAttackUnit)
        {
            if (opponentUnit == null || opponentUnit.IsDie())
            {
                KillEnemyEvent();
                return null;
            }
            else
            {
                pointPos = opponentUnit.GetCurrentPos();
                opponentPreviousPos = pointPos;
                tmpTile = floor.WorldToTile(pointPos.x, pointPos.z);
                // When the opponent stands on a blocked tile, the goal is moved g tiles back from
                // the opponent toward the hero along each axis that differs. For example, with
                // standDistance 2.5, g is 2. Hero (4,4) and opponent (10,4) share y, so the goal
                // is (8,4).
                if (standDistance > 0 && !pathFinder.IsTileWalkable(tmpTile))
                {
                    isSearchNearByTile = true;
                    Tile ownTile = floor.WorldToTile(transform.position.x, transform.position.z);
                    int g = (int)(Mathf.Ceil(standDistance) - 1);
                    Tile t;
                    if (ownTile.xPos == tmpTile.xPos)
                    {
                        t = new Tile(ownTile.xPos,tmpTile.yPos > ownTile.yPos? tmpTile.yPos - g: tmpTile.yPos + g);
                    }
                    else if (ownTile.yPos == tmpTile.yPos)
                    {
                        t = new Tile(tmpTile.xPos > ownTile.xPos ? tmpTile.xPos - g : tmpTile.xPos + g, ownTile.yPos);
                    }
                    else
                    {
                        t = new Tile(tmpTile.xPos > ownTile.xPos ? tmpTile.xPos - g : tmpTile.xPos + g,
                            tmpTile.yPos > ownTile.yPos ? tmpTile.yPos - g : tmpTile.yPos + g);
                    }
                    return new TileNode(t.xPos - offsetX, t.yPos - offsetY, 0);
                }
            }
        }
        else
        {
            // Not attacking: a random tile from standPos becomes the goal.
            tmpTile = standPos[Random.Range(0, standPos.Count - 1)];
        }

        return new TileNode(tmpTile.xPos - offsetX, tmpTile.yPos - offsetY);
    }
    public override bool IsShootingUnit()
    {
        return false;
    }

    /// <summary>
    /// After GetTargetTile has already pulled the goal back, this returns 0 once and clears the
    /// flag. Otherwise it returns the ceiling of standDistance minus one.
    /// </summary>
    public override int GetStandDistance()
    {
        if (isSearchNearByTile)
        {
            isSearchNearByTile = false;
            return 0;
        }
        return (int)(Mathf.Ceil(standDistance) - 1);
    }
}
