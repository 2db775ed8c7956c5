/*
 * An opening zone for armed racing. The first user entering as an AI racer opens it once:
 * particles play, the blocking mesh hides and the race bonuses are reset. Every racer entering
 * gets fire_to enabled and its weapons created and filled.
 */
using UnityEngine;

public class RaceFireZone : MonoBehaviour {

	public ParticleSystem TakeParticles;

	public static bool isOpened;
	public GameObject disableMesh;

	void Awake() {
		// The open flag is static, so it is reset whenever a new zone loads.
		isOpened = false;
	}

	void OnDestory() {
		isOpened = false;
	}

	void OnTriggerEnter(Collider coll) {
		var input = hPhysics.TryGetHandleInput(coll);
		if (input && input.ai.isAiRacing()) {
			if (!isOpened && input.isUser()) {
				if (TakeParticles != null && !NetManager.isServer) {
					CachParticles.me.PlayAll(transform, TakeParticles.gameObject);
				}
				disableMesh.SetActive(false);
				isOpened = true;

				if (Race.cur) {
					foreach(var b in Race.cur.bonuses) {
						b.InitForRace();
					}
				}
			}
			input.ai.GetAiRacing().fire_to.enabled = true;
			foreach(var ws in input.currentOrParent.GetComponentsInChildren<WeaponeSetup>()) {
				if (!ws.created) {
					ws.Create();
				}
				if (ws.created) {
					ws.created.FillStep();
				}
			}
		}
	}
}
