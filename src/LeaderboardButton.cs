/*
 * Moves a tab button between three states by setting the Button's interactable flag and the
 * selected overlay. Ready is clickable with the overlay hidden. Selected is not clickable with the
 * overlay shown. Disabled is not clickable with the overlay hidden.
 */
using QuaroNor.UI;
using UnityEngine;
using UnityEngine.UI;
using Lean.Localization;

public class LeaderboardButton : MonoBehaviour
{
    public Button button;
    
    public GameObject selected;
    
    public Text textLabel;

    public void setStateReady()
    {
        //enable
        button.interactable = true;

        //hide drum cover
        selected.SetActive(false);
    }

    public void setStateSelected()
    {
        //disable
        button.interactable = false;
        
        //show drum cover
        selected.SetActive(true);     
    }

    public void setStateDisabled()
    {
        //disable
        button.interactable = false;
        
        //hide drum cover
        selected.SetActive(false);
    }
}
