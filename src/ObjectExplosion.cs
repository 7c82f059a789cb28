/*
 * Base for objects that explode on a tap, on collision or trigger contact, on Explode(), or on
 * startMessage; subclasses supply explode and generatePieces and set toKill. Once toKill is set,
 * Update_This waits until no AudioSource is playing. It then sends onExplodeMessage and calls
 * onExplodeComplete, which deletes the object when killOnExplode is set.
 */
using UnityEngine;

public class ObjectExplosion : TouchObject {

	public enum SpinType{ NONE, ROTATE, FOLLOW }

	public bool explodeOnTap = true;
	public bool explodeOnCollide = true;
	public float pieceSpeed = 500f;
	public float pieceLifeTime = 3f;
	public float delay = 2f;
	public bool killOnExplode = true;
	public SpinType spin = SpinType.ROTATE;
	public string startMessage;
	public string onExplodeMessage;
    public bool collidablePieces = false;

    public string crashSpriteName;
	
	protected bool isActivated = false;
	protected bool toKill = false;
	protected float tapTime = 0f;
	protected AudioClip audioExplode;
	
	void Start(){
        // Starting tapTime at -delay lets a delay check of the form Time.time - tapTime >= delay
        // pass right away.
        tapTime = -delay;
		audioExplode = audioAction;
		// audioExplode keeps the clip, so Explode and startMessage can still play it when a tap is
		// not meant to explode.
		if(!explodeOnTap) {
			audioAction = null;
		}
		
		Init();
	}
	
	protected virtual void Init(){
	}
	
	protected override void Update_This(){
		if(toKill){
			if(GetComponent<AudioSource>()==null || !GetComponent<AudioSource>().isPlaying){
				if(onExplodeMessage != null && onExplodeMessage.Length > 0) SendMessage(onExplodeMessage);
				onExplodeComplete();
			}
		}
	}
	
	protected virtual void onExplodeComplete() {
		isActivated = false;
		toKill = false;
		if(killOnExplode) ObjBase.Delete(gameObject);
	}
	
	protected virtual Transform getParent() {
		return transform.root;
	}
	
	protected virtual void generatePieces(Vector3 srcPos) {
	}
	
	void OnCollisionEnter(Collision collision){
		if(explodeOnCollide && !toKill) activateOnTap();
	}
	void OnTriggerEnter(Collider collider){
		if(explodeOnCollide && !toKill) activateOnTap();
	}
	
	protected float getTorqueSpeed() {
		// The magnitude is 0.02*pieceSpeed times 0.5 to 1, which is 5 to 10 for a pieceSpeed of
		// 500. Rounding a random 0..1 picks the sign.
		return 0.02f*pieceSpeed*Random.Range(-1f, -0.5f)*(1-2*Mathf.Round(Random.Range(0f, 1f)));
	}

	protected virtual void explode(Vector3 pos){
		
	}
	
	protected override void onTapAction() {
		if(!toKill && explodeOnTap) {
			isActivated = true;
			explode(transform.position);
		}
	}
	
	protected void playAudioExt(AudioClip clip){
		playAudio(clip);
	}
	
	public void Explode(){
		isActivated = true;
		if(audioExplode!=null){
			playAudioExt(audioExplode);
		} else {
			playAudioExt(audioAction);
		}
		explode(transform.position);
	}

	protected override void CatchMessage(string message) {
		if(message == startMessage && !toKill && !isActivated) {
			isActivated = true;
			playAudioExt(audioExplode);
			if(onTapMessageOn) SendMessage(onTapMessage);
			explode(transform.position);
		}
	}
}
