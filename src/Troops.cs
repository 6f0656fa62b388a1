/*
 * Drives a moving unit every frame. It drops a target that is unavailable or no longer in the
 * battle, rereads the opposing units and picks the nearest one it may target. With none, it heads
 * for a main tower. A new path is requested when the target changes, or when a waypoint is reached
 * at least 0.5 s after the last request. Out of range the unit walks the path; in range it turns
 * to the target and fires each time the reload has passed. Range, speed, damage and reload are
 * scaled by BattleManager factors for the unit's player and country. The path and step fields are
 * shared by UpdatePath, Move and ClearMove, and a path is only replaced between steps.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using Stores;

/// <summary>
/// Class for units that MOVE 
/// </summary>
public class Troops : Destroyable
{
    protected float maxWayLength = 1f;

    protected UnitInfo nearestTarget;
    protected Vector2 targetPosition;
    protected List<Vector2> path;
    /// <summary>
    /// The distance left to travel this frame. It starts as speed times factor times deltaTime and
    /// shrinks with each waypoint passed.
    /// </summary>
    protected float curDistance;
    protected float stepDistance;
    protected float stepDirection;
    /// <summary>
    /// Set by UpdateTargets each frame. It is also true whenever there is no target, which keeps
    /// asking for a path.
    /// </summary>
    protected bool isTargetChanged;
    protected bool needMove;

    /// <summary>
    /// Battle time of the last path request. A reached waypoint asks for a new path only once 0.5 s
    /// have passed since then.
    /// </summary>
    private float lastPathUpdated;
    private bool needUpdatePath;

    protected LTDescr lastTween;

    private Vector2 toWaypoint;
    private Vector2 startPos;

    private bool needShowPath = true;

    public override void Start()
    {
        base.Start();

        path = new List<Vector2>();
        // Starts false. Update then sets it each frame, true when the target is in range or the
        // unit cannot move.
        _hasPlace = false;
    }

    public override void Update()
    {
        base.Update();

        if (isAvailable)
        {
            if (!targetIsAvailable)
            {
                activeTarget = null;
            }

			// A target may still count as available after it has left the battle. Dropping it here
			// lets UpdateTargets choose again.
			if (activeTarget != null && !BattleManager.instance.HasUnit(activeTarget))
            	activeTarget = null;

            GetUnits();
            // Reload time builds up in seconds and is checked against the scaled hit_speed in
            // gunIsReloaded.
            reloadWeapon += Time.deltaTime;

            UpdateTargets();
            UpdatePath();
            if (targetInRangeArea(unitInfo.position, targetPosition))
            {
                _hasPlace = true;
                AttackMove();
            }
            else
            {
                _hasPlace = false;
                Move();
            }

            if (canAttack())
            {
                Attack();
                reloadWeapon = 0;
            }
            else
            {
                // With nothing to shoot and no path left, the unit counts as placed and both
                // animations stop.
                if (!canMove())
                {
                    _hasPlace = true;
                    animSelfStop();
                    animFireStop();
                }
            }
        }
    }


    protected virtual void UpdatePath()
    {
        if (isTargetChanged)
        {
            needUpdatePath = true;
        }
        // While isMoving is set, the unit finishes its current segment before the path is
        // replaced.
        if (needUpdatePath && !isMoving)
        {
            needUpdatePath = false;
            lastPathUpdated = GameTimer.instance.GetBattleTime();

			// Outside the centre area the goal passes through CenterPosCorrection first. The last
			// argument is the scaled range from targetInRangeArea, without its 0.5 margin.
			if (BattleManager.instance.IsInCenter(unitInfo.position)) {
				path = BattleManager.instance.FindPath(unitInfo.position, targetPosition, (range + BattleManager.instance.CenterExtraRange(unitInfo.position)) * BattleManager.instance.RangeFactor(unitInfo.playerIndex, unitInfo.cardInfo.country));
			} else {
				path = BattleManager.instance.FindPath(unitInfo.position, BattleManager.instance.CenterPosCorrection(targetPosition), (range + BattleManager.instance.CenterExtraRange(unitInfo.position)) * BattleManager.instance.RangeFactor(unitInfo.playerIndex, unitInfo.cardInfo.country));
            }
            
            //remove broken points from the path
            bool badPointsRemoved = false;
            // Drops leading waypoints closer than 0.2, so Move does not aim at a point the unit
            // already stands on. It stops at the first farther point.
            while (path.Count > 0 && !badPointsRemoved)
            {
                stepDistance = Vector2.Distance(unitInfo.position, path[0]);

                if (stepDistance < 0.2f)
                {
                    path.RemoveAt(0);
                }
                else
                {
                    badPointsRemoved = true;
                }
            }

            needShowPath = false;
            // Resets the step so the next Move re-aims at the new first waypoint.
            ClearMove();
        }

    }

    

    void ShowPath()
    {
        if (needShowPath)
        {
            // The grid is indexed by r then c at FIELD_SCALE resolution, matching the Point from
            // Vector2ToPoint.
            int width = BattleManager.FIELD_SIZE.r * BattleManager.FIELD_SCALE;
            int height = BattleManager.FIELD_SIZE.c * BattleManager.FIELD_SCALE;
            int[][] pathMass = new int[width][];
            for (int i = 0; i < width; i++)
            {
                pathMass[i] = new int[height];
            }

            string ans = "PATH player=" + unitInfo.playerIndex + " card=" + unitInfo.cardInfo.name + "\n";
            for (int i = 0; i < width; i++)
            {
                for (int j = 0; j < height; j++)
                {
                    pathMass[i][j] = 0;
                }
            }
            // Marks each waypoint with its order starting at 1. A later waypoint on the same cell
            // overwrites an earlier one.
            for (int i = 0; i < path.Count; i++)
            {
                Point p = BattleManager.instance.pf.Vector2ToPoint(path[i]);
                pathMass[p.r][p.c] = i + 1;
            }
            for (int i = 0; i < width; i++)
            {
                for (int j = 0; j < height; j++)
                {
                    if (pathMass[i][j] == 0)
                    {
                        ans += "_";
                    }
                    else
                    {
                        // Only the last digit is printed, one character per cell: waypoint 12
                        // shows 2, and multiples of 10 show *.
                        if (pathMass[i][j] % 10 == 0)
                            ans += "*";
                        else
                            ans += "" + pathMass[i][j] % 10;
                    }
                }
                ans += "\n";
            }
            Debug.Log(ans);
        }
        
    }

    

    protected bool canAttack()
    {
        return 
            gunIsReloaded()
            && targetInRangeArea(unitInfo.position, targetPosition)
            && targetIsAvailable;
    }

    protected virtual bool targetInRangeArea(Vector2 pos, Vector2 targetPos)
    {
        // For example, range 3 with no centre bonus and factor 1.2 reaches 3.6 + 0.5 = 4.1 field
        // units.
        return getDistance(pos, targetPos) <= (range + BattleManager.instance.CenterExtraRange(unitInfo.position)) * BattleManager.instance.RangeFactor(unitInfo.playerIndex, unitInfo.cardInfo.country) + 0.5f;
    }

    protected virtual float getDistance(Vector2 pos, Vector2 targetPos)
    {
        return Vector2.Distance(BattleManager.instance.CenterPosCorrection(pos), BattleManager.instance.CenterPosCorrection(targetPos));
    }

    protected bool gunIsReloaded()
    {
        // With hit_speed 1.5 and factor 0.8, a shot is ready 1.2 s after the last reset.
        return reloadWeapon >= hit_speed * BattleManager.instance.HitSpeedFactor(unitInfo.playerIndex, unitInfo.cardInfo.country);
    }
    protected virtual void AttackMove()
    {
        Vector3 delta = targetPosition - unitInfo.position;
        float targetAngle = Mathf.Atan2(delta.y, delta.x);
        rotateToDirection(targetAngle, true);
    }

    protected virtual void rotateToDirection(float angle, bool IsTarget = false, float delay = .1f)
    {
        float angleDeg = 0f;
        if (type == Card.TYPE_AIR)
        {
            // Converts to a Z rotation in degrees with a quarter-turn offset and a sign flip:
            // angle 0, along +x, becomes -90.
            angleDeg = -(angle + Mathf.PI * 0.5f) * Mathf.Rad2Deg;
        }
        else
        {
            angleDeg = -(angle + Mathf.PI * 0.5f) * Mathf.Rad2Deg;
        }


        if (hasCannon)
        {
            // While a head rotation is still running, the new angle is dropped rather than queued.
            if (!LeanTween.isTweening(headGO))
            {
                if(IsTarget)
                    LeanTween.rotateZ(headGO, angleDeg - selfSprite.transform.rotation.z, delay);
                else
                    LeanTween.rotateZ(headGO, angleDeg, delay);
            }
        }

        // The body follows the same rule: a new turn starts only if none exists or the last one
        // has ended.
        if (lastTween == null)
        {
            lastTween = LeanTween.rotateZ(selfSprite.gameObject, angleDeg, delay);
        }
        else if (!LeanTween.isTweening(lastTween.id))
        {
            lastTween = LeanTween.rotateZ(selfSprite.gameObject, angleDeg, delay).setOnComplete(() =>
            {
                LeanTween.cancel(selfSprite.gameObject);
            });
        }
    }

    public override void init()
    {
        base.init();
        setDirection();

        type = _unitInfo.cardInfo.type;
        target = _unitInfo.cardInfo.target;
        speed = _unitInfo.cardInfo.speed;
        hit_speed = _unitInfo.cardInfo.hit_speed; //в секундах.
        damage = _unitInfo.cardInfo.damage;

        // Starting fully reloaded lets the unit fire as soon as a target is in range, when the hit
        // speed factor is at most 1.
        reloadWeapon = _unitInfo.cardInfo.hit_speed;

        //Установить высоту полоски здоровья


        if (selfSprite != null)
        {
            // Lifts the health slider and level image by the sprite's height.
            slider.transform.localPosition = new Vector2(slider.transform.localPosition.x, slider.transform.localPosition.y + selfSprite.sprite.bounds.size.y);
            imageLevel.transform.localPosition = new Vector2(imageLevel.transform.localPosition.x, imageLevel.transform.localPosition.y +selfSprite.sprite.bounds.size.y);
        }
    }

    protected virtual void UpdateTargets()
    {
        float distance = 20000f;
        UnitInfo newTarget = null;
        foreach (UnitInfo u in _units)
        {
            float d = getDistance(unitInfo.position, u.position);
            Destroyable o = u.unit as Destroyable;
            // Only units whose type this card can target and that are available count. On equal
            // distance, the first one found is kept.
            if (d < distance && BattleManager.instance.MatchTargetAndType(unitInfo.cardInfo.target, u.cardInfo.type) && o != null && o.isAvailable)
            {
                distance = d;
                newTarget = u;
            }
        }

        nearestTarget = newTarget;

        isTargetChanged = false;
        // With no target this stays true every frame, so UpdatePath keeps requesting a path
        // between steps.
        if (activeTarget != nearestTarget || activeTarget == null)
        {
            activeTarget = nearestTarget;
            isTargetChanged = true;
        }

        if (activeTarget != null)
        {
            targetPosition = activeTarget.position;
        }
        else
        {
            // Player index 0 heads for PLAYER2_MAIN_TOWER; any other index heads for
            // PLAYER1_MAIN_TOWER.
            targetPosition = (unitInfo.playerIndex == 0) ? BattleManager.PLAYER2_MAIN_TOWER : BattleManager.PLAYER1_MAIN_TOWER;
        }
    }

    protected virtual void Attack()
    {
        if (activeTarget != null)
        {
            // The cast truncates: base 10 with factor 1.25 deals 12.
            int finalDamage = (int)(damage * BattleManager.instance.DamageFactor(unitInfo.playerIndex, unitInfo.cardInfo.country));
            Destroyable destroyable = activeTarget.unit as Destroyable;
            if (destroyable != null && destroyable.isAvailable)
            {
                animSelfStop();
                animFirePlay();
                destroyable.MakeDamage(finalDamage);
                reloadWeapon = 0;
            }
            else
            {
                Debug.Log("WARNING UNIT = NULL " + activeTarget.cardInfo.name);
            }                
        }
    }

    protected virtual void ClearMove()
    {
        curDistance = 0f;
        stepDistance = 0f;
        isMoving = false;
    }

    protected virtual void Move()
    {
        if (canMove())
        {
            // At the start of a step the unit faces the first waypoint and switches from firing to
            // moving. The path has a point because canMove passed.
            if (!isMoving) //new step to move
            {
                stepDistance = Vector2.Distance(unitInfo.position, path[0]);
                toWaypoint = path[0] - unitInfo.position;
                stepDirection = Mathf.Atan2(toWaypoint.y, toWaypoint.x);
                rotateToDirection(stepDirection);
                animFireStop();
                animSelfPlay();
            }


            float speedFinal = speed * BattleManager.instance.SpeedFactor(unitInfo.playerIndex, unitInfo.cardInfo.country);
            float deltaTime = Time.deltaTime;
            isMoving = true;
            curDistance = speedFinal * deltaTime;

            startPos = unitInfo.position;
            // Spends the budget across waypoints. With 0.5 to spend and the first waypoint 0.3
            // away, the unit snaps to it, drops it, and moves the remaining 0.2 toward the next.
            // Reaching a waypoint clears isMoving, so the next frame re-aims.
            while (curDistance > 0 && path.Count > 0)
            {
                stepDistance = Vector2.Distance(startPos, path[0]);

                toWaypoint = path[0] - startPos;
                stepDirection = Mathf.Atan2(toWaypoint.y, toWaypoint.x);
                if (curDistance > stepDistance)
                {
                    isMoving = false;
                    startPos = path[0];
                    path.RemoveAt(0);
                    if (GameTimer.instance.GetBattleTime() - lastPathUpdated > 0.5f)
                    {
                        needUpdatePath = true;
                    }
                }
                else
                {
                    unitInfo.position.x = startPos.x + curDistance * Mathf.Cos(stepDirection);
                    unitInfo.position.y = startPos.y + curDistance * Mathf.Sin(stepDirection);
                }

                // After a partial move this goes negative and ends the loop.
                curDistance -= stepDistance;
            }

            // The scene position is set once per frame, after all steps, from the field position
            // plus the unit's offset.
            gameObject.transform.position = MyGame.instance.FieldToScenePosition(unitInfo.position + unitInfo.deltaPos);
        }

    }

    private bool canMove()
    {
        // The unit can move while two or more waypoints remain, or one it has not exactly reached.
        return (
            path.Count > 1
            ||
            (path.Count == 1 && Vector2.Distance(path[0], unitInfo.position) > 0)
            );
    }
}
