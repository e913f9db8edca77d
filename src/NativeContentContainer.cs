/*
 * Message envelope exchanged with native code: a type tag and its string payload.
 */
using UnityEngine;

public class NativeContentContainer
{
	public string contentType;
	public string content;
}
