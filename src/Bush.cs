/*
 * Marks the player as hidden while inside this trigger and clears the flag on leaving.
 */
using UnityEngine;

public class Bush : MonoBehaviour {
    void OnTriggerEnter(Collider col)
    {
        if(col.gameObject.tag.Equals("Player"))
        {
            Player p = col.gameObject.GetComponent<Player>();
            p.hiding = true;

            // Entering a bush advances the tutorial only when it is on step 1.
            if (GuiManager.Instance.Tutorial && GuiManager.Instance.TutorialState == 1)
            {
                GuiManager.Instance.AdvanceTutorial();
            }
        }
    }

    void OnTriggerExit(Collider col)
    {
        if (col.gameObject.tag.Equals("Player"))
        {
            Player p = col.gameObject.GetComponent<Player>();
            p.hiding = false;
        }
    }
}
