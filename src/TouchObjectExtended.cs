/*
 * Rotates the tap clip through audioActions, in order or at random, for the base class to play on
 * the next tap. With more than one clip, a repeat guard lets n hold the same index at most twice
 * in a row.
 */
using UnityEngine;

public class TouchObjectExtended : TouchObject {
	
	public AudioClip[] audioActions;
	public bool random;
	
	private int lastN = -1;
	
	private int count;
	
	private int n;
	
	protected override void onTapAction(){
		if( audioActions != null && audioActions.Length > 0 ){
			audioAction = audioActions[ n ];
			
			if( random ){
				n = UnityEngine.Random.Range( 0, audioActions.Length );
			}else{
				n = incN( n );
			}
			
			if( n == lastN ){
				count ++;
				if( count >= 2 ){
					n = incN( n );
					count = 0;
				}
			}else{
				count = 0;
			}
			lastN = n;
		}
	}
	
	private int incN( int n ){
		n ++;
		if( n >= audioActions.Length ) n = 0;
		
		return n;
	}
}
