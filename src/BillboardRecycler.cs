/*
 * Until the game ends, moves this billboard ahead of the car every recycleTime seconds: a car at z
 * 1200 with offet 300 puts it at 1500.
 */
using UnityEngine;
using System.Collections;

public class BillboardRecycler : MonoBehaviour {
	public float recycleTime=10f;
	public float offet=300f;
	IEnumerator Start () {
		yield return new WaitForSeconds(5f);
		var cc = FindObjectOfType<CarCamera>();
		while (!cc.gameover){
			yield return new WaitForSeconds(recycleTime);
			var pos=transform.position;
			var carPos=cc.transform.position;
			pos.z=carPos.z+offet;
			transform.position=pos;
		}
	}

}
