/*
 * An empty MonoBehaviour whose Start and Update do nothing.
 */
using UnityEngine;

public class UIDataClasses : MonoBehaviour {

	void Start () {
		
	}
	
	void Update () {
		
	}
}
