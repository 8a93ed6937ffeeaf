/*
 * Runs a deployed soldier's combat life. Init binds a character to its type and level, loads stats
 * through SetProperties and places the unit by its ground or fly group. The GetHitBy entry points
 * set getHitType and then pass into GetHit. GetHit adds to currentDamage against hitPoints,
 * reports to BattleEvent and, on death, runs effects, DieEvent, grave placement and hero
 * bookkeeping. The health bar and hero crown are pooled HUD objects created on first use by their
 * properties and sent back to the pool by the matching Remove methods, while subclasses fill the
 * empty virtual hooks.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Holoville.HOTween;
using Boomlagoon.JSON;

/// <summary>
/// Fields such as hitPoints, state, snapOffset, unitEventId and characterControl are inherited from
/// UnitBaseObject, so their setup and meaning are shared with that base class.
/// </summary>
public class SoldierBaseObject : UnitBaseObject {
    public int unitSpace;
    protected float damagePerSecond;
    protected int attackTarget;
    protected int preferredTarget;
    protected int preferredAttackBonus;
    protected int damageType;
    protected float damageRadius;
    protected int soldierGroup;
    protected float searchRadius;
    /// <summary>
    /// Returned by GetDeathDamage and used as the area damage in GolemDie.
    /// </summary>
    protected float damgeWhenDeath;
    /// <summary>
    /// These defaults only hold until SetProperties overwrites them from SoldierReference;
    /// hitDamage ends up equal to damagePerSecond.
    /// </summary>
    protected float hitDamage = 0.5f;
    protected float attackSpeed = 1.6f;
    protected float animationHitTime = 0.5f;
    protected float animationDelay = 0.6f;
    protected float flyUnitZ = 60.0F;

    protected SoldierBaseObject opponentUnit;
    protected Vector3 opponentPreviousPos;
    protected Vector3 attackPos;
    /// <summary>
    /// Damage taken so far; remaining HP is everywhere computed as max(hitPoints - currentDamage,
    /// 0), and healing never lowers it below 0.
    /// </summary>
    protected float currentDamage;
    protected UnitManager unitManager;
    public bool isAttackUnit;
    protected int getHitType;
    private tk2dSpriteAnimator spriteEffect;

    public HUDSlider healthProgress;
    private HUDButton crownImage;
    /// <summary>
    /// These offsets are added to a pooled bar's local position, with the sprite top height
    /// (topSprite) added on z.
    /// </summary>
    protected Vector3 healthBarPos = new Vector3(-13, 0, 10);
    public Vector3 heroHealthBarPos = new Vector3(-24, 0, 10);
    protected Vector3 crownPos = new Vector3(-38.3f, 0, 10);
    protected float topSprite;

    protected float lastHitTime;
    /// <summary>
    /// Minimum attack reach in tiles; SetProperties raises it to 2.0 for KING and lowers it to 0.8
    /// for CLOWN, and the change stays on this instance.
    /// </summary>
    private float MIN_ATTACK_TILE = 1.4f;
    protected bool isShowAttackCircle;
    protected bool hasAttackCircle;
    private float lastAttackCircleTime;
    private float healthBarFadeTime = 3.0f;
    /// <summary>
    /// World-unit reach used by SpecialCheckTarget; e.g. standDistance 1 with the 1.4 minimum gives
    /// 1.4 * FLOOR_HEIGHT.
    /// </summary>
    protected float attackDistance;

    /// <summary>
    /// The ScaleUp pulse stretches z by 1.5 and then returns to the scale captured at Init.
    /// </summary>
    private Vector3 maxScale;
    private Vector3 minScale;

    /// <summary>
    /// Set while the character is hidden just after spawning; it is cleared by
    /// ShowCharacterAfterTime or by a subclass that reveals the unit earlier.
    /// </summary>
    protected bool isJustInit;

    /// <summary>
    /// A fire tower hit blocks non-queen healing for this many seconds.
    /// </summary>
    private float FIRE_TOWER_TIME = 0.8f;

    protected TileObject buildingObj;
    public Transform healthPoint;
    private float lastHealTime;
    protected bool isSearchOpponentUnit = true;
    /// <summary>
    /// Lift added on z to a fly unit's position so that attacks and effects aim at the body and not
    /// the ground.
    /// </summary>
    private Vector3 flyUnitOffset;
    private bool isGetHitByFireTower;
    private float fireTowerEffectTime;

    public DortefenCharacter CharacterControl {
        get {
            return characterControl;
        }
    }

    /// <summary>
    /// Spawns the crown on first access, parents it to this unit and offsets it by crownPos plus
    /// the z of the HealthPoint child. healthPoint.localPosition is read without a null check, so a
    /// unit using the crown needs a HealthPoint child.
    /// </summary>
    public HUDButton CrownImage {
        get {
            if (healthPoint == null) {
                healthPoint = transform.Find("HealthPoint");
            }

            if (crownImage == null) {
                Transform crownTrans = MyPoolManager.Spawn("BtnHeroCrown", false, true);

                topSprite = healthPoint.localPosition.z;
                Utils.SetParent(thisTransform, crownTrans);
                crownTrans.localPosition += crownPos + new Vector3(0, 0, topSprite);

                crownImage = crownTrans.GetComponent<HUDButton>();
                crownImage.Init(true, true);
            }
            return crownImage;
        }
    }

    /// <summary>
    /// Clears the field after despawning, so the next CrownImage access spawns a fresh crown.
    /// </summary>
    public void RemoveCrownImage() {
        if (crownImage != null) {
            crownImage.RemoveButton();
            MyPoolManager.Despawn(crownImage.transform);
            crownImage = null;
        }
    }

    /// <summary>
    /// The prefab is chosen in order: defending units get the enemy bar first, then heroes get the
    /// hero bar, and every other unit gets the normal bar. Heroes take their height from the
    /// HealthPoint child and use heroHealthBarPos. Other units use the character's Y bound and
    /// healthBarPos, so a defending hero gets the enemy prefab with the hero offset.
    /// </summary>
    public virtual HUDSlider HealthProgress {
        get {
            if (healthPoint == null) {
                healthPoint = transform.Find("HealthPoint");
            }

            if (healthProgress == null) {
                Transform healthBarTrans;

                if (IsDefendUnit()) {
                    healthBarTrans = MyPoolManager.Spawn("CharacterEnemyHealthProgress");
                }
                else if (IsHero()) {
                    healthBarTrans = MyPoolManager.Spawn("HeroHealthBar");
                }
                else {
                    healthBarTrans = MyPoolManager.Spawn("CharacterHealthProgress");
                }

                if (IsHero()) {
                    if (healthPoint != null) {
                        topSprite = healthPoint.localPosition.z;
                    }
                }
                else {
                    topSprite = characterControl.GetYBound();
                }

                Utils.SetParent(thisTransform, healthBarTrans);

                if (IsHero()) {
                    healthBarTrans.localPosition += heroHealthBarPos + new Vector3(0, 0, topSprite);
                }
                else {
                    healthBarTrans.localPosition += healthBarPos + new Vector3(0, 0, topSprite);
                }

                healthProgress = healthBarTrans.GetComponent<HUDSlider>();
                healthProgress.Init(true);
            }
            return healthProgress;
        }
    }

    /// <summary>
    /// Every show path goes through the HealthProgress property, so after this the next call spawns
    /// and places a new bar.
    /// </summary>
    public void RemoveHealthProgress() {
        if (healthProgress != null) {
            healthProgress.RemoveSlider();
            MyPoolManager.Despawn(healthProgress.transform);
            healthProgress = null;
        }
    }

    public virtual void SetManager(UnitManager manager) {
        unitManager = manager;
    }

    /// <summary>
    /// Resets the per-deployment flags, then loads stats and positions the unit; SetProperties must
    /// run after snapOffset is built from positionOffset and randomOffset, because it adds the
    /// depth offset to snapOffset.
    /// </summary>
    public void Init(Vector3 positionOffset, int sType, int sLevel, DortefenCharacter dortefenCharacter) {
        testName = "Mercenary" + Random.Range(0, 1000);

        lastAttackTime = Time.time;
        lastHitTime = Time.time;
        thisTransform = transform;
        snapOffset = positionOffset + randomOffset;
        unitType = sType;
        unitLevel = sLevel;
        characterControl = dortefenCharacter;
        SetState(UnitBaseObject.State.IDLE, spriteDirection);
        isDespawn = false;
        isJumping = false;
        isShowAttackCircle = true;
        isGetHitByFireTower = false;

        isSpawnUnit = false;

        isStopSearch = false;
        pathCount = 0;

        // maxScale is derived from the scale the transform has at this moment, so ScaleUp always
        // pulses around it.
        maxScale = new Vector3(thisTransform.localScale.x, thisTransform.localScale.y, thisTransform.localScale.z * 1.5f);
        minScale = thisTransform.localScale;

        movePath = new List<Vector3>();
        wallPath = new List<Vector3>();
        pathFinder = Director.Instance.CurrentScreen.GetFinder();
        spriteDirection = DortefenCharacter.Substate.CENTER;

        ShowEffectWhenDeploy();

        SetProperties();
        Substart();
        MoveShadow();
        InitCamera();

        // Taken after SetProperties has shifted snapOffset, so that the stored position matches
        // the adjusted offset.
        lastMovePos = GetCurrentPos() - snapOffset;

        flyUnitOffset = new Vector3(0, 0, flyUnitZ);

        // For unit type 0, picks one of eight attack sound indices, 0 to 7, because the integer
        // Random.Range excludes its maximum.
        if (unitType == 0) {
            currentSoundAttackIndex = Random.Range(0, 8);
        }

        isSearching = false;
        isFightScreen = Director.Instance.IsFightScreen();
        // Defending units and unit type 24 never start the delayed search.
        if (!IsDefendUnit() && unitType != 24) {
            StartCoroutine(DelaySearch());
        }
        // isSearching was just cleared, so this only runs if DelaySearch set it before its first
        // yield, since StartCoroutine runs synchronously up to that point. The character is then
        // hidden for 0.5 s.
        if (isSearching && !IsDefendUnit() && unitType != 7) {
            isJustInit = true;
            characterControl.Hide(true);
            Invoke("ShowCharacterAfterTime", 0.5f);
        }
        // Defending units and type 7 start their battle event at once if the fight has begun and
        // they have none yet.
        if (IsDefendUnit() || unitType == 7) {
            if (unitEventId < 0 && FightScreen.isStartFight) {
                UnitStartEvent();
            }
        }

        // Heroes always show their bar and a crown labelled with their level.
        if (sType == (int)SoldierReference.Type.KING || sType == (int)SoldierReference.Type.QUEEN) {
            ShowHealthBar();
            CrownImage.SetText(sLevel.ToString());
            CrownImage.Show();
        }
        if (IsDefendUnit() && !IsFalconer()) {
            ShowHealthBar();
        }

        // Must follow SetProperties, because the bullets take damageType and damageRadius from the
        // loaded stats.
        characterControl.SetBulletProperties(unitManager, this, damageType, damageRadius, unitType);

        // Sinks the unit by 1.8% of its character height during quick sand.
        quickSandOffset = new Vector3(0, 0, -characterControl.GetYBound() * 0.018f);
    }

    /// <summary>
    /// A 0.1 s tween to maxScale, then ScaleDown on completion tweens back to minScale over 0.2 s.
    /// </summary>
    public void ScaleUp() {
        HOTween.To(thisTransform, 0.1f, new TweenParms().Prop("localScale", maxScale).OnComplete(ScaleDown));
    }

    private void ScaleDown() {
        HOTween.To(thisTransform, 0.2f, new TweenParms().Prop("localScale", minScale));
    }

    /// <summary>
    /// Only reveals the unit if it is still pending, so a unit already revealed elsewhere is not
    /// shown again.
    /// </summary>
    private void ShowCharacterAfterTime() {
        if (isJustInit) {
            isJustInit = false;
            characterControl.Hide(false);
        }
    }

    /// <summary>
    /// Stops the pending fade first, so the coroutine cannot later act on a bar that has been
    /// despawned.
    /// </summary>
    public void HideHealthBar() {
        StopCoroutine("FadeOutHealthBar");
        RemoveHealthProgress();
    }

    /// <summary>
    /// The slider value is remaining HP divided by hitPoints; e.g. hitPoints 100 and currentDamage
    /// 30 give 0.7. Only non-hero attacking units restart the fade, while heroes and defending
    /// units keep their bar visible.
    /// </summary>
    public void ShowHealthBar() {
        if (IsDie())
            return;
        float currentDamageClone = Mathf.Max(0, hitPoints - currentDamage);
        HealthProgress.Show();
        HealthProgress.slider.sliderValue = CalculateSliderValue(currentDamageClone, hitPoints);
        if (unitType != (int)SoldierReference.Type.KING && unitType != (int)SoldierReference.Type.QUEEN && !IsDefendUnit()) {
            StopCoroutine("FadeOutHealthBar");
            StartCoroutine("FadeOutHealthBar");
        }
        HealthProgress.ChangeForeGroundSprite(!IsDefendUnit());
    }

    /// <summary>
    /// Checks the field and not the property, so a bar already removed is not respawned just to
    /// fade it.
    /// </summary>
    private IEnumerator FadeOutHealthBar() {
        yield return new WaitForSeconds(healthBarFadeTime);
        if (healthProgress != null) {
            HealthProgress.FadeOut();
        }
    }

    private float CalculateSliderValue(float crtValue, float aMaxValue) {
        return crtValue / aMaxValue;
    }

    /// <summary>
    /// The out parameters overwrite many fields at once, including hitPoints, moveSpeed and
    /// standDistance. animationHitTime is kept below attackSpeed; e.g. attackSpeed 1.0 and hit time
    /// 1.2 become 0.9. FALCON skips the MIN_ATTACK_TILE floor.
    /// </summary>
    public void SetProperties() {
        SoldierReference.SetUnitProperties(
            unitType,
            unitLevel,
            out unitGroup,
            out unitSpace,
            out damagePerSecond,
            out attackSpeed,
            out animationHitTime,
            out attackTarget,
            out moveSpeed,
            out hitPoints,
            out preferredTarget,
            out preferredAttackBonus,
            out damageType,
            out damageRadius,
            out soldierGroup,
            out standDistance,
            out searchRadius,
            out damgeWhenDeath);

        characterControl.SetAttackSpeed(attackSpeed, animationHitTime);

        hitDamage = damagePerSecond;
        if (animationHitTime >= attackSpeed) {
            animationHitTime = attackSpeed - 0.1f;
        }
        if (unitType == (int)SoldierReference.Type.FALCON) {
            attackDistance = standDistance * FightScreen.FLOOR_HEIGHT;
        }
        else {
            if(unitType == (int)SoldierReference.Type.KING) {
                MIN_ATTACK_TILE = 2.0f;
            }
            else if(unitType == (int)SoldierReference.Type.CLOWN) {
                MIN_ATTACK_TILE = 0.8f;
            }
            attackDistance = Mathf.Max(MIN_ATTACK_TILE, standDistance) * FightScreen.FLOOR_HEIGHT;
        }
        animationDelay = attackSpeed;

        // Ground units add the character depth layer scaled by atlasType. Fly units add the
        // floor's maximum depth plus the fly layer and also move the transform and shadow depth.
        // Because this adds into snapOffset, each Init must call it only once.
        switch (unitGroup) {
            case (int)SoldierReference.Unit.GROUND: {
                    snapOffset += new Vector3(0, ZDepthMap.Get(ZDepthMap.Type.CHARACTERS) * SoldierReference.atlasType[unitType], 0);
                    break;
                }
            case (int)SoldierReference.Unit.FLY: {
                    snapOffset += new Vector3(0, Floor.Instance.GetMaxZDepth() + ZDepthMap.Get(ZDepthMap.Type.FIGHT_FLY_UNIT) * SoldierReference.atlasType[unitType], 0);
                    zDepthShadow = snapOffset.y;
                    Utils.SetPositionY(thisTransform, snapOffset.y);
                    break;
                }
        }
    }

    /// <summary>
    /// Overrides the loaded HP, so it only sticks when called after SetProperties.
    /// </summary>
    public void SetHitPoint(int strength) {
        hitPoints = strength;
    }

    public virtual void SetOpponent(SoldierBaseObject opponent) {

    }

    /// <summary>
    /// Closes a running move event, then idles the unit and saves hero HP. It then removes the bar
    /// and despawns an active effect, always detaching and forgetting effectTrans. Heroes also have
    /// their SoldierHero effect killed.
    /// </summary>
    public override void StopAction() {
        if (state == UnitBaseObject.State.RUN)
            UnitUpdateMoveEvent(false, -1);

        SetState(UnitBaseObject.State.IDLE, spriteDirection);
        ReUpdateHeroBlood();

        RemoveHealthProgress();

        if (effectTrans != null) {
            if (effectTrans.gameObject.activeInHierarchy) {
                MyPoolManager.Despawn(effectTrans);
            }
            effectTrans.parent = null;
            effectTrans = null;
        }

        if (unitType == (int)SoldierReference.Type.KING || unitType == (int)SoldierReference.Type.QUEEN) {
            if (gameObject.GetComponent<SoldierHero>() != null) {
                gameObject.GetComponent<SoldierHero>().KillEffect();
            }
        }
    }


    /// <summary>
    /// Stores remaining HP, rounded down to an int, in slot 0 for KING and slot 1 for QUEEN.
    /// </summary>
    public virtual void ReUpdateHeroBlood() {
        if (unitType == (int)SoldierReference.Type.KING) {
            UnitTrainingManager.SetHeroHitPoint(0, (int)Mathf.Max(hitPoints - currentDamage, 0));
        }
        if (unitType == (int)SoldierReference.Type.QUEEN) {
            UnitTrainingManager.SetHeroHitPoint(1, (int)Mathf.Max(hitPoints - currentDamage, 0));
        }
    }

    public virtual int GetUnitCurrentHP() {
        return (int)Mathf.Max(hitPoints - currentDamage, 0);
    }

    public virtual float GetHitDamage() {
        return hitDamage;
    }

    /// <summary>
    /// Marks the fire tower hit for 0.8 s; a repeating check, every 0.1 s after 0.2 s, clears the
    /// flag once that time passes. CancelInvoke by name stops every repeat that overlapping hits
    /// started.
    /// </summary>
    public void GetHitByFireTower(float damage) {
        if (IsDie())
            return;

        isGetHitByFireTower = true;
        getHitType = (int)Global.AttackType.ATTACK_TYPE_BUILDING_FIRE;
        fireTowerEffectTime = Time.time + FIRE_TOWER_TIME;
        InvokeRepeating("CheckFireTowerEffectTime", 0.2f, 0.1f);
        GetHit(damage);
    }

    public void GetHitByKing(float damage) {
        if (IsDie())
            return;

        EffectManager.Instance.Add(EffectReference.Type.FarisAttack, thisTransform.position);
        getHitType = (int)Global.AttackType.ATTACK_TYPE_KING;
        GetHit(damage);
    }

    public void GetHitByQueen(float damage) {
        if (IsDie())
            return;

        EffectManager.Instance.Add(EffectReference.Type.TeacherProjectileHits, GetTargetUnitPos());
        getHitType = (int)Global.AttackType.ATTACK_TYPE_QUEEN;
        GetHit(damage);
    }

    /// <summary>
    /// Fly units get the impact effect raised so that it appears on the body.
    /// </summary>
    public void GetHitByShoot(float damage) {
        if (IsDie())
            return;

        if (IsFlyUnit())
            EffectManager.Instance.Add(EffectReference.Type.AutoCannonProjectileHits, thisTransform.position + new Vector3(0, 20, 40));
        else
            EffectManager.Instance.Add(EffectReference.Type.AutoCannonProjectileHits, thisTransform.position);
        getHitType = (int)Global.AttackType.ATTACK_TYPE_SHOOT;
        GetHit(damage);
    }

    public void GetHitByQuickSand() {
        if (IsDie())
            return;

        StartCoroutine(PlayQuickSand());
    }

    /// <summary>
    /// The unit's shadows are destroyed and the sink animation plays. After 0.75 s the unit takes
    /// its full hitPoints as quick sand damage, so GetHit kills it without the death effect or a
    /// grave.
    /// </summary>
    public IEnumerator PlayQuickSand() {
        state = State.QUICK_SAND;
        for (int i = 0; i < characterControl.shadows.Length; ++i) {
            characterControl.shadows[i].Destroy();
        }
        characterControl.PlayQuickSand();

        yield return new WaitForSeconds(0.75f);

        getHitType = (int)Global.AttackType.ATTACK_TYPE_QUICK_SAND;
        GetHit(hitPoints);
    }

    /// <summary>
    /// The default path treats the hit as a non-bomb hit, so it is ignored while IsSkillVisible is
    /// true.
    /// </summary>
    public virtual void GetHit(float damage) {
        GetHit(damage, false);
    }

    /// <summary>
    /// Dead units ignore every hit; skill-visible units ignore all hits except bombs. The event
    /// receives the damage as a negative amount. Example: hitPoints 100, currentDamage 90, damage
    /// 15 gives 105 and death, and remaining HP then reads max(0 - 105, 0) = 0.
    /// </summary>
    public void GetHit(float damage, bool isBombHit) {
        if (IsDie() || (IsSkillVisible() && !isBombHit))
            return;

        currentDamage += damage;

        if (unitEventId < 0)
            UnitStartEvent();
        BattleEvent.UnitGetHit(unitEventId, -damage, getHitType, thisTransform.position);

        if (currentDamage >= hitPoints) {
            // Zeroing hitPoints makes later remaining-HP reads return 0 and makes Explode skip
            // this unit.
            hitPoints = 0;
            HideHealthBar();
            if (getHitType != (int)Global.AttackType.ATTACK_TYPE_QUICK_SAND) {
                ShowEffectWhenDie();
            }

            // Heroes are stunned instead of removed and lose their crown; only attacking heroes
            // notify the soldier manager.
            if (unitType == (int)SoldierReference.Type.KING || unitType == (int)SoldierReference.Type.QUEEN) {
                SetState(UnitBaseObject.State.STUN, spriteDirection);
                RemoveCrownImage();

                if (!IsDefendUnit()) {
                    Director.Instance.CurrentScreen.GetSoldierManager().HeroesDie();
                }
            }
            else {
                Disapear();
            }
            PlaySound("Die");

            DieEvent();
            // Graves are skipped for defenders, quick sand deaths, heroes, GOLEM and CLOWN.
            if (!IsDefendUnit() && getHitType != (int)Global.AttackType.ATTACK_TYPE_QUICK_SAND
                && unitType != (int)SoldierReference.Type.KING
                && unitType != (int)SoldierReference.Type.QUEEN
                && unitType != (int)SoldierReference.Type.GOLEM
                && unitType != (int)SoldierReference.Type.CLOWN) {
                AddGrave();
            }
            ReUpdateHeroBlood();
            UpdateUnitDisapear();
        }
        else {
            PlaySound("GetHit");
            ShowHealthBar();
        }

        // Cleared after each hit so the next hit reports type 0 unless its caller sets a type
        // first.
        getHitType = 0;
    }

    /// <summary>
    /// Does nothing for fly units other than type 10, for type 4, when ObjectManager reports the
    /// grave limit reached, and in war or war replay. The death tile is taken from the first
    /// shadow's position.
    /// </summary>
    public void AddGrave() {
        if ((IsFlyUnit() && unitType != 10) || unitType == 4
			|| (ObjectManager.Instance != null && ObjectManager.Instance.IsMaxGrave()) || FightScreen.isWar || FightScreen.isWarReplay)
            return;

        Floor floor = Director.Instance.currentScreen.floor;
        Tile tile = floor.WorldToTile(characterControl.shadows[0].CurrentPosition.x, characterControl.shadows[0].CurrentPosition.z);
        if (!floor.IsValidTile(tile))
            return;

        // GetGraveTile may return null or a different tile than the death tile. The later null
        // checks depend on that.
        var gravePosTile = ObjectManager.Instance.GetGraveTile(tile);
        if (unitManager != null && unitManager.IsMajilisTile(gravePosTile))
            return;
        
		// On the fight screen, a grave tile that has a hidden entry in TileMap gets no grave.
		if (Global.isOnFightScreen && gravePosTile != null && TileMap.GetHiddenTiles(gravePosTile.xPos, gravePosTile.yPos) != null) {
			return;
		}

        if (gravePosTile != null) {
            // Builds the same record shape used for placed objects. "ty" holds the grave resource
            // type, with tutorial and dark barrack units getting the tutorial grave. "ti" holds x,
            // y, obstacle tile type, orientation 1, not completed, the string "null" and a UID
            // made from the tile.
            JSONObject obj = new JSONObject();
            if (IsTutorialUnit() || IsDarkBarrackUnit()) {
                obj.Add("ty", (int)Global.ResourceType.RES_TYPE_TUTORIAL_GRAVE);
            }
            else
                obj.Add("ty", (int)Global.ResourceType.RES_TYPE_GRAVE);
            JSONArray listObj = new JSONArray();
            listObj.Add(gravePosTile.xPos);
            listObj.Add(gravePosTile.yPos);
            listObj.Add((int)Global.TileType.TILE_OBSTACLE);
            listObj.Add(1);//Orientation
            listObj.Add(false); //IsCompleted
            listObj.Add("null");
            listObj.Add(ObjectManager.GenerateUID(gravePosTile.xPos, gravePosTile.yPos));
            obj.Add("ti", listObj);

            // The object is registered with ObjectManager first, then marked on TileMap in
            // floor-local coordinates by subtracting the floor's tile offsets.
            int objectIndex = ObjectManager.Instance.Add(obj, TileObject.State.PLACED, null, false);
            TileMap.SetObstacles(gravePosTile.xPos - floor.GetXTileOffset(), gravePosTile.yPos - floor.GetYTileOffset(), ObjectManager.Instance.GetTileObjects[objectIndex]);
        }
    }

    /// <summary>
    /// Only affects living units: non-heroes are removed through Disapear without the generic death
    /// effect, while heroes stay and only lose their crown and bar.
    /// </summary>
    public void Explode() {
        if (hitPoints > 0) {
            if (unitType != (int)SoldierReference.Type.KING && unitType != (int)SoldierReference.Type.QUEEN) {
                ShowEffectWhenDie(false);
                Disapear();
            }
            else {
                RemoveCrownImage();
                RemoveHealthProgress();
            }
        }
    }

    /// <summary>
    /// Placed at the first shadow's position so the deploy effect sits on the ground under the
    /// unit.
    /// </summary>
    private void ShowEffectWhenDeploy() {
        EffectManager.Instance.Add(EffectReference.Type.TroopGeneralDeployment, characterControl.shadows[0].CurrentPosition
            , 0.3f, ZDepthMap.Get(ZDepthMap.Type.UNIT_SHADOW));
    }

    /// <summary>
    /// Heroes also get their own death effect and a screen shake; the generic death effect is
    /// raised by the health bar's z offset.
    /// </summary>
    public void ShowEffectWhenDie(bool isDie = true) {
        if (IsHero()) {
            EffectManager.Instance.Add(EffectReference.Type.FarisDie, thisTransform.position);
            StartCoroutine(ScreenShake());
        }
        if (isDie)
            EffectManager.Instance.AddAndLimit(EffectReference.Type.TroopGeneralUnitDeath, thisTransform.position + new Vector3(0, 0, healthBarPos.z), 3f);
    }

    /// <summary>
    /// Running ground units with at least two waypoints report the waypoint ahead of them, or
    /// movePath[0] when obj is their own target. Every other unit reports its position, with fly
    /// units lifted by flyUnitOffset.
    /// </summary>
    public Vector3 GetNextMovePos(GameObject obj) {
        if (!IsFlyUnit() && state == State.RUN && movePath.Count > 1) {
            if (targetObj != null && targetObj.gameObject == obj) {
                return movePath[0];
            }
            return movePath[1];
        }
        return IsFlyUnit() ? thisTransform.position + flyUnitOffset : thisTransform.position;
    }

    public Vector3 GetTargetUnitPos() {
        return IsFlyUnit() ? thisTransform.position + flyUnitOffset : thisTransform.position;
    }

    /// <summary>
    /// Closes any open move event, updates hero skill UI and the SoldierHero effect, then lets
    /// GolemDie handle death explosions.
    /// </summary>
    public virtual void DieEvent() {
        if (currentEventId >= 0) {
            UnitUpdateMoveEvent(false, -1);
        }
        if (unitType == (int)SoldierReference.Type.KING || unitType == (int)SoldierReference.Type.QUEEN) {
            SoldierHero sh = gameObject.GetComponent<SoldierHero>();

            if (sh != null) {
                sh.KillEffect();
            }

            if (FightUIManager.Instance != null) {
                FightUIManager.Instance.UpdateSkillUIWhenHeroDie(unitType);
            }
        }
        GolemDie();
    }

    /// <summary>
    /// FLYING_MOP and GOLEM deal death damage to ground units in a radius rounded up, so 1.5
    /// becomes 2, and attacking ones also damage buildings. A GOLEM splits into two FLYING_MOP of
    /// its level at x offsets -6 to -1 and 0 to 5, added through the manager for its side.
    /// </summary>
    public void GolemDie() {
        if (unitType == (int)SoldierReference.Type.FLYING_MOP || unitType == (int)SoldierReference.Type.GOLEM) {
            unitManager.AreaDamage(GetDeathDamage(), thisTransform.position, (int)Mathf.Ceil(damageRadius), (int)SoldierReference.Unit.GROUND, null, !IsDefendUnit());
            if (!IsDefendUnit()) {
                TileMap.AreaDamageBuildingFromUnit(thisTransform.position, GetDeathDamage());
            }

            if (unitType == (int)SoldierReference.Type.GOLEM) {
                if (IsDefendUnit()) {
                    DefendUnitManager defendUnitManager = Director.Instance.CurrentScreen.GetDefendUnitManager();
                    defendUnitManager.AddUnit(thisTransform.position + new Vector3(Random.Range(-6, 0), 0, 0), (int)SoldierReference.Type.FLYING_MOP, unitLevel, null, this);
                    defendUnitManager.AddUnit(thisTransform.position + new Vector3(Random.Range(0, 6), 0, 0), (int)SoldierReference.Type.FLYING_MOP, unitLevel, null, this);
                }
                else {
                    SoldierManager soldierManager = Director.Instance.CurrentScreen.GetSoldierManager();
                    soldierManager.AddSoldier(thisTransform.position + new Vector3(Random.Range(-6, 0), 0, 0), (int)SoldierReference.Type.FLYING_MOP, unitLevel);
                    soldierManager.AddSoldier(thisTransform.position + new Vector3(Random.Range(0, 6), 0, 0), (int)SoldierReference.Type.FLYING_MOP, unitLevel);
                }
            }
        }

    }

    public virtual void BoostEffect(int boostDamage, int boostPercentage, int boostSpeed, int eTime, int effectType) {
    }

    public virtual void ApplyJumpEffect() {
    }

    public virtual void FreezeEffect(int eTime) {
    }

    public virtual void ItemDestroy(int objectIndex, bool wallDestroy) {
    }

    public virtual void HiddenDartBlowerShow() {
    }

    public virtual float GetDeathDamage() {
        return damgeWhenDeath;
    }

    /// <summary>
    /// True only for ground units that are damaged but not at or past zero HP.
    /// </summary>
    public bool NeedHealer() {
        return currentDamage > 0 && currentDamage < hitPoints && unitGroup == (int)SoldierReference.Unit.GROUND;
    }

    /// <summary>
    /// Fire tower burn cancels non-queen heals, and spell heals are throttled to one per 0.3 s.
    /// Healing lowers currentDamage, never below 0; e.g. damage 20 and heal 50 give 0. The event
    /// gets a positive amount, and a full heal on a non-hero attacker schedules the bar fade and
    /// returns early.
    /// </summary>
    public void GetHeal(float healAmount, bool isSpell, bool isQueenAbility, bool isHealingHerbs) {
        if (!isQueenAbility && IsHitByFireTower()) {
            healAmount = 0;
        }
        if (isSpell) {
            if (Time.time < lastHealTime) {
                return;
            }
            lastHealTime = Time.time + 0.3f;
        }
        getHitType = 0;
        if (isHealingHerbs) {
            getHitType = (int)Global.AttackType.ATTACK_TYPE_HERB_ABILITY;
            characterControl.UnitHealEffect();
        }
        currentDamage = Mathf.Max(0, currentDamage - healAmount);

        if (unitEventId < 0)
            UnitStartEvent();
        BattleEvent.UnitGetHit(unitEventId, healAmount, getHitType, Vector3.zero, false);

        if (currentDamage == 0) {
            if (IsDefendUnit()) {
                ShowHealthBar();
            }
            else if (unitType != (int)SoldierReference.Type.KING && unitType != (int)SoldierReference.Type.QUEEN && !IsInvoking("FadeOutHealthBar")) {
                Invoke("FadeOutHealthBar", healthBarFadeTime);
                return;
            }
        }
        if (currentDamage > 0) {
            ShowHealthBar();
        }
        else if (unitType != (int)SoldierReference.Type.KING && unitType != (int)SoldierReference.Type.QUEEN && !IsDefendUnit()) {
            HideHealthBar();
        }
        else {
            ShowHealthBar();
        }
    }

    public override float HitDamage() {
        return damagePerSecond;
    }

    /// <summary>
    /// Wall damage is min(damagePerSecond, 60 * unitLevel) * 2 / attackSpeed; e.g. DPS 100, level 1
    /// and speed 1.6 give 60 * 2 / 1.6 = 75.
    /// </summary>
    public override float HitDamageForWall() {
        float damage = Mathf.Min(HitDamage(), 60 * unitLevel);
        return damage * 2 / attackSpeed;
    }

    /// <summary>
    /// A living unit can take on the opponent group when it matches its own group, is BOTH or FLY,
    /// the caller is a shooting unit, or the group is GROUND and this unit is a shooting type.
    /// </summary>
    public bool IsSupportUnitAttack(int opponentGroup, bool isShootingUnitTryingToAttack) {
        if (opponentGroup == unitGroup || opponentGroup == (int)SoldierReference.Unit.BOTH || opponentGroup == (int)SoldierReference.Unit.FLY 
            || isShootingUnitTryingToAttack || (opponentGroup == (int)SoldierReference.Unit.GROUND && IsShootingUnitTryToAttack())) {
            if (!IsDie()) {
                return true;
            }
        }
		return false;
    }

	/// <summary>
	/// Dead units can never be attacked; otherwise the attacker's group must match this unit's
	/// group or be BOTH.
	/// </summary>
	public bool IsAbleToBeAttacked(int uGroup) {
        return (uGroup == unitGroup || uGroup == (int)SoldierReference.Unit.BOTH) && !IsDie();
	}

    public bool IsMinion() {
        return unitType == (int)SoldierReference.Type.MINION;
    }

    public bool IsHealer() {
        return unitType == (int)SoldierReference.Type.POTION_DOCTOR;
    }

    public bool IsGolem() {
        return unitType == (int)SoldierReference.Type.GOLEM;
    }

    public bool IsPreferredTarget(int preferredType) {
        return preferredType == unitType;
    }

    /// <summary>
    /// Unit attackers aim at the opponent's target position, which is lifted for fly units, and
    /// building attackers aim at the target's centre tile. Vector3.zero is returned when there is
    /// no target.
    /// </summary>
    public override Vector3 GetAttackEffectPos() {
        if (isAttackUnit) {
            if (opponentUnit == null) {
                return Vector3.zero;
            }
            return opponentUnit.GetTargetUnitPos();
        }
        else {
            if (targetObj == null) {
                return Vector3.zero;
            }
            
            return targetObj.GetCenterTilePos();
        }
    }

    public override void SetAttackPos(Vector3 aPos) {
        attackPos = aPos;
    }

    public bool IsAttackingTarget(GameObject opp) {
        return isAttackUnit && opponentUnit != null && opponentUnit.gameObject == opp;
    }

    /// <summary>
    /// Sets facing, manager and event id on a spawned unit, and records its spawner as
    /// parentSoldier.
    /// </summary>
    public void SetInitialFace(DortefenCharacter.Substate sDirection, bool faceLeft, UnitManager manager, UnitBaseObject pSoldier, int unitEventSetId) {
        spriteDirection = sDirection;
        isFaceLeft = faceLeft;
        unitManager = manager;
        unitEventId = unitEventSetId;
        parentSoldier = pSoldier;
    }

    public int GetUnitGroup() {
        return unitGroup;
    }

    public virtual bool IsShootingUnit() {
        return false;
    }

    public virtual bool IsTutorialUnit() {
        return false;
    }

    /// <summary>
    /// AUTO_CANNON, ARCHER and QUEEN count as shooters for the GROUND case of IsSupportUnitAttack.
    /// </summary>
    public bool IsShootingUnitTryToAttack() {
        return unitType == (int)SoldierReference.Type.AUTO_CANNON || unitType == (int)SoldierReference.Type.ARCHER || unitType == (int)SoldierReference.Type.QUEEN;
    }

    public bool IsDarkBarrackUnit() {
        return unitType == (int)SoldierReference.Type.MINION || unitType == (int)SoldierReference.Type.SKELETON
            || unitType == (int)SoldierReference.Type.EXILE || unitType == (int)SoldierReference.Type.MIGHTY_MINION
            || unitType == (int)SoldierReference.Type.FLYING_MOP;
    }

    /// <summary>
    /// True when quick sand can still catch the unit: it is not already sinking and is not a hero
    /// or GOLEM.
    /// </summary>
    public bool IsQuickSandEffect() {
        return state != State.QUICK_SAND && unitType != (int)SoldierReference.Type.KING
                && unitType != (int)SoldierReference.Type.QUEEN && unitType != (int)SoldierReference.Type.GOLEM;
    }

    /// <summary>
    /// A throttle that returns true at most once every 0.8 s.
    /// </summary>
    public bool ShowAttackCircle() {
        if (Time.time > lastAttackCircleTime) {
            lastAttackCircleTime = Time.time + 0.8f;
            return true;
        }
        return false;
    }

    public override bool IsAttackUnit() {
        return true;
    }

    public bool IsHero() {
        return unitType == (int)SoldierReference.Type.KING || unitType == (int)SoldierReference.Type.QUEEN;
    }

    /// <summary>
    /// Reads the expiry time directly, so the result is correct even before the repeating check
    /// clears the flag.
    /// </summary>
    public bool IsHitByFireTower() {
        return isGetHitByFireTower && fireTowerEffectTime > Time.time;
    }

    private void CheckFireTowerEffectTime() {
        if (isGetHitByFireTower && Time.time > fireTowerEffectTime) {
            isGetHitByFireTower = false;
            CancelInvoke("CheckFireTowerEffectTime");
        }
    }

    public virtual int GetFreezeTime() {
        return 0;
    }

    /// <summary>
    /// Slow units, with moveSpeed below 30, chasing a unit stop and call ReachDestination as soon
    /// as the opponent's current position is within attackDistance, even mid-path.
    /// </summary>
    public override void SpecialCheckTarget() {
        if (!isJumping && isAttackUnit && opponentUnit != null && moveSpeed < 30) {
            tmpVector3 = opponentUnit.GetCurrentPos();
            if (Utils.VectorDistance(thisTransform.position, tmpVector3) <= attackDistance) {
                SetState(State.IDLE, spriteDirection);
                ReachDestination();
            }
        }
    }

    protected UnitBaseObject.State oldState;

    /// <summary>
    /// Reacts to a threat within max(4, standDistance) tiles; e.g. standDistance 6 gives 6.
    /// </summary>
    public bool IsAbleToReAct(float tileDistance) {
        return tileDistance <= Mathf.Max(4, standDistance);
    }

    public virtual void JumpAreaEffect(Vector3 spellPos) {
    }

    public virtual void JumpAreaEffectEnd(Vector3 spellPos, int radius) {
    }

    public virtual bool IsAttackingSameUnitType(int checkUnitType) {
        return false;
    }

    protected bool isSkeletonJumping;
}
