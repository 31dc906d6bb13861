/*
 * Deactivates its object on request and forwards the big TV's appearance to NextTaleTv's
 * behaviour.
 */
using UnityEngine;

public class BigTvBehaviour : MonoBehaviour {

	public GameObject NextTaleTv;
	
	public BigTvBehaviour()
	{

	}

	public void Deactivate()
	{
		gameObject.SetActive(false);
	}

	public void TvAppeared()
	{
		NextTaleTv.GetComponent<NextTaleBehaviour>().BigTvAppeared();
	}
}
