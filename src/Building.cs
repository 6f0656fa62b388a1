using UnityEngine;

public class Building : Destroyable {

	private float _lifeTime;
	public float lifeTime {
		get {return _lifeTime;}
		set {_lifeTime = value;}
	}

	protected override void setDirection(){}

	public override void init(){
		
		base.init();
		
		lifeTime = _unitInfo.cardInfo.lifetime;	
	}
	
	public override void Update(){
		
		base.Update();
		
		if (isAvailable && isAlive) {
			// Lifetime is in seconds, measured in global milliseconds from the unit's birth time.
			if (GameTimer.instance.GetGlobalTimeMs() - unitInfo.bornGlobalTimeMs > lifeTime * 1000) {
				KillUnit(1);
			}
		}
	}
    
    
    
    
}
