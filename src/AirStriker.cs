/*
 * Flying movement for troops. Instead of following a path, the unit heads toward targetPosition
 * and, once within turnRadius, circles it. Each Move call advances the unit by speed times the
 * country speed factor times deltaTime, then rotates the sprite and shadow and converts the field
 * position to scene coordinates. Attack movement reuses Move, and range checks use straight-line
 * distance plus 0.5. A target change only clears the current move.
 */
using UnityEngine;

public class AirStriker : Troops {

	Vector2 oldPosition;
	float newDirection;
	protected float turnRadius = 2f;

	[Header ("_[Main] {AirStriker_Class}", order = 1)]
	[Header ("_______{AirStriker_Class}_______", order = 0)]
	
	public GameObject selfShadow;

	public override void init(){
		base.init();

		// Seeds oldPosition one unit behind the spawn point and sets the starting heading. Player
		// 0 faces -π/2 (decreasing field y) and player 1 faces +π/2.
		oldPosition = new Vector2(unitInfo.position.x, unitInfo.position.y);
		if (unitInfo.playerIndex == 0) {
			oldPosition.y += 1f;
			newDirection = -Mathf.PI / 2;
		}
		else {
			oldPosition.y -= 1f;
			newDirection = Mathf.PI / 2;
		}
	}

	protected override void AttackMove() {
		Move();
	}

	protected override void Move(){
		Vector2 v = new Vector2();

		// A new step starts with stepDistance 1, so isMoving stays true until curDistance has
		// grown by one field unit.
		if (!isMoving) {
			stepDistance = 1f;
		}
		
	
		Vector2 dif;
		float speed_ = speed * BattleManager.instance.SpeedFactor(unitInfo.playerIndex, unitInfo.cardInfo.country);
		float deltaTime = Time.deltaTime;
		
		isMoving = true;

		float distanceToTarget = getDistance(unitInfo.position, targetPosition);
		dif = targetPosition - unitInfo.position;
		stepDirection = Mathf.Atan2(dif.y, dif.x);

		// Far from the target, the unit aims at a point offset sideways by turnRadius, which is
		// dif plus the left perpendicular of its unit vector. For example, with the target at
		// (0,5) from the unit and r=2, v=(0,1) and the aim becomes (-2,5), so the unit drifts left
		// and meets the circle edge-on.
		if (distanceToTarget > turnRadius) {
			v.x = dif.x;
			v.y = dif.y;
			v.Normalize();
			dif = new Vector2(dif.x - v.y * turnRadius , dif.y + v.x * turnRadius);
			stepDirection = Mathf.Atan2(dif.y, dif.x);
			newDirection = stepDirection;
			oldPosition.x = unitInfo.position.x;
			oldPosition.y = unitInfo.position.y;

			unitInfo.position.x += speed_ * deltaTime * Mathf.Cos(newDirection);
			unitInfo.position.y += speed_ * deltaTime * Mathf.Sin(newDirection);
		}
		else {
			// Inside turnRadius the unit orbits at its current distance. The angle drops by arc
			// length over turnRadius, giving a clockwise orbit, and the heading is taken from the
			// actual displacement.
			dif = unitInfo.position - targetPosition;
			float angle = Mathf.Atan2(dif.y, dif.x);
			angle -= speed_ * deltaTime / turnRadius;

			oldPosition.x = unitInfo.position.x;
			oldPosition.y = unitInfo.position.y;

			unitInfo.position.x = targetPosition.x + Mathf.Cos(angle) * dif.magnitude;
			unitInfo.position.y = targetPosition.y + Mathf.Sin(angle) * dif.magnitude;

			dif = unitInfo.position - oldPosition;
			newDirection = Mathf.Atan2(dif.y, dif.x);		
		}

		curDistance += speed_ * deltaTime;

		stepDirection = newDirection;
		rotateToDirection(stepDirection);
		
		gameObject.transform.position = MyGame.instance.FieldToScenePosition(unitInfo.position);
		
		// Leftover distance carries over. For example, curDistance 1.3 leaves 0.3 toward the next
		// step.
		if (curDistance >= stepDistance) {
			isMoving = false;
			curDistance -= stepDistance;
		}
		
	}
	protected override bool targetInRangeArea(Vector2 pos, Vector2 targetPos) {
		return (getDistance(pos, targetPos) <= (range * BattleManager.instance.RangeFactor(unitInfo.playerIndex, unitInfo.cardInfo.country)+0.5f));
	}

	protected override float getDistance(Vector2 pos, Vector2 targetPos){
		return Vector2.Distance(pos, targetPos);
	}

	protected override void rotateToDirection(float angle, bool IsTarget = false, float delay = 0.1f){
		// Converts the field angle to a Z rotation in degrees by adding π/2 and negating. Angle
		// -π/2 gives 0° and angle 0 gives -90°. A running tween is cancelled before the new
		// rotateZ tween starts toward the rotation just set.
		selfSprite.transform.rotation = Quaternion.Euler(0, 0, -((angle + Mathf.PI / 2) * Mathf.Rad2Deg));
		if (selfShadow != null) {
			selfShadow.transform.rotation = Quaternion.Euler(0, 0, -((angle + Mathf.PI / 2) * Mathf.Rad2Deg));
		}
		if (LeanTween.isTweening (selfSprite.gameObject)) {
			LeanTween.cancel (selfSprite.gameObject);
		}
		LeanTween.rotateZ (selfSprite.gameObject, selfSprite.transform.rotation.eulerAngles.z, delay);
	}

	protected override void UpdatePath() {
		if (isTargetChanged) {
			ClearMove();
		}
	}
}
