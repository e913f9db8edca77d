/*
 * A View whose show and hide return its transition promises, with optional wait text.
 */
using UnityEngine;
using TMPro;
using Promises;

public class FadePanel : View {

	[SerializeField]
	private TMP_Text pleaseWaitLabel;


	public IPromise Show(bool showWaitLabel = true) {
		pleaseWaitLabel.gameObject.SetActive(showWaitLabel);
		return TransitionIn();
	}

	public IPromise Hide() {
		return TransitionOut();
	}
}
