/*
 * Whenever enabled, shows objectEn for English or an unknown language and objectRu for Russian;
 * other languages hide both.
 */
using UnityEngine;

public class ObjectLocolized : MonoBehaviour {

	public GameObject objectEn;
	public GameObject objectRu;

	void Start () {
		
	}
	
	void OnEnable(){
		Check();
	}
	
	private void Check(){
		objectEn.SetActive(ACCOUNT.language == Language.English || ACCOUNT.language == Language.Unknown);
		objectRu.SetActive(ACCOUNT.language == Language.Russian);
	}
}
