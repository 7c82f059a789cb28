/*
 * Explodes by flinging the child objects outward as ObjectFallSimple pieces. Each piece reports to
 * onKillPiece, and once all have finished, toKill lets the base class complete the explosion.
 * Without killOnExplode, the pieces are then put back and the object can explode again after
 * delay.
 */
using System.Collections.Generic;
using UnityEngine;

public class ObjectExplosionChilds : ObjectExplosion {

	private List<GameObject> pieces;
	private bool pieceIsActive;
	private int pieceKilledCount = 0;
	
	private void clearObject(GameObject obj){
		//удаление TouchObject
		TouchObject[] touchObject = obj.GetComponents<TouchObject>();
		if(touchObject!=null){
			for(int i=0; i<touchObject.Length; i++){
				if(touchObject[i].GetInstanceID() != GetInstanceID()){
					Destroy(touchObject[i]);
				}
			}
		}
	}
	
	protected override void generatePieces(Vector3 srcPos) {
		if(pieces == null) pieces = GetChildsList();
		
		// The first piece's active state is recorded so that pieces can be restored to it
		// afterwards.
		pieceIsActive = pieces[0].activeSelf;
		for(int i=0; i<pieces.Count; i++){
			GameObject piece = pieces[i];
			ObjectFallSimple fall = piece.GetComponent<ObjectFallSimple>();
			if(fall == null) fall = piece.AddComponent<ObjectFallSimple>();
			if(spin == SpinType.ROTATE) fall.addTorque(getTorqueSpeed());

            // Pieces move to this object's parent, so hiding this object by zero scale leaves them
            // visible.
            piece.transform.parent = getParent();
			piece.SetActive(true);
			Vector3 velocityDirection = (piece.transform.position-transform.position).normalized;
			// A piece at the center has no direction, so a random one is used; speed is then 50 to
			// 100 percent of pieceSpeed.
			if(velocityDirection.magnitude==0f) velocityDirection = new Vector3(Random.Range(-1f, 1f), Random.Range(-1f, 1f)).normalized;
			fall.addVelocity(velocityDirection*Random.Range(pieceSpeed/2f, pieceSpeed));
			fall.spin = spin;
			fall.lifeTime = pieceLifeTime*(1+Random.Range(-0.1f, 0.1f));
			fall.accelerationRate = 1000f;
			fall.killOnFinish = killOnExplode;
			fall.onKillAction = onKillPiece;
			fall.StartFall();
		}
	}
	
	protected override void explode(Vector3 pos){
		pieceKilledCount = 0;
		if(Time.time-tapTime >= delay) {
			tapTime = Time.time;
			generatePieces(pos);
			// With explodeOnTap, toKill is set at once, so completion waits only for the audio and
			// not for the pieces.
			if(explodeOnTap) {
				toKill = true; 
				if(GetComponent<Collider>() != null) GetComponent<Collider>().enabled=false;
				transform.localScale = Vector3.zero;
				iTween.Stop(gameObject);
			}
		}
	}
	
	void onKillPiece(int id) {
		pieceKilledCount ++;
		if(pieceKilledCount >= pieces.Count) toKill = true;
	}
	
	protected override void onExplodeComplete() {
		if(!killOnExplode) {
			if(pieces != null){
				foreach(var t in pieces){
					t.GetComponent<ObjectFallSimple>().GoToBasePosition();
					t.SetActive(pieceIsActive);
				}
			}
			toKill = false;
		}
		base.onExplodeComplete();
	}

	protected override Transform getParent() {
		return transform.parent;
	}
}
