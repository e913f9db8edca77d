/*
 * Declares a marker component with an empty gizmo hook, and a component holding an inspector-set
 * array of transforms.
 */
using PeyoteCore.Unity.Utilities;
using UnityEngine;

public class IngredientPlacementPosition :  MonoBehaviour
{    
    public void OnDrawGizmos() {  }  
}


public class IngredientPlacementPositions : MonoBehaviour
{
  public Transform[] positions;

    void Start()
    {
        
    }

    void Update()
    {
        
    }
}
