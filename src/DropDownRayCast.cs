using UnityEngine;

/// <summary>
/// Raises this object's canvas above others so an opened dropdown list draws over neighbouring UI;
/// without a Canvas component it does nothing.
/// </summary>
public class DropDownRayCast : MonoBehaviour
{

    private void Awake()
    {
        Canvas myCanvas = this.gameObject.GetComponent<Canvas>();
        if (myCanvas != null)
        {
            myCanvas.sortingOrder = 3; //Set the sorting order of your canvas higher than the other
        }
    }

}
