/*
 * Spawns the ingredient prefabs of each SpawnGroup instruction in stacked layers at pos's
 * transform, after animating out and destroying the previous batch. Spawn runs physics at 100
 * times normal speed and SpawnWithoutTimeScale at normal speed. After half a second of scaled
 * time, every spawned item's Rigidbody is made kinematic and the time scale goes back to 1.
 * currentIngredients keeps one list per instruction so that cleanup can remove them group by
 * group. Start can run one spawn after delayOnStart.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class IngredientSpawner : MonoBehaviour
{
    public SpawnGroup[] spawnGroups;
    public IngredientPlacementPositions pos;
    const float PIZZA_RADIUS = 0.5f;

    public bool runOnStart;
    public float delayOnStart = 20f;

	/// <summary>
	/// Holds one inner list per spawn instruction, filled by SpawnRoutine and emptied by
	/// CleanupRoutine.
	/// </summary>
	public List<List<GameObject>> currentIngredients = new List<List<GameObject>>();

	void Start ()
	{
        if (runOnStart)
        {
            StartCoroutine(SpawnRoutineWithDelay());
        }
	}

    private IEnumerator SpawnRoutineWithDelay()
    {
        yield return new WaitForSeconds(delayOnStart);

        SpawnWithoutTimeScale();
    }

    void Update ()
    {
    }

    [ContextMenu("Spawn")]
    public void Spawn()
    {
		StartCoroutine(SpawnRoutine(100f));
    }

    [ContextMenu("SpawnWithoutTimeScale")]
    public void SpawnWithoutTimeScale()
    {
        StartCoroutine(SpawnRoutine(1));
    }

    private IEnumerator CleanupRoutine()
    {
        // With nothing spawned yet, the spawn goes ahead immediately, without the cleanup pauses.
        if (currentIngredients.Count == 0)
        {
            yield break;
        }

        float delayBetweenGroups = 0.02f;
        float fadeTime = 0.15f;
        float movement = 0.4f;
        float moveTime = 0.33f;

		// Each group's tweens start together, 0.02 s after the previous group's; 5 groups spread
		// over about 0.1 s.
		for (int ingredientGroupIndex = 0; ingredientGroupIndex < currentIngredients.Count; ingredientGroupIndex++)
		{
            List<GameObject> ingredientGroup = currentIngredients[ingredientGroupIndex];

            for (int ingredientIndex = 0; ingredientIndex < ingredientGroup.Count; ingredientIndex++)
            {
                GameObject ingredient = ingredientGroup[ingredientIndex];

                Material mat = ingredient.GetComponent<Renderer>().material;
                // Each item rises a random amount up to 0.4 over 0.33 to 0.66 s while shrinking to
                // zero over 0.33 s.
                ingredient.transform.DOMoveY(ingredient.transform.position.y + (movement * Random.Range(0.01f, 1f)), moveTime * Random.Range(1f, 2f));
                ingredient.transform.DOScale(0f, moveTime);
            }

			yield return new WaitForSeconds(delayBetweenGroups);
		}

        // Waiting one moveTime lets the shrink tweens finish before the objects are destroyed.
        yield return new WaitForSeconds(moveTime);

        for (int i = 0; i < currentIngredients.Count; i++)
        {
            List<GameObject> ingredientGroup = currentIngredients[i];

            for (int index = 0; index < ingredientGroup.Count; index++)
            {
                GameObject ingredient = ingredientGroup[index];
                GameObject.Destroy(ingredient);
            }
		}

        currentIngredients.Clear();

        // A further 1 s pause passes before SpawnRoutine continues.
        yield return new WaitForSeconds(1f);
    }

    private IEnumerator SpawnRoutine(float timeScale = 1f)
    {
        yield return CleanupRoutine();

        // The time scale is set only after cleanup, so cleanup runs at the previous speed.
        Time.timeScale = timeScale;

        int placementIndex = 0;
        float height = 0f;
        // Each instruction's items go 0.1 higher than the previous instruction's; the third
        // instruction spawns at local height 0.2.
        float heightPerItem = 0.1f;

        List<GameObject> allItems = new List<GameObject>();

        foreach (SpawnGroup group in spawnGroups)
        {
            List<Vector2> chosenPoints = new List<Vector2>();

            foreach (SpawnInstruction instruction in group.spawnInstructions)
            {
                List<GameObject> itemsSpawnedByInstruction = new List<GameObject>();

                for (int i = 0; i < instruction.count; i++)
                {
                    // The prefab's own x and z tilt are kept and only the yaw is random.
                    Vector3 baseRotation = instruction.prefab.transform.rotation.eulerAngles;
                    Vector3 euler = new Vector3(baseRotation.x, Random.Range(0f, 360f), baseRotation.z);

                    Vector2 position = Vector2.zero;
                    chosenPoints.Add(position);

                    Vector3 worldPosition = pos.transform.TransformPoint(new Vector3(position.x, height, position.y));

                    itemsSpawnedByInstruction.Add(GameObject.Instantiate(instruction.prefab, worldPosition, Quaternion.Euler(euler)));

                    placementIndex++;

                    // placementIndex wraps to 0 on reaching pos.positions.Length; with a length of
                    // 3 it runs 0, 1, 2, 0.
                    if (placementIndex >= pos.positions.Length)
                    {
                        placementIndex = 0;
                    }
                }

                height += heightPerItem;
                currentIngredients.Add(itemsSpawnedByInstruction);

                allItems.AddRange(itemsSpawnedByInstruction);
            }
        }

        // WaitForSeconds uses scaled time, so at scale 100 this is about 0.005 s of real time
        // while 0.5 s of physics is simulated.
        yield return new WaitForSeconds(0.5f);

        foreach (GameObject item in allItems)
        {
            // Every spawned prefab needs a Rigidbody, and making it kinematic freezes it where the
            // physics left it.
            item.GetComponent<Rigidbody>().isKinematic = true;
        }

        Time.timeScale = 1f;
    }


}
