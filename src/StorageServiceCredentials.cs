/*
 * Serializable holder for one storage account string.
 */
using System;
using UnityEngine;

[Serializable]
public class StorageServiceCredentials
{
	public string StorageAccount;
}
