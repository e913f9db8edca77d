/*
 * Starts or stops one assigned particle system through two parameterless methods.
 */
using UnityEngine;

public class ParticleAnimationEventTrigger : MonoBehaviour {
	[SerializeField]
	private ParticleSystem particleSystem;

	public void PlayParticles() {
		particleSystem.Play();
	}

	public void StopParticles() {
		particleSystem.Stop();
	}

}
